using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TORDABEX.Ralnotix.Common.Utils;
using TORDABEX.Ralnotix.Common.Utils.LogUtilities;

namespace TORDABEX.Ralnotix.Common.Communication
{
    /// <summary>
    /// Clase que actúa como una capa de abstracción de las librerías de sockets, para utilizar indistintamente cualquier tipo de protocolo de comunicación.
    /// </summary>
    public class SocketCliente
    {
        /// <summary>
        /// One read never takes more than this many bytes, so a panel reply longer than 1536 bytes
        /// reaches subscribers split across several DatosRecibidos events.
        /// </summary>
        private const int MAX_BUFFER_SIZE = 1536;
        private NetworkStream Stm;
        private string m_IPDelHost;
        private string m_PuertoDelHost;
        private bool _Conectado;
        private bool detener = false;
        private TcpClient tcpClnt;
        private Thread tcpThrd;

        #region Eventos
        /// <summary>
        /// Evento que indica que la conexión ha terminado.
        /// </summary>
        public event EventHandler ConexionTerminada;
        /// <summary>
        /// Evento que lanza todos los eventos subscritos.
        /// </summary>
        protected virtual void OnConexionTerminada()
        {
            EventHandler handler = ConexionTerminada;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        //Eventos para Transmisión de Datos
        /// <summary>
        /// Evento de salida que vuelca los datos recogidos mediante la conexión.
        /// </summary>
        public event EventHandler DatosRecibidos;
        /// <summary>
        /// Evento que lanza todos los eventos subscritos.
        /// </summary>
        /// <param name="drea">The <see cref="DatosRecibidosEventArgs"/> instance containing the event data.</param>
        protected virtual void OnDatosRecibidos(DatosRecibidosEventArgs drea)
        {
            EventHandler handler = DatosRecibidos;
            if (handler != null)
            {
                handler(this, drea);
            }
        }
        #endregion

        /// <summary>
        /// Obtiene o establece la direccion IP del host remoto.
        /// </summary>
        /// <value>La IP del host.</value>
        public string IPDelHost
        {
            get { return m_IPDelHost; }
            set { m_IPDelHost = value; }
        }

        /// <summary>
        /// Obtiene o establece el puerto del host remoto.
        /// </summary>
        /// <value>El puerto del host.</value>
        public string PuertoDelHost
        {
            get { return m_PuertoDelHost; }
            set { m_PuertoDelHost = value; }
        }


        /// <summary>
        /// Obtiene o establece un valor booleano que indica el estado de la conexión.
        /// true = Conectado.
        /// false = No conectado.
        /// </summary>
        /// <value>
        ///   <c>true</c> Conectado; De lo contrario, si <c>false</c> No conectado.
        /// </value>
        public bool Conectado
        {
            get { return (_Conectado); }
            set { _Conectado = value; }
        }

        /// <summary>
        /// Reads the socket.
        /// </summary>
        private void LeerSocket()
        {
            // Runs on the thread started by Listen until the peer closes, a read fails or
            // StopListening sets detener; then it closes the stream and client and raises
            // ConexionTerminada once.
            while (!detener)
            {
                try
                {
                    Byte[] buff = new Byte[MAX_BUFFER_SIZE];

                    // Read can return anything from 0 to numBytesToRead. 
                    // This method blocks until at least one byte is read.
                    int k = Stm.Read(buff, 0, buff.Length);
                    // Read returns 0 only when the remote side has closed the connection, so this
                    // ends the loop instead of spinning on an empty stream.
                    if (k == 0)
                    {
                        Conectado = false;
                        detener = true;
                        continue;
                    }

                    //Convertimos en StringHexadecimal los k bytes leídos, ceros finales incluidos.
                    string my_result = ByteUtilities.ByteArrayToHexString(buff.Take(k).ToArray(), false);
                    //Lanzamos el Evento de salida. (Que recoge la posterior clase).
                    DatosRecibidosEventArgs drea = new DatosRecibidosEventArgs();
                    drea.Datos = my_result;
                    OnDatosRecibidos(drea);
                }
                catch (Exception e)
                {
                    // Any read failure, including the stream being closed by Disconnect, is
                    // treated as a lost connection and ends the loop.
                    LogHelper.Log(LogTarget.File, "EXCEPCION DENTRO DE SOCKET CLIENTE LeerSocket(). " + e.GetType().ToString() + " - " + e.Message + Environment.NewLine + e.StackTrace);
                    Conectado = false;
                    detener = true;
                }
            }
            _Conectado = false;
            Stm.Close();
            tcpClnt.Close();
            OnConexionTerminada();
        }

        /// <summary>
        /// Hex-encodes the bytes up to the last non-zero one, two upper-case digits per byte.
        /// Example: {0x4F, 0x4B, 0x00, 0x00} gives "4F4B".
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytes)
        {
            string hex = "";

            int last = 0;
            bool encontrado = false;

            // The scan stops before index 0, so an all-zero buffer still yields "00" for the first
            // byte rather than an empty string.
            for (int pos = bytes.Length - 1; (pos > 0 && !encontrado); pos--)
            {
                if (bytes[pos] != 0)
                {
                    last = pos;
                    encontrado = true;
                }
            }

            for (int i = 0; i <= last; i++)
            {
                // Built by string concatenation, which is quadratic in length; fine for at most
                // 1536 bytes.
                hex = hex + bytes[i].ToString("X2");
            }
            return (hex);
        }

