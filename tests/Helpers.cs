/*
 * Shared test helpers: a polling wait that keeps Windows Forms messages flowing, a panel
 * configuration text, and a way to install a licence object directly. Hasta is what the socket and
 * panel tests use to wait for events raised on other threads. The Licencia methods hand a licence
 * in through reflection rather than reading one from disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalraLia.Tests
{
    internal static class Esperar
    {
        /// <summary>Waits up to the given seconds for the condition, pumping window messages.</summary>
        public static bool Hasta(Func<bool> condicion, double segundos = 10)
        {
            // Polls about every 20 ms and calls Application.DoEvents between checks, so handlers
            // that run through the message loop can still fire while the test thread waits.
            Stopwatch reloj = Stopwatch.StartNew();
            while (reloj.Elapsed.TotalSeconds < segundos)
            {
                if (condicion()) return true;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // One last check after the time runs out, so a condition that became true during the
            // final sleep still counts; with segundos at 0 the loop never runs and only this check
            // happens.
            return condicion();
        }
    }

    internal static class Config
    {
        /// <summary>
        /// Puts zones 1 and 2 in partition 1 and zone 3 in partition 2, with a single output;
        /// PanelTests count on these three zones and one output.
        /// </summary>
        public const string Panel = "type=LightSYS\npartition 1 Ground floor\npartition 2 First floor\nzone 1 1 Front door\nzone 2 1 Hall\nzone 3 2 Office\noutput 1 Siren\n";
    }
}

namespace ZalraLia.Tests
{
    /// <summary>
    /// The licensed state, set by the test itself: no licence file is ever made.
    /// </summary>
    internal static class Licencia
    {
        public static CyreRia.CyreRia Nueva(int paneles = 0, int dispositivos = 0)
        {
            // An activated Volume licence dated today; paneles and dispositivos set its panel and
            // device counts.
            return new CyreRia.CyreRia() { Activada = true, NumPaneles = paneles, NumDevices = dispositivos, Type = QLicense.LicenseTypes.Volume, CreateDateTime = DateTime.Today };
        }

        public static void Poner(ZalraLiaDefinition definicion, CyreRia.CyreRia licencia)
        {
            // SetValue with a null target writes the static MyLicenseManager property, so the
            // licence applies to every definition, not just the one passed in.
            typeof(ZalraLiaDefinition).GetProperty("MyLicenseManager").SetValue(null, licencia);
            // Passing a null licence clears the active flag, which is how a test sets up the
            // unlicensed state.
            if (definicion != null) definicion._LicenciaActiva = licencia != null;
        }
    }
}
