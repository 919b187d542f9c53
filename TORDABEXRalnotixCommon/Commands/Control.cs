/*
 * Builds arm, disarm, stay, zone and output commands as text for the panel. Partition builders
 * choose their code by panel type: a LightSYS panel gets the whole-panel code with the partition
 * as its argument, and every other type gets the code ending in P. Zone and output builders ignore
 * panel type.
 */
namespace TORDABEX.Ralnotix.Common.Commands
{
    public static class Control
    {
        public const string CMD_ARMAR = "ARM";
        public const string CMD_ARMAR_PARTICION = "ARMP";
        public const string CMD_DESARMAR = "DISARM";
        public const string CMD_DESARMAR_PARTICION = "DISARMP";
        public const string CMD_ARMAR_STAY = "STAY";
        public const string CMD_ARMAR_STAY_PARTICION = "STAYP";
        /// <summary>
        /// MessageManager's sender looks for CMD_ANULAR and CMD_ACTIVAR inside the queued text to
        /// decide whether to dequeue a message before sending it, so changing these codes changes
        /// which messages it removes.
        /// </summary>
        public const string CMD_ANULAR = "ZBYPAS";
        public const string CMD_RESTABLECER = "ZBYPAS";
        public const string CMD_ACTIVAR = "ACTUO";
        public const string CMD_DESACTIVAR = "ACTUO";

        public static string Get_ArmarParticion(int p, Constants.PanelType type)
        {
            // Partition 2 gives "ARM=2" on LightSYS and "ARMP=2" on any other type.
            string comando = type == Constants.PanelType.LightSYS ? CMD_ARMAR : CMD_ARMAR_PARTICION;
            return comando + "=" + p.ToString();
        }
        public static string Get_ArmarPanel()
        {
            return CMD_ARMAR;
        }
        public static string Get_DesarmarParticion(int p, Constants.PanelType type)
        {
            string comando = type == Constants.PanelType.LightSYS ? CMD_DESARMAR : CMD_DESARMAR_PARTICION;
            return comando + "=" + p.ToString();
        }
        public static string Get_DesarmarPanel()
        {
            return CMD_DESARMAR;
        }
        public static string Get_ArmarParticionStay(int p, Constants.PanelType type)
        {
            string comando = type == Constants.PanelType.LightSYS ? CMD_ARMAR_STAY : CMD_ARMAR_STAY_PARTICION;
            return comando + "=" + p.ToString();
        }

        public static string Get_ArmarPanelStay()
        {
            return CMD_ARMAR_STAY;
        }

        public static string Get_AnularZona(int z)
        {
            return CMD_ANULAR + "=" + z.ToString();
        }

        public static string Get_RestablecerZona(int z)
        {
            return CMD_RESTABLECER + "=" + z.ToString();
        }

        public static string Get_ActivarSalida(int o)
        {
            // The output number is joined to the code and the state follows '=', so output 3 gives
            // "ACTUO3=1" here and "ACTUO3=0" from Get_DesactivarSalida.
            return CMD_ACTIVAR + o.ToString() + "=1";
        }

        public static string Get_DesactivarSalida(int o)
        {
            return CMD_DESACTIVAR + o.ToString() + "=0";
        }
    }
}
