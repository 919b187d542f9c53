using System;

namespace TORDABEX.Ralnotix.Common.Events
{
    public class MensajeRecibidoEventArgs : EventArgs
    {
        /// <summary>
        /// Mensajes descifrados ("id" + texto), separados por '\n' cuando llegan varios juntos.
        /// </summary>
        public string Mensaje { get; set; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public string Error { get; set; }
        public string Descripcion { get; set; }
        public string DireccionIP { get; set; }
        public string NombreEquipo { get; set; }
    }

    public class LogMessageEventArgs : EventArgs
    {
        /// <summary>
        /// ERROR y ERRORES son el mismo nivel bajo dos nombres.
        /// </summary>
        public enum NIVELES
        {
            LOG = 0,
            ERROR = 1,
            ERRORES = ERROR,
            FATAL = 2
        }

        public NIVELES Nivel { get; set; }
        public string Mensaje { get; set; }
        public string NombreEquipo { get; set; }
    }
}
