/*
 * The texts are grouped as zone, partition and output pairs, followed by panel-wide conditions.
 * Because they are const, a changed text reaches only assemblies rebuilt against this one.
 */
namespace TORDABEX.Ralnotix.Common.Definitions
{
    /// <summary>
    /// Textos de los eventos que el plug-in envía al sistema de vídeo.
    /// </summary>
    public static class Events
    {
        public const string ZONA_ALARMA = "Zone alarm";
        public const string ZONA_ANULADA = "Zone bypassed";
        /// <summary>
        /// The text for a zone returning from bypass, the counterpart of ZONA_ANULADA.
        /// </summary>
        public const string ZONA_RESTABLECIDA = "Zone unbypassed";
        public const string PARTICION_ALARMA = "Partition alarm";
        public const string PARTICION_ARMADA = "Partition armed";
        public const string PARTICION_DESARMADA = "Partition disarmed";
        public const string SALIDA_ACTIVADA = "Output activated";
        public const string SALIDA_DESACTIVADA = "Output deactivated";
        /// <summary>
        /// From here on, each text names one panel-wide condition rather than a numbered zone,
        /// partition or output.
        /// </summary>
        public const string PANEL_ALARMA_BATERIA = "Panel battery trouble";
        public const string PANEL_ALARMA_ALIMENTACION = "Panel mains supply trouble";
        public const string PANEL_ALARMA_LINEA_TELEFONICA = "Panel phone line trouble";
        public const string PANEL_ALARMA_RELOJ = "Panel clock trouble";
        public const string PANEL_ALARMA_TAMPER_CAJA = "Panel box tamper";
        public const string PANEL_ALARMA_MODULO_AUXILIAR = "Panel auxiliary module trouble";
        public const string PANEL_ALARMA_BUSRS485 = "Panel RS-485 bus trouble";
        public const string PANEL_ALARMA_PROBLEMA_CAMPANA = "Panel bell trouble";
        public const string PANEL_ALARMA_TAMPER_CAMPANA = "Panel bell tamper";
        public const string PANEL_ALARMA_DESCONEXION = "Panel disconnected";
    }
}
