namespace TORDABEX.Ralnotix.Common
{
    /// <summary>
    /// Constantes compartidas por el enlace con la central.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Milisegundos entre envíos; el reconocimiento de un mensaje se espera 20 veces este tiempo.
        /// </summary>
        public const int _MS_ENTRE_ENVIOS = 100;

        /// <summary>
        /// Tipos de central tal como los informa PNLCNF?.
        /// </summary>
        public enum PanelType
        {
            Unknown = 0,
            LightSYS = 1
        }
    }
}
