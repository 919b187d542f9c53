using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using System.Threading;
using TORDABEX.Ralnotix.Common.Commands;
using TORDABEX.Ralnotix.Common.Entities;
using TORDABEX.Ralnotix.Common.Utils;
using TORDABEX.Ralnotix.Common.Events;
using TORDABEX.Ralnotix.Common.Properties;
using TORDABEX.Ralnotix.Common.Utils.LogUtilities;

namespace TORDABEX.Ralnotix.Common.Communication
{
    /// <summary>
    /// Contiene los manejadores para crear las colas de mensajes que se enviarán, mediante diferentes prioridades.
    /// </summary>
    public class MessageManager
    {
        /// <summary>
        /// Once true, every reconnection queues an "LCL" command so the panel session is
        /// re-established.
        /// </summary>
        public bool PanelInitialized
        {
            get { return _PanelInitialized; }
            set { _PanelInitialized = value; }
        }

        /// <summary>
        /// Only the normal queue is checked; pending priority messages do not make this false.
        /// </summary>
        public bool NoMessages { get { return (NormalMessages.Count == 0); } }

		internal string localIPAddress;

        /// <summary>
        /// Remembered after the first connection so reconnections bind to the same local port, and
        /// address, again.
        /// </summary>
        internal int localPort = 0;

        //MUY IMPORTANTE PARA EL ENVIO NORMAL DE LOS MENSAJES
        private const int MAX_MESSAGE_ID = 50;

        private int _CONTADOR_MSG_ID = 0;

        private string panelIP;
        private int panelPort;
        #region Manejo de hilos y de las listas de mensajes

        private bool _PanelInitialized = false;

        private System.Timers.Timer tmrReconectar;
        private Queue<Mensaje> NormalMessages;
        private Queue<Mensaje> PriorityMessages;
        API RalnotixApi;
        /// <summary>
        /// Socket de comunicación con la central.
        /// </summary>
        SocketCliente sock;

        /// <summary>
        /// Locks are taken on string literals, which are interned, so any other code locking the
        /// same literal shares these locks.
        /// </summary>
        private string locker = "LOCK";
        private string lockerCola = "LOCK_COLA";
        private string lockerColaPrioritaria = "LOCK_PRIORITARIO";

        private Thread SendingMessagesThread = null;

        public bool StopGeneral = false;
        #endregion


        public MessageManager()
        {
            RalnotixApi = new API();
            // Reconnection is retried every 15 s; the timer is stopped on each attempt and
            // restarted only on failure or a lost connection.
            tmrReconectar = new System.Timers.Timer(15000);
            tmrReconectar.Elapsed += new System.Timers.ElapsedEventHandler(TmrReconectar_Elapsed);
            tmrReconectar.Stop();
            NormalMessages = new Queue<Mensaje>();
            PriorityMessages = new Queue<Mensaje>();
        }

        

        private void TmrReconectar_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Stopped first so a slow connect is not overlapped by another elapsed event.
                tmrReconectar.Stop();
                // Tras DisconnectFromPanel no se reconecta.
                if (StopGeneral) return;

                sock = new SocketCliente(panelIP, panelPort);
                sock.DatosRecibidos += new EventHandler(Sock_DatosRecibidos);
                sock.ConexionTerminada += new EventHandler(Sock_ConexionTerminada);
                sock.Connect(localIPAddress, localPort);
                string newIP = sock.GetLocalIPAddress();
                if (newIP != null && this.localIPAddress != newIP) localIPAddress = newIP;
                int newPort = sock.GetLocalPort();
                if (newPort != -1 && this.localPort != newPort) localPort = newPort;

                // Pending normal messages are dropped on reconnect; they would wait for
                // acknowledgements from the old session.
                lock (this.lockerCola)
                {
                    NormalMessages.Clear();
                }

                sock.Listen();

                // Queued with encrypt false, so the local-connect command goes out plain.
                if (PanelInitialized) AddMessageToSend(MessageManager.MessagePriorities.Normal, Conexion.CMD_LocalConnect, false);

                // The sending thread survives reconnections and only reads the current sock, so it
                // is created just once.
                if (SendingMessagesThread == null)
                {
                    LogHelper.Log(LogTarget.File, " Inicializando hilo EnviarMensajes en TmrReconectar_Elapsed().");
                    SendingMessagesThread = new Thread(new ThreadStart(SendMessages));
                    SendingMessagesThread.Start();
                }

