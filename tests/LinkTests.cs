/*
 * Tests the panel link from the panel's side of a loopback socket. MessageManager connects to a
 * local TcpListener, and the accepted TcpClient acts as the panel. A separate API instance encodes
 * the frames the tests write and decodes the frames MessageManager sends. Decoded incoming
 * messages are collected through MensajeRecibido. The tests cover send order and resending, CRC
 * rejection, scrambling with a shared key, split reads, reconnection after a lost link, and the
 * exact command texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TORDABEX.Ralnotix.Common;
using TORDABEX.Ralnotix.Common.Commands;
using TORDABEX.Ralnotix.Common.Communication;
using TORDABEX.Ralnotix.Common.Events;
using Xunit;

namespace ZalraLia.Tests
{
    /// <summary>
    /// The panel link: SocketCliente, MessageManager and API as MessageManager joins them, against a
    /// loopback listener that plays the panel.
    /// </summary>
    public class LinkTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, which Puerto reads back after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly MessageManager mm = new MessageManager();
        /// <summary>
        /// MensajeRecibido fires off the test thread, so every access to this list takes a lock on
        /// it.
        /// </summary>
        private readonly List<string> recibidos = new List<string>();
        /// <summary>
        /// Used on the panel side only, to build frames to write and to decode what is read.
        /// </summary>
        private readonly API apiPanel = new API();
        private TcpClient panel;

        public LinkTests()
        {
            listener.Start();
            mm.MensajeRecibido += (s, e) => { lock (recibidos) recibidos.Add(e.Mensaje); };
        }

        public void Dispose()
        {
            // Disconnects the client before closing the panel socket and the listener, so the link
            // is not reported as lost while the test tears down.
            mm.DisconnectFromPanel();
            panel?.Close();
            listener.Stop();
        }

        private int Puerto { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        private void Conectar()
        {
            // ConnectToPanel must succeed before Accept, or AcceptTcpClient would block with
            // nothing queued.
            Assert.True(mm.ConnectToPanel("127.0.0.1", Puerto));
            panel = listener.AcceptTcpClient();
        }

        /// <summary>Reads frames until count messages are decoded or the time runs out.</summary>
        private List<string> LeerMensajes(int cuantos, int ms)
        {
            List<string> mensajes = new List<string>();
            // With a ReceiveTimeout, a Read that waits too long throws IOException, which ends the
            // loop below like the deadline does.
            panel.ReceiveTimeout = ms;
            byte[] buffer = new byte[4096];
            DateTime limite = DateTime.Now.AddMilliseconds(ms);
            try
            {
                while (mensajes.Count < cuantos && DateTime.Now < limite)
                {
                    int k = panel.GetStream().Read(buffer, 0, buffer.Length);
                    // A zero-byte read means the client closed the connection.
                    if (k == 0) break;
                    // Splitting the decoded text on newlines gives one entry per message even when
                    // one read holds several frames.
                    mensajes.AddRange(apiPanel.BytesRecibidosToString(buffer.Take(k).ToArray()).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            catch (System.IO.IOException) { }
            return mensajes;
        }

        [Fact]
        public void NormalMessageIsSentAsFrameAndResentUntilRemovedFromQueue()
        {
            Conectar();
            // The arguments are priority, text, scramble flag and sequence number; sequence 7
            // comes out as the two-digit prefix in "07SSTT?".
            mm.AddMessageToSend(MessageManager.MessagePriorities.Normal, "SSTT?", false, 7);
            Assert.Equal(new[] { "07SSTT?" }, LeerMensajes(1, 3000));
            // No answer: the same frame goes out again after 20 * _MS_ENTRE_ENVIOS.
            Assert.Equal(new[] { "07SSTT?" }, LeerMensajes(1, Constants._MS_ENTRE_ENVIOS * 40));
            mm.DeleteMsgFromQueue(MessageManager.MessagePriorities.Normal);
            // Once the message leaves the queue, nothing arrives even after 30 intervals, longer
            // than the resend gap.
            Assert.Empty(LeerMensajes(1, Constants._MS_ENTRE_ENVIOS * 30));
        }

        [Fact]
        public void PriorityMessageOvertakesQueuedNormalOnes()
        {
            Conectar();
            mm.AddMessageToSend(MessageManager.MessagePriorities.Normal, "PSTT1?", false, 1);
            mm.AddMessageToSend(MessageManager.MessagePriorities.Normal, "PSTT2?", false, 2);
            mm.AddMessageToSend(MessageManager.MessagePriorities.High, "ACK", false, 55);
            // Only two messages are read: the High ACK goes first, then the head of the Normal
            // queue. PSTT2? stays queued because PSTT1? has not been removed.
            Assert.Equal(new[] { "55ACK", "01PSTT1?" }, LeerMensajes(2, 3000));
        }

        [Fact]
        public void FramesReadFromSocketReachMensajeRecibidoAndBadCrcIsDropped()
        {
            Conectar();
            byte[] buena = apiPanel.GenerarMensajeBytes("ZSTT3=O", false, 60);
            byte[] mala = apiPanel.GenerarMensajeBytes("ZSTT4=O", false, 61);
            mala[mala.Length - 2] ^= 0x01; // last CRC digit changed
            // The bad frame is written first, so the good one that follows shows the reader
            // recovers after dropping it.
            panel.GetStream().Write(mala, 0, mala.Length);
            panel.GetStream().Write(buena, 0, buena.Length);
            Assert.True(Esperar.Hasta(() => { lock (recibidos) return recibidos.Contains("60ZSTT3=O"); }));
            lock (recibidos) Assert.DoesNotContain(recibidos, r => r.Contains("ZSTT4"));

            // A scrambled frame that arrives in two reads, the first ending with a zero byte.
            mm.InicializarScramBuf(9999);
            // Both sides start their scramble buffers from the same key, so the frames match.
            apiPanel.InicializarScramBuf(9999);
            // Tries up to 1900 label texts and keeps the first whose scrambled frame has a zero
            // byte past index 0; i = 96 gives "ZLBL1=a!" (one 'a', char 32 + 1).
            string texto = Enumerable.Range(0, 20 * 95).Select(i => "ZLBL1=" + new string('a', i / 95) + (char)(32 + i % 95)).First(t => Array.IndexOf(apiPanel.GenerarMensajeBytes(t, true, 62), (byte)0) > 0);
            byte[] trama = apiPanel.GenerarMensajeBytes(texto, true, 62);
            // Cuts just after that zero byte, so the first write ends on it.
            int corte = Array.IndexOf(trama, (byte)0) + 1;
            panel.GetStream().Write(trama, 0, corte);
            // The pause keeps the two writes from arriving in a single read.
            Thread.Sleep(300);
            panel.GetStream().Write(trama, corte, trama.Length - corte);
            Assert.True(Esperar.Hasta(() => { lock (recibidos) return recibidos.Contains("62" + texto); }));
        }

        [Fact]
        public void ScrambledAndPlainFramesRoundTripIncludingEscapedBytes()
        {
            const uint clave = 9999;
            mm.InicializarScramBuf(clave);
            apiPanel.InicializarScramBuf(clave);
            // A text whose scrambled frame holds a byte that travels behind a DLE.
            string texto = Enumerable.Range(0, 20 * 95).Select(i => "ZLBL1=" + new string('a', i / 95) + (char)(32 + i % 95)).First(t => apiPanel.GenerarMensajeBytes(t, true, 70).Length > t.Length + 10);
            Conectar();

            // The same text is sent and received once scrambled and once plain.
            foreach (bool cifrar in new[] { true, false })
            {
                mm.AddMessageToSend(MessageManager.MessagePriorities.High, texto, cifrar, 70);
                Assert.Equal(new[] { "70" + texto }, LeerMensajes(1, 3000));
                byte[] trama = apiPanel.GenerarMensajeBytes(texto, cifrar, 71);
                // The second frame byte equals API.CIFRADO only for a scrambled frame.
                Assert.Equal(cifrar, trama[1] == API.CIFRADO);
                panel.GetStream().Write(trama, 0, trama.Length);
                // Remove both checks for the message and takes it out, so the next loop pass
                // cannot match the earlier copy.
                Assert.True(Esperar.Hasta(() => { lock (recibidos) return recibidos.Remove("71" + texto); }));
            }
        }

        [Fact]
        public void LostConnectionRaisesErrorAndReconnectsUntilDisconnected()
        {
            List<ErrorEventArgs> errores = new List<ErrorEventArgs>();
            int conexiones = 0;
            mm.ErrorOcurrido += (s, e) => errores.Add(e);
            mm.ConnectionEstablished += (s, e) => Interlocked.Increment(ref conexiones);
            Conectar();
            // Closing the panel end is what the client sees as a lost connection.
            panel.Close();
            Assert.True(Esperar.Hasta(() => errores.Count > 0));
            Assert.Equal(ZalraLia.Properties.strings.ERR_CONNECTION_LOST, errores[0].Error);
            // Waits up to 20 s (20,000,000 µs) for a connection pending at the listener, which is
            // the automatic reconnect.
            Assert.True(listener.Server.Poll(20000000, SelectMode.SelectRead), "no reconnection");
            panel = listener.AcceptTcpClient();
            // Two connections: the first one plus the reconnect.
            Assert.True(Esperar.Hasta(() => conexiones == 2));

            // Connected again after a disconnect, messages go out.
            mm.DisconnectFromPanel();
            panel.Close();
            Conectar();
            mm.AddMessageToSend(MessageManager.MessagePriorities.Normal, "SSTT?", false, 9);
            Assert.Equal(new[] { "09SSTT?" }, LeerMensajes(1, 3000));

            // Disconnected while the reconnect timer runs: no reconnection.
            int vistos = errores.Count;
            panel.Close();
            Assert.True(Esperar.Hasta(() => errores.Count > vistos));
            mm.DisconnectFromPanel();
            // No pending connection within 16 s means DisconnectFromPanel stopped the reconnect
            // attempt.
            Assert.False(listener.Server.Poll(16000000, SelectMode.SelectRead), "reconnected after disconnect");
        }

        [Fact]
        public void CommandTextsThatThePanelSessionSends()
        {
            // The surrounding spaces in the code are dropped from the command.
            Assert.Equal("RMT=1234", Conexion.Get_RemoteConnect(" 1234 "));
            Assert.Equal("PNLCNF?", Conexion.Get_PanelConf());
            Assert.Equal(new[] { "PARTALOC&?", "ZALOC&?", "UOCALOC&?", "ZPART&*3?", "PLBL1?", "ZLBL12?", "OLBL4?" },
                new[] { General.Get_PartAloc(), General.Get_ZoneAloc(), General.Get_UoCaloc(), General.Get_ZPart(3), General.Get_PartLabel(1), General.Get_ZoneLabel(12), General.Get_OutputLabel(4) });
            Assert.Equal(new[] { "SSTT?", "PSTT2?", "ZSTT12?", "OSTT4?" },
                new[] { Estados.Get_SystemStatus(), Estados.Get_PartitionStatus(2), Estados.Get_ZoneStatus(12), Estados.Get_OutputStatus(4) });
            // LightSYS gets the plain partition commands; Unknown gets the forms ending in "P".
            Assert.Equal(new[] { "ARM=2", "ARMP=2", "DISARM=2", "DISARMP=2", "STAY=2", "STAYP=2", "ARM", "DISARM", "STAY" },
                new[] { Control.Get_ArmarParticion(2, Constants.PanelType.LightSYS), Control.Get_ArmarParticion(2, Constants.PanelType.Unknown),
                        Control.Get_DesarmarParticion(2, Constants.PanelType.LightSYS), Control.Get_DesarmarParticion(2, Constants.PanelType.Unknown),
                        Control.Get_ArmarParticionStay(2, Constants.PanelType.LightSYS), Control.Get_ArmarParticionStay(2, Constants.PanelType.Unknown),
                        Control.Get_ArmarPanel(), Control.Get_DesarmarPanel(), Control.Get_ArmarPanelStay() });
            // Bypassing and restoring a zone produce the same text, and outputs take "=1" or "=0"
            // for on and off.
            Assert.Equal(new[] { "ZBYPAS=5", "ZBYPAS=5", "ACTUO4=1", "ACTUO4=0", "QLOG=10", "CLOCK?" },
                new[] { Control.Get_AnularZona(5), Control.Get_RestablecerZona(5), Control.Get_ActivarSalida(4), Control.Get_DesactivarSalida(4), Logs.Get_QLog(10), General.Get_Clock() });
        }
    }
}
