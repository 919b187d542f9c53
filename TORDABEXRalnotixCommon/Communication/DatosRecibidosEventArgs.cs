using System;

namespace TORDABEX.Ralnotix.Common.Communication
{
    /// <summary>
    /// Datos leídos del socket, en hexadecimal.
    /// </summary>
    public class DatosRecibidosEventArgs : EventArgs
    {
        public string Datos { get; set; }
    }
}