                OnConnectionEstablished(new EventArgs());
            }
            catch (Exception er)
            {
                OnLog(new LogMessageEventArgs()
                    {
                        Nivel = LogMessageEventArgs.NIVELES.ERROR,
                        Mensaje = Messages.LOG_CONNECTION_FAILURE
                    });
                LogHelper.Log(LogTarget.File, " Excepción en TmrReconectar_Elapsed(). " + er.GetType().Name + " - " + er.Message + " | " + er.StackTrace);
                this.tmrReconectar.Start();
            }
        }

        /// <summary>
        /// Conecta el socket al host. Si la conexión se realiza correctamente, inicializa los hilos pertinentes.
        /// </summary>
        /// <param name="dirIP">The dir IP.</param>
        /// <param name="puerto">The puerto.</param>
        public bool ConnectToPanel(string dirIP, int puerto)
        {
            
            // Unlike the reconnect path, the first connection lets the OS choose the local
            // endpoint and then records it for later reconnections.
            try {
                this.StopGeneral = false;
				this.panelIP = dirIP;
				this.panelPort = puerto;

                sock = new SocketCliente(dirIP, puerto);
                sock.DatosRecibidos += new EventHandler(Sock_DatosRecibidos);
                sock.ConexionTerminada += new EventHandler(Sock_ConexionTerminada);
                sock.Connect();
                lock (this.lockerCola)
                {
                    NormalMessages.Clear();
                }
                sock.Listen();
				this.localPort = sock.GetLocalPort();
                this.localIPAddress = sock.GetLocalIPAddress();
                LogHelper.Log(LogTarget.File, string.Format(" Socket is listening: LocalIP={0}, LocalPort={1}.", localIPAddress, localPort));
                tmrReconectar.Stop();

                // A second call keeps the sending thread that is still running.
                if (SendingMessagesThread == null || !SendingMessagesThread.IsAlive)
                {
                    LogHelper.Log(LogTarget.File, " Inicializando hilo EnviarMensajes en Conectar().");
                    SendingMessagesThread = new Thread(new ThreadStart(SendMessages));
                    SendingMessagesThread.Start();
                }
                OnConnectionEstablished(new EventArgs());
                OnLog(new LogMessageEventArgs()
                    {
                        Nivel = LogMessageEventArgs.NIVELES.LOG,
                        Mensaje = Messages.LOG_CONNECTION_ESTABLISHED
                    });
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log(LogTarget.File, " Excepción en Conectar(). " + ex.GetType().Name + " - " + ex.Message + " | " + ex.StackTrace);
                OnLog(new LogMessageEventArgs()
                    {
                        Nivel = LogMessageEventArgs.NIVELES.ERROR,
                        Mensaje = Messages.LOG_CONNECTION_FAILURE
                    });
                this.tmrReconectar.Start();
                return false;
            }
        }

        public void DisconnectFromPanel()
        {
            try
            {
                // Set before disconnecting so Sock_ConexionTerminada does not restart the
                // reconnect timer.
                this.StopGeneral = true;
                tmrReconectar.Stop();
                sock.Disconnect();
                if (SendingMessagesThread != null && SendingMessagesThread.IsAlive) SendingMessagesThread.Abort();
                // Una nueva conexión no debe encontrar vivo el hilo que se detiene.
                if (SendingMessagesThread != null) SendingMessagesThread.Join();
            }
            catch {
                OnLog(new LogMessageEventArgs()
                    {
                        Nivel = LogMessageEventArgs.NIVELES.ERROR,
                        Mensaje = Messages.LOG_CONNECTION_FAILURE
                    });
            }
        }

        private void Sock_ConexionTerminada(object sender, EventArgs e)
        {
            try
            {
                LogHelper.Log(LogTarget.File, " SOCK_CONEXION TERMINADA: Lanzando ErrorOcurrido. Conectando a" + ((SocketCliente)sender).IPDelHost + ":" + ((SocketCliente)sender).PuertoDelHost);
                OnErrorOcurrido(new TORDABEX.Ralnotix.Common.Events.ErrorEventArgs()
                {
                    Error = Messages.ERR_CONNECTION_LOST,
                    Descripcion = Messages.ERR_CONNECTION_LOST_DESC
                });
                // Removing a new delegate for the same method unsubscribes the original handler,
                // so the dead socket cannot raise events again; a socket already replaced by a new
                // connection does not start the reconnect timer.
                ((SocketCliente)sender).ConexionTerminada -= new EventHandler(Sock_ConexionTerminada);
                ((SocketCliente)sender).DatosRecibidos -= new EventHandler(Sock_DatosRecibidos);
                if (!StopGeneral && sender == sock) this.tmrReconectar.Start();
            }
            catch (Exception er)
            {
                LogHelper.Log(LogTarget.File, " Excepción al gestionar una interrupción de la conexión. " + er.GetType().Name + " - " + er.Message + " | " + er.StackTrace);
            }
        }

        /// <summary>
        /// Only the text decoded by the API reaches subscribers.
        /// </summary>
        private void Sock_DatosRecibidos(object sender, EventArgs e)
        {
            string texto = RalnotixApi.BytesRecibidosToString(ByteUtilities.HexStringToByteArray(((DatosRecibidosEventArgs)e).Datos));
            OnMensajeRecibido(new MensajeRecibidoEventArgs()
            {
                Mensaje = texto
            });
        }

        public void ClearNormalMessages()
        {
            lock (this.lockerCola)
            {
                NormalMessages.Clear();
            }
        }
        public void ClearPriorityMessages()
        {
            lock (this.lockerColaPrioritaria)
            {
                PriorityMessages.Clear();
            }
        }
        public void ClearAllMessages()
        {
            ClearPriorityMessages();
            ClearNormalMessages();
        }

        /// <summary>
        /// With reinsert true the head message moves to the back of the queue instead of being
        /// dropped.
        /// </summary>
        public void DeleteMsgFromQueue(MessagePriorities priority, bool reinsert = false)
        {
            lock (this.lockerCola)
            {
                switch (priority)
                {
                    case MessagePriorities.Normal:
                        if (NormalMessages.Count > 0)
                        {
                            Mensaje m = NormalMessages.Dequeue();
                            if (reinsert) NormalMessages.Enqueue(m);
                        }
                        break;
                    case MessagePriorities.High:
                        lock (this.lockerColaPrioritaria)
                        {
                            if (PriorityMessages.Count > 0)
                            {
                                Mensaje m = PriorityMessages.Dequeue();
                                if (reinsert) PriorityMessages.Enqueue(m);
                            }
                        }
                        break;
                }
            }
        }
        //La variable idMsg es para poder mantener el id del mensaje y poder reenviarlo en caso de borrarlo de la cola.
        public void AddMessageToSend(MessagePriorities priority, string command, bool encrypt, int idMsg = -1)
        {
            int id;
            if (idMsg < 0) id = GetMSG_ID(); else id = idMsg;
            Mensaje msg = new Mensaje(id, command, encrypt);
            switch (priority)
            {
                case MessagePriorities.Normal:
                    lock (this.lockerCola)
                    {
                        NormalMessages.Enqueue(msg);
                    }
                    break;
                case MessagePriorities.High:
                    lock (this.lockerColaPrioritaria)
                    {
                        PriorityMessages.Enqueue(msg);
                    }
                    break;
            }
        }

        public Mensaje ViewMessage(MessagePriorities priority)
        {
            Mensaje msg = null;
            lock (this.lockerCola)
            {
                switch (priority)
                {
                    case MessagePriorities.Normal:
                        if (NormalMessages.Count > 0) msg = NormalMessages.Peek();
                        break;
                    case MessagePriorities.High:
                        lock (this.lockerColaPrioritaria)
                        {
                            if (PriorityMessages.Count > 0) msg = PriorityMessages.Peek();
                        }
                        break;
                }
            }
            return msg;
        }

        public int GetMSG_ID()
        {
            /*
             * Se generarán solo números para poder guardar en la DB. Los comandos se generan en forma de string
             * para poder crear comandos más legibles. Es decir, si por ejemplo las salidas en vez de pasarse
             * como enteros se pasan como cadenas de 2 carácteres en forma de hexa, podían devolverse números
             * negativos reconozidos además como carácteres no imprimibles.
             * Por ello, se optó por hacer uso de un autonúmerico para generar no solo los ID's de Mensaje, si
             * no que servirán además como ID para una grabación en base de datos del insert.
             */
            lock (this.locker)
            {
                int temp = _CONTADOR_MSG_ID;
                // Wraps modulo 50: after 49 the next ID is 0, so IDs repeat and two pending
                // messages can share one.
                _CONTADOR_MSG_ID = (_CONTADOR_MSG_ID + 1) % MAX_MESSAGE_ID;
                return temp;
            }
        }



        /// <summary>
        /// Método que envía los mensajes de las colas de mensajes, dándole prioridades a los mensajes prioritarios y esperando un tiempo entre envío de los mismos.
        /// Este método se ejecuta en un Thread.
        /// </summary>
        private void SendMessages()
        {
            while (!StopGeneral)
            {
                try
                {
                    //	*** MENSAJES CON PRIORIDAD
                    while (PriorityMessages.Count > 0)
                    {
                        Mensaje msg;
                        lock (this.lockerColaPrioritaria)
                        {
                            msg = PriorityMessages.Dequeue();
                        }
                        sock.SendData(RalnotixApi.GenerarMensajeBytes(msg.Texto, msg.Encriptado, int.Parse(msg.Id)));
                        Thread.Sleep(Constants._MS_ENTRE_ENVIOS / 2);
                    }

                    //	ENVIO DE MENSAJES	
                    if (NormalMessages.Count > 0)
                    {
                        Mensaje msg;
                        lock (this.lockerCola)
                        {
                            msg = NormalMessages.Peek();
                            // Messages with ID 49 or less stay at the head until something else
                            // removes them, which serves as the acknowledgement; ZBYPAS with a
                            // higher ID and every ACTUO are removed at once. Since IDs stay in
                            // 0..49, this keeps ZBYPAS and drops ACTUO.
                            if (!(int.Parse(msg.Id) <= 49 && !msg.Texto.Contains(Control.CMD_ANULAR)) || msg.Texto.Contains(Control.CMD_ACTIVAR)) msg = NormalMessages.Dequeue();
                        }

                        bool timeout;
                        do
                        {
                            Mensaje msgCopia = msg;
                            // Enviamos
                            try
                            {
                                LogHelper.Log(LogTarget.File, " --> Se envía: '" + msg.Texto + "'");
                            }
                            catch (Exception) { }
                            sock.SendData(RalnotixApi.GenerarMensajeBytes(msg.Texto, msg.Encriptado, int.Parse(msg.Id)));
                            //RECONOCIMIENTO
                            DateTime timeoutTime = DateTime.Now.AddMilliseconds(Constants._MS_ENTRE_ENVIOS * 20);

                            // Busy-waits on the lock with no sleep, keeping one core busy while
                            // waiting.
                            while (msgCopia != null && msg == msgCopia && timeoutTime > DateTime.Now)
                            {
                                lock (this.lockerCola)
                                {
                                    if (NormalMessages.Count > 0)
                                        msgCopia = NormalMessages.Peek();
                                    else msgCopia = null;
                                }
                            }
                            // A dequeued message no longer at the head counts as done, so removed
                            // messages are sent only once; a new head with the same wrapped ID is
                            // another message.
                            timeout = msgCopia != null && msg == msgCopia;
                        }
                        while (timeout);
                    }
                    else Thread.Sleep(500);
                }
                catch (Exception er)
                {

                    LogHelper.Log(LogTarget.File, "EXCEPTION: " + er.GetType().ToString() + " - " + er.Message + " | " + er.StackTrace);
                }
            }
        }


        #region Eventos y Enumeraciones

        /// <summary>
        /// Enumerado que representa las distintas prioridades del mensaje en las colas.
        /// </summary>
        public enum MessagePriorities
        {
            Normal = 1,
            High = 2,
        }

        /// <summary>
        /// Evento que representa la recepción de un nuevo mesaje desde la central.
        /// </summary>
        public event MensajeRecibidoEventHandler MensajeRecibido;
        
        public delegate void MensajeRecibidoEventHandler(object sender, MensajeRecibidoEventArgs e);

        protected virtual void OnMensajeRecibido(MensajeRecibidoEventArgs e)
        {
            MensajeRecibidoEventHandler handler = MensajeRecibido;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Evento que representa un posible error en la cola.
        /// </summary>
        public event ErrorEventHandler ErrorOcurrido;
        /// <summary>
        /// Delegate ErrorEventHandler
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ErrorEventArgs" /> instance containing the event data.</param>
        public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

        /// <summary>
        /// Evento que lanza todos los eventos subscritos.
        /// </summary>
        /// <param name="e">The <see cref="ErrorEventArgs"/> instance containing the event data.</param>
        protected virtual void OnErrorOcurrido(ErrorEventArgs e)
        {
            ErrorEventHandler handler = ErrorOcurrido;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Evento que recoge los mensajes de Log.
        /// </summary>
        public event LogMessageEventHandler LogMessage;

        public delegate void LogMessageEventHandler(object sender, LogMessageEventArgs e);

        protected virtual void OnLog(LogMessageEventArgs e)
        {
            LogMessageEventHandler handler = LogMessage;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Evento que representa el establecimiento de la conexión con el sistema.
        /// </summary>
        public event EventHandler ConnectionEstablished;
        /// <summary>
        /// Evento que lanza todos los eventos subscritos.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnConnectionEstablished(EventArgs e)
        {
            EventHandler handler = ConnectionEstablished;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion


		/// <summary>
		/// Passes the scrambling key to the API used to build every outgoing message.
		/// </summary>
		public void InicializarScramBuf(UInt32 init_key = 1)
		{
			RalnotixApi.InicializarScramBuf(init_key);
		}


	}
}
