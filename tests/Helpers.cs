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
            Stopwatch reloj = Stopwatch.StartNew();
            while (reloj.Elapsed.TotalSeconds < segundos)
            {
                if (condicion()) return true;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condicion();
        }
    }

    internal static class Config
    {
        public const string Panel = "type=LightSYS\npartition 1 Ground floor\npartition 2 First floor\nzone 1 1 Front door\nzone 2 1 Hall\nzone 3 2 Office\noutput 1 Siren\n";
    }
}
