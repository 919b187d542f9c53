/*
 * Event argument types for panel reports: zone, partition and output state changes, the system's
 * technical alarm letters, how many zones, partitions and outputs are configured, newly found
 * items with their labels, single technical alarms and log events. Each state change carries the
 * new state as a text code, and zones and partitions also carry the previous state as their entity
 * enum.
 */
using System;
using TORDABEX.Ralnotix.Common.Entities;

namespace TORDABEX.Ralnotix.Common.Events
{
    public class EstadoZonaEventArgs : EventArgs
    {
        /// <summary>
        /// Zone number as reported by the panel.
        /// </summary>
        public int Zona { get; set; }
        /// <summary>Z_READY, Z_OPEN, Z_ARMED, Z_IN_ALARM, Z_BYPASSED, Z_TAMPER o Z_TROUBLE.</summary>
        public string Estado { get; set; }
        /// <summary>Cierto si el estado ha cambiado.</summary>
        public bool Nueva { get; set; }
        /// <summary>
        /// Previous state as a Zone.STATUS value, while Estado holds the new state as a text code,
        /// so a handler compares across the two forms.
        /// </summary>
        public Zone.STATUS EstadoPrevio { get; set; }
    }

    public class EstadoParticionesEventArgs : EventArgs
    {
        public int Particion { get; set; }
        /// <summary>P_READY_TO_ARM, P_NOT_READY, P_ARMED, P_ARMED_PARTIALLY, P_IN_ALARM o P_TROUBLE.</summary>
        public string Estado { get; set; }
        public bool Nueva { get; set; }
        /// <summary>
        /// Named EstadoAnterior here but EstadoPrevio for zones; handlers must use each name as it
        /// stands.
        /// </summary>
        public Partition.STATUS EstadoAnterior { get; set; }
    }

    public class EstadoSalidaEventArgs : EventArgs
    {
        public int Salida { get; set; }
        /// <summary>O_ON, O_OFF u O_UNKNOWN.</summary>
        public string Estado { get; set; }
        public bool Nueva { get; set; }
    }

    public class EstadoPanelEventArgs : EventArgs
    {
        /// <summary>Letras de alarmas técnicas activas del estado del sistema.</summary>
        public string Estado { get; set; }
    }

    public class ConfiguracionZonasEventArgs : EventArgs
    {
        /// <summary>
        /// Count of zones the panel reports as configured.
        /// </summary>
        public int NumZonas { get; set; }
    }

    public class ConfiguracionParticionesEventArgs : EventArgs
    {
        public int NumParticiones { get; set; }
    }

    public class ConfiguracionSalidasEventArgs : EventArgs
    {
        public int NumSalidas { get; set; }
    }

    public class NuevaParticionEventArgs : EventArgs
    {
        public int NumeroParticion { get; set; }
        /// <summary>
        /// Partitions and outputs use Description, while zones use Descripcion.
        /// </summary>
        public string Description { get; set; }
    }

    public class NuevaZonaEventArgs : EventArgs
    {
        public int NumeroZona { get; set; }
        public string Descripcion { get; set; }
    }

    public class NuevaSalidaEventArgs : EventArgs
    {
        /// <summary>"O" y el número con tres dígitos: "O001".</summary>
        public string NombreSalida { get; set; }
        public string Description { get; set; }
    }

    public class AlarmaTecnicaEventArgs : EventArgs
    {
        /// <summary>
        /// A single alarm letter, the same kind of letter EstadoPanelEventArgs.Estado holds several
        /// of.
        /// </summary>
        public char charAlarmaTecnica { get; set; }
    }

    public class EventoLogEventArgs : EventArgs
    {
        public string evento { get; set; }
    }
}
