/*
 * Each value is "ZalraLia." followed by the constant's own name, so BG_Paneles is
 * "ZalraLia.BG_Paneles". Both sides must use the same text. Because these are const, callers
 * compiled earlier keep the old value after a change.
 */
namespace TORDABEX.Ralnotix.Common.Definitions.Messages
{
    /// <summary>
    /// Identificadores de los mensajes entre el Event Server (BG_*) y el Smart Client (SC_*).
    /// </summary>
    public static class MilestoneMessages
    {
        public const string BG_ErrorCode = "ZalraLia.BG_ErrorCode";
        public const string BG_EstadoPanel = "ZalraLia.BG_EstadoPanel";
        public const string BG_EstadosParticionesPanel = "ZalraLia.BG_EstadosParticionesPanel";
        public const string BG_EstadosZonasPanel = "ZalraLia.BG_EstadosZonasPanel";
        public const string BG_EventoLog = "ZalraLia.BG_EventoLog";
        public const string BG_LabelsPanel = "ZalraLia.BG_LabelsPanel";
        public const string BG_Paneles = "ZalraLia.BG_Paneles";
        public const string BG_ParticionesPanel = "ZalraLia.BG_ParticionesPanel";
        public const string BG_RelacionZonasParticionesPanel = "ZalraLia.BG_RelacionZonasParticionesPanel";
        public const string BG_ZonasPanel = "ZalraLia.BG_ZonasPanel";
        public const string BG_ZoneAlarm = "ZalraLia.BG_ZoneAlarm";
        public const string BG_ZoneStandby = "ZalraLia.BG_ZoneStandby";
        /// <summary>
        /// This is the one SC_ identifier that is not a Pedir request.
        /// </summary>
        public const string SC_EnviarComando = "ZalraLia.SC_EnviarComando";
        public const string SC_PedirDatosPaneles = "ZalraLia.SC_PedirDatosPaneles";
        /// <summary>
        /// The only acknowledgement identifier in the set, paired with SC_PedirDatosPaneles.
        /// </summary>
        public const string SC_PedirDatosPaneles_ACK = "ZalraLia.SC_PedirDatosPaneles_ACK";
        public const string SC_PedirEstadoPanel = "ZalraLia.SC_PedirEstadoPanel";
        public const string SC_PedirEstadoParticiones = "ZalraLia.SC_PedirEstadoParticiones";
        public const string SC_PedirEstadoZonas = "ZalraLia.SC_PedirEstadoZonas";
        public const string SC_PedirLabelsPanel = "ZalraLia.SC_PedirLabelsPanel";
        public const string SC_PedirZonasParticiones = "ZalraLia.SC_PedirZonasParticiones";
    }
}
