using System.Collections.Generic;

namespace TORDABEX.Ralnotix.Common.Entities
{
    /// <summary>
    /// Partición de la central, con las zonas que le pertenecen.
    /// </summary>
    public class Partition
    {
        public enum STATUS { UNKNOWN, READY, NOT_READY, ARMED, ARMED_PARTIALLY, ALARM, TROUBLE }

        /// <summary>
        /// Nombre corto ("P01"); Description es la etiqueta programada en la central.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }
        public STATUS Status { get; set; }
        public Dictionary<int, Zone> Zones { get; } = new Dictionary<int, Zone>();
    }

    public class Zone
    {
        public enum STATUS { UNKNOWN, READY, OPEN, ARMED, ALARM, BYPASSED, TAMPER, TROUBLE }

        public int Number { get; set; }
        public string Description { get; set; }
        public STATUS Status { get; set; }
    }

    public class Output
    {
        public enum STATUS { UNKNOWN, ON, OFF }

        public string Description { get; set; }
        public STATUS Status { get; set; }
    }
}
