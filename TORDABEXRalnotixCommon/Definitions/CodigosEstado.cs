/*
 * IntrusionPanel passes the letters of each status reply to the Estado* methods, stores the result
 * on the entity and passes it to Texto for its events. ALARMAS_TECNICAS filters the letters of the
 * system status. Zone and partition letters overlap ('A', 'L', 'F'), but each set is read only by
 * its own method.
 */
using System.Collections.Generic;
using TORDABEX.Ralnotix.Common.Entities;

namespace TORDABEX.Ralnotix.Common.Definitions
{
    /// <summary>
    /// Letras de estado que la central envía en SSTT, PSTTn, ZSTTn y OSTTn, y su traducción a los
    /// estados del modelo y a los textos Z_*, P_*, O_* que compara el plug-in. La central y quien
    /// la controla leen este mismo juego.
    /// </summary>
    public static class CodigosEstado
    {
        // Zonas
        public const char ZONA_ABIERTA = 'O';
        public const char ZONA_ARMADA = 'A';
        public const char ZONA_ALARMA = 'L';
        public const char ZONA_ANULADA = 'B';
        public const char ZONA_TAMPER = 'T';
        public const char ZONA_AVERIA = 'F';
        // Particiones
        public const char PARTICION_ARMADA = 'A';
        /// <summary>
        /// 'S' becomes ARMED_PARTIALLY only when neither 'L' nor 'A' is also present.
        /// </summary>
        public const char PARTICION_STAY = 'S';
        public const char PARTICION_ALARMA = 'L';
        public const char PARTICION_NO_PREPARADA = 'N';
        public const char PARTICION_AVERIA = 'F';
        // Salidas
        public const string SALIDA_ACTIVADA = "1";
        public const string SALIDA_DESACTIVADA = "0";
        /// <summary>
        /// Alarmas técnicas del estado del sistema (SSTT).
        /// </summary>
        public const string ALARMAS_TECNICAS = "BAPCXUHREY";

        /// <summary>
        /// A reply may hold several letters, and the first check that matches wins, in this order:
        /// alarm, bypassed, tamper, trouble, armed, open. "OA" gives ARMED, an empty string gives
        /// READY, and null throws.
        /// </summary>
        public static Zone.STATUS EstadoZona(string letras)
        {
            if (letras.IndexOf(ZONA_ALARMA) >= 0) return Zone.STATUS.ALARM;
            if (letras.IndexOf(ZONA_ANULADA) >= 0) return Zone.STATUS.BYPASSED;
            if (letras.IndexOf(ZONA_TAMPER) >= 0) return Zone.STATUS.TAMPER;
            if (letras.IndexOf(ZONA_AVERIA) >= 0) return Zone.STATUS.TROUBLE;
            if (letras.IndexOf(ZONA_ARMADA) >= 0) return Zone.STATUS.ARMED;
            if (letras.IndexOf(ZONA_ABIERTA) >= 0) return Zone.STATUS.OPEN;
            return Zone.STATUS.READY;
        }

        /// <summary>
        /// The same first-match rule applies, in this order: alarm, armed, stay, trouble, not
        /// ready. "AS" gives ARMED and "N" gives NOT_READY.
        /// </summary>
        public static Partition.STATUS EstadoParticion(string letras)
        {
            if (letras.IndexOf(PARTICION_ALARMA) >= 0) return Partition.STATUS.ALARM;
            if (letras.IndexOf(PARTICION_ARMADA) >= 0) return Partition.STATUS.ARMED;
            if (letras.IndexOf(PARTICION_STAY) >= 0) return Partition.STATUS.ARMED_PARTIALLY;
            if (letras.IndexOf(PARTICION_AVERIA) >= 0) return Partition.STATUS.TROUBLE;
            if (letras.IndexOf(PARTICION_NO_PREPARADA) >= 0) return Partition.STATUS.NOT_READY;
            return Partition.STATUS.READY;
        }

        /// <summary>
        /// Only an exact match counts, so " 1" or "" gives UNKNOWN.
        /// </summary>
        public static Output.STATUS EstadoSalida(string valor)
        {
            if (valor == SALIDA_ACTIVADA) return Output.STATUS.ON;
            if (valor == SALIDA_DESACTIVADA) return Output.STATUS.OFF;
            return Output.STATUS.UNKNOWN;
        }

        /// <summary>
        /// Texto(Zone.STATUS) indexes this table directly, so a status missing from it throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Zone.STATUS, string> textosZona = new Dictionary<Zone.STATUS, string>
        {
            { Zone.STATUS.READY, "Z_READY" }, { Zone.STATUS.OPEN, "Z_OPEN" }, { Zone.STATUS.ARMED, "Z_ARMED" },
            { Zone.STATUS.ALARM, "Z_IN_ALARM" }, { Zone.STATUS.BYPASSED, "Z_BYPASSED" }, { Zone.STATUS.TAMPER, "Z_TAMPER" },
            { Zone.STATUS.TROUBLE, "Z_TROUBLE" }, { Zone.STATUS.UNKNOWN, "Z_UNKNOWN" }
        };

        /// <summary>
        /// READY maps to "P_READY_TO_ARM", not "P_READY". A status missing here also throws.
        /// </summary>
        private static readonly Dictionary<Partition.STATUS, string> textosParticion = new Dictionary<Partition.STATUS, string>
        {
            { Partition.STATUS.READY, "P_READY_TO_ARM" }, { Partition.STATUS.NOT_READY, "P_NOT_READY" },
            { Partition.STATUS.ARMED, "P_ARMED" }, { Partition.STATUS.ARMED_PARTIALLY, "P_ARMED_PARTIALLY" },
            { Partition.STATUS.ALARM, "P_IN_ALARM" }, { Partition.STATUS.TROUBLE, "P_TROUBLE" }, { Partition.STATUS.UNKNOWN, "P_UNKNOWN" }
        };

        public static string Texto(Zone.STATUS estado) { return textosZona[estado]; }
        public static string Texto(Partition.STATUS estado) { return textosParticion[estado]; }
        /// <summary>
        /// The text is built from the enum member's name, so ON gives "O_ON".
        /// </summary>
        public static string Texto(Output.STATUS estado) { return "O_" + estado.ToString(); }
    }
}
