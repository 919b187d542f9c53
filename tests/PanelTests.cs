/*
 * Runs IntrusionPanel sessions against a CentralSimulada on loopback that reads its setup from
 * Config.Panel. Every event the panel raises goes into one locked list, and De<T> filters that
 * list by type. Conectado waits until discovery has reported output and zone states before a test
 * goes on. Other tests drive the CentralSimulada with Ejecutar and check the events, states and
 * log entries that result. They also cover a panel that starts offline, a wrong access code, and
 * setting the clock under another culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using RalnotixPanel;
using TORDABEX.Ralnotix.Common;
using TORDABEX.Ralnotix.Common.Entities;
using TORDABEX.Ralnotix.Common.Entities.Panels;
using TORDABEX.Ralnotix.Common.Events;
using Xunit;

namespace ZalraLia.Tests
{
    /// <summary>
    /// The panel session: IntrusionPanel against the panel stand-in on loopback.
    /// </summary>
    public class PanelTests : IDisposable
    {
        /// <summary>
        /// Port 0 takes a free port, read back through Puerto; the key 9999 and code "1234" must
        /// match what Conectar passes to IntrusionPanel.
        /// </summary>
        private readonly CentralSimulada central = new CentralSimulada("127.0.0.1", 0, 9999, "1234", Config.Panel);
        private IntrusionPanel panel;
        /// <summary>
        /// Handlers run off the test thread, so every access takes a lock on this list.
        /// </summary>
        private readonly List<object> eventos = new List<object>();

        public PanelTests()
        {
            central.Start();
        }

        public void Dispose()
        {
            panel?.Desconectar();
            central.Stop();
        }

        /// <summary>
        /// Copies the matching events under the lock, so callers can enumerate the result without
        /// holding the lock.
        /// </summary>
        private T[] De<T>() { lock (eventos) return eventos.OfType<T>().ToArray(); }

        private IntrusionPanel Conectar(string codigo = "1234")
        {
            panel = new IntrusionPanel("Panel", "127.0.0.1", central.Puerto.ToString(), "9999", codigo, 0xa001);
            panel.ErrorOcurrido += (s, e) => { lock (eventos) eventos.Add(e); };
            panel.NuevaParticion += (s, e) => { lock (eventos) eventos.Add(e); };
            panel.NuevaZona += (s, e) => { lock (eventos) eventos.Add(e); };
            panel.NuevaSalida += (s, e) => { lock (eventos) eventos.Add(e); };
            // Only the description is stored, so De<string> returns the zone names in arrival
            // order.
            panel.NombreZonaRecibido += (s, e) => { lock (eventos) eventos.Add(e.Descripcion); };
            panel.EstadoParticiones += (s, e) => { lock (eventos) eventos.Add(e); };
            panel.EstadoZonas += (s, e) => { lock (eventos) eventos.Add(e); };
            panel.EstadoSalidas += (s, e) => { lock (eventos) eventos.Add(e); };
            panel.AlarmaTecnica += (s, e) => { lock (eventos) eventos.Add(e); };
            panel.EventoLog += (s, e) => { lock (eventos) eventos.Add(e); };
            Assert.True(panel.ConnectToPanel());
            return panel;
        }

        private void Conectado()
        {
            Conectar();
            // Waits for at least one output state and exactly three zone states, one for each
            // configured zone.
            Assert.True(Esperar.Hasta(() => De<EstadoSalidaEventArgs>().Length > 0 && De<EstadoZonaEventArgs>().Length == 3));
        }

        [Fact]
        public void ConnectingDiscoversPartitionsZonesOutputsAndLabels()
        {
            Conectado();
            Assert.Equal(Constants.PanelType.LightSYS, panel.TipoPanel);
            Assert.Equal(new[] { 1, 2 }, De<NuevaParticionEventArgs>().Select(e => e.NumeroParticion));
            Assert.Equal(new[] { 1, 2, 3 }, De<NuevaZonaEventArgs>().Select(e => e.NumeroZona));
            // The output first appears under the name "O001"; its label "Siren" arrives later,
            // hence the wait on the next line.
            Assert.Equal("O001", De<NuevaSalidaEventArgs>().Single().NombreSalida);
            Assert.True(Esperar.Hasta(() => panel.Salidas[1].Description == "Siren"));
            Assert.Equal(new[] { "Front door", "Hall", "Office" }, De<string>());
            Assert.Equal("Ground floor", panel.Particiones[1].Description);
            // Zone membership follows Config.Panel: zones 1 and 2 belong to partition 1.
            Assert.Equal(new[] { 1, 2 }, panel.Particiones[1].Zones.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 3 }, panel.Particiones[2].Zones.Keys);
            Assert.All(De<EstadoParticionesEventArgs>(), e => Assert.Equal("P_READY_TO_ARM", e.Estado));
            Assert.Equal(Output.STATUS.OFF, panel.Salidas[1].Status);
        }

        [Fact]
        public void ArmingBypassOutputsAndAnAlarmGiveTheirStates()
        {
            Conectado();
            panel.ArmarParticion(1);
            Assert.True(Esperar.Hasta(() => De<EstadoParticionesEventArgs>().Any(e => e.Particion == 1 && e.Estado == "P_ARMED" && e.Nueva)));
            // The first P_ARMED event reports READY as the earlier partition state.
            Assert.Equal(Partition.STATUS.READY, De<EstadoParticionesEventArgs>().First(e => e.Estado == "P_ARMED").EstadoAnterior);

            panel.AnularZona(2);
            Assert.True(Esperar.Hasta(() => panel.Zonas[2].Status == Zone.STATUS.BYPASSED));
            panel.RestablecerZona(2);
            // Zone 2 is restored while partition 1 is armed, so it goes from BYPASSED to Z_ARMED.
            Assert.True(Esperar.Hasta(() => De<EstadoZonaEventArgs>().Any(e => e.Zona == 2 && e.EstadoPrevio == Zone.STATUS.BYPASSED && e.Estado == "Z_ARMED")));

            panel.ActivarSalida(1);
            Assert.True(Esperar.Hasta(() => De<EstadoSalidaEventArgs>().Any(e => e.Estado == "O_ON" && e.Nueva)));
            panel.DesactivarSalida(1);
            Assert.True(Esperar.Hasta(() => panel.Salidas[1].Status == Output.STATUS.OFF));

            // Zone 1 belongs to the armed partition 1, so opening it must raise both a zone alarm
            // and a partition alarm.
            central.Ejecutar("open 1");
            Assert.True(Esperar.Hasta(() => De<EstadoZonaEventArgs>().Any(e => e.Zona == 1 && e.Estado == "Z_IN_ALARM")));
            Assert.True(Esperar.Hasta(() => De<EstadoParticionesEventArgs>().Any(e => e.Particion == 1 && e.Estado == "P_IN_ALARM" && e.Nueva)));
            central.Ejecutar("open 3"); // partition 2 is disarmed: no alarm
            // The open zone leaves partition 2 not ready, and the zone reads OPEN.
            Assert.True(Esperar.Hasta(() => panel.Particiones[2].Status == Partition.STATUS.NOT_READY));
            Assert.Equal(Zone.STATUS.OPEN, panel.Zonas[3].Status);
        }

        [Fact]
        public void TechnicalFaultRaisesAlarmaTecnicaOnce()
        {
            Conectado();
            central.Ejecutar("fault B");
            Assert.True(Esperar.Hasta(() => De<AlarmaTecnicaEventArgs>().Length == 1));
            central.Ejecutar("fault X");
            Assert.True(Esperar.Hasta(() => De<AlarmaTecnicaEventArgs>().Length == 2));
            // A fresh status request, then a pause, to show that faults already reported are not
            // raised again.
            panel.LaunchGetStatus();
            Thread.Sleep(500);
            Assert.Equal(new[] { 'B', 'X' }, De<AlarmaTecnicaEventArgs>().Select(e => e.charAlarmaTecnica));
        }

        [Fact]
        public void PedirLogRaisesOneEventoLogPerEntry()
        {
            Conectado();
            panel.ArmarTodo();
            panel.DesarmarTodo();
            // Arming and disarming everything must leave at least four entries in the
            // CentralSimulada log before the request.
            Assert.True(Esperar.Hasta(() => central.Log.Count >= 4));
            panel.PedirLog(3);
            Assert.True(Esperar.Hasta(() => De<EventoLogEventArgs>().Length == 3));
            Thread.Sleep(300);
            // The three events must match the last three log entries, in the same order.
            Assert.Equal(central.Log.Skip(central.Log.Count - 3).ToArray(), De<EventoLogEventArgs>().Select(e => e.evento).ToArray());
        }

        [Fact]
        public void PanelDownAtTheStartIsInitializedWhenTheLinkComesBack()
        {
            central.Stop();
            // Binds port 0 and releases it at once, leaving a free port that nothing listens on.
            System.Net.Sockets.TcpListener libre = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((System.Net.IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            panel = new IntrusionPanel("Panel", "127.0.0.1", puerto.ToString(), "9999", "1234", 0xa001);
            panel.NuevaZona += (s, e) => { lock (eventos) eventos.Add(e); };
            // ConnectToPanel fails while the port is closed, but the panel object keeps trying.
            Assert.False(panel.ConnectToPanel());
            CentralSimulada tarde = new CentralSimulada("127.0.0.1", puerto, 9999, "1234", Config.Panel);
            tarde.Start();
            try
            {
                // Up to 25 s for a retry to connect and discover the three zones.
                Assert.True(Esperar.Hasta(() => De<NuevaZonaEventArgs>().Length == 3, 25));
                // A single session is opened on the late CentralSimulada.
                Assert.True(Esperar.Hasta(() => tarde.Sesiones == 1));
            }
            finally
            {
                panel.Desconectar();
                // Cleared after disconnecting, so Dispose does not disconnect it a second time.
                panel = null;
                tarde.Stop();
            }
        }

        [Fact]
        public void WrongRemoteAccessCodeRaisesErrorOcurrido()
        {
            Conectar("0000");
            // The CentralSimulada was set up with code "1234", so "0000" is rejected and the
            // rejection reaches ErrorOcurrido as "N01".
            Assert.True(Esperar.Hasta(() => De<ErrorEventArgs>().Any(e => e.Error == "N01")));
            ErrorEventArgs error = De<ErrorEventArgs>().First();
            Assert.Equal("127.0.0.1", error.DireccionIP);
            Assert.Equal("Panel", error.NombreEquipo);
        }

        [Fact]
        public void PonerEnHoraSetsTheClockWhateverTheDateSeparator()
        {
            CultureInfo cultura = Thread.CurrentThread.CurrentCulture;
            try
            {
                // The de-DE culture writes dates with "." as the separator.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE"); // date separator "."
                Conectado();
                central.Ejecutar("fault C");
                Thread.Sleep(100);
                // Count taken after the fault entry, so only an entry added by PonerEnHora can
                // satisfy the wait.
                int anotaciones = central.Log.Count;
                panel.PonerEnHora();
                Assert.True(Esperar.Hasta(() => central.Log.Count > anotaciones));
                Assert.Contains("Clock set", central.Log.Last());
                // A clock command that was not understood would show up here as an error.
                Assert.Empty(De<ErrorEventArgs>());
            }
            finally
            {
                // Restores the thread culture, so later tests run under the culture they started
                // with.
                Thread.CurrentThread.CurrentCulture = cultura;
            }
        }
    }
}