        /// <summary>
        /// Inicializa la clase socketCliente.
        /// </summary>
        /// <param name="ip">Dirección Ip del host remoto.</param>
        /// <param name="puerto">Puerto del host remoto.</param>
        public SocketCliente(string ip, int puerto)
        {
            if (NetworkUtilities.CheckIPv4(ip) && puerto > 0 && puerto <= 65535)
            {
                IPDelHost = ip;
                PuertoDelHost = puerto.ToString();
                Conectado = false;
            }
            else throw new ArgumentException("El parámetro no es válido", NetworkUtilities.CheckIPv4(ip) ? "puerto" : "ip");
        }

        /// <summary>
        /// Crea una nueva conexión TCP y vincula al cliente a un dispositivo escuchando en el puerto remoto especificado.
        /// </summary>
        /// <param name="ip">La dirección IP local desde la que se conectará (por defecto, obtiene la ip local)</param>
        /// <param name="puertoLocal">El puerto local desde el que se conectará (por defecto, obtiene un puerto libre)</param>
        /// <returns>Valor booleano que indica la validez de la conexión. True = Conectado.</returns>
        public bool Connect(string ip = "", int puertoLocal = -1)
        {
            try
            {
                //Creamos e inicializamos la conexión tcp/ip.
                if (puertoLocal > 0 && puertoLocal <= 65535)
                {
                    IPAddress localIP;
                    bool valid = false;
                    if (ip == "") ip = NetworkUtilities.GetLocalIPAddressStr();
                    valid = IPAddress.TryParse(ip, out localIP);
                    
                    // If the local address cannot be parsed, the OS chooses the local endpoint.
                    if (valid) tcpClnt = new TcpClient(new IPEndPoint(localIP, puertoLocal));
                    else tcpClnt = new TcpClient();
                }
                else
                {
                    tcpClnt = new TcpClient();
                }
                tcpClnt.Connect(IPDelHost, int.Parse(PuertoDelHost));
                Stm = tcpClnt.GetStream();
            }
            catch (SocketException ex)
            {
                Conectado = false;
                if (Stm != null) Stm.Close();
                if (tcpClnt != null) tcpClnt.Close();
                // Rethrowing with "throw ex" resets the stack trace to this method; callers only
                // see the exception type and message.
                throw ex;
            }
            catch (Exception er)
            {
                Conectado = false;
                if (Stm != null) Stm.Close();
                if (tcpClnt != null) tcpClnt.Close();
                throw er;
            }

            Conectado = true;
            return true;
        }

        /// <summary>
        /// Inicializa el thread de lectura del socket. Esta función inicia el proceso de recepción de datos en el socket.
        /// </summary>
        public void Listen()
        {
            try
            {
                detener = false;
                //Cada vez que llegan datos por el socket, quiero que salte un evento
                //y se ejecute la función "LeerSocket()"
                tcpThrd = new Thread(new ThreadStart(LeerSocket));
                //Se inicia el thread.
                tcpThrd.Start();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only sets the flag; a thread blocked in Stm.Read does not notice it until data arrives
        /// or the stream fails.
        /// </summary>
        public void StopListening()
        {
            if (!detener) detener = true;
        }

        /// <summary>
        /// Método que se encarga de enviar el contenido de datos a través del socket.
        /// </summary>
        /// <param name="datos">String con el contenido de texto a enviar.</param>
        public void SendData(string datos)
        {
            // Sends the string as UTF-8 without checking Conectado, unlike the byte[] overload.
            Byte[] escribir = Encoding.UTF8.GetBytes(datos);
            if (Stm != null && Stm.CanWrite) Stm.Write(escribir, 0, escribir.Length);
        }

        /// <summary>
        /// Devuelve el puerto de la máquina local.
        /// </summary>
        /// <returns></returns>
        public int GetLocalPort()
        {
            if (Stm != null && tcpClnt != null && tcpClnt.Connected)
                return ((IPEndPoint)tcpClnt.Client.LocalEndPoint).Port;
            else return -1;
        }

        /// <summary>
        /// Método que se encarga de enviar el contenido de datos a través del socket.
        /// </summary>
        /// <param name="datos">Datos en formato array de bytes a enviar.</param>
        public void SendData(byte[] datos)
        {
            // Write errors are swallowed here; a broken connection is detected by the read thread
            // instead.
            try
            {
                if (Conectado && Stm != null && Stm.CanWrite) Stm.Write(datos, 0, datos.Length);
            }
            catch (System.IO.IOException)
            {
                /* No se puede escribir en local. */
            }
        }

        /// <summary>
        /// Finaliza la conexón TCP.
        /// </summary>
        public void Disconnect()
        {
            // Thread.Abort on the reader is used after closing the stream; the reader may already
            // have raised ConexionTerminada by the time this runs.
            if (_Conectado)
            {
                Stm.Close();
                tcpClnt.Close();
                tcpThrd.Abort();
                _Conectado = false;
            }
        }

        internal string GetLocalIPAddress()
        {
            if (tcpClnt != null && tcpClnt.Client != null)
            {
                return ((IPEndPoint)tcpClnt.Client.LocalEndPoint).Address.ToString();
            }
            else return null;
        }
    }
}
