namespace TORDABEX.Ralnotix.Common.Communication
{
    /// <summary>
    /// Mensaje pendiente de envío a la central.
    /// </summary>
    public class Mensaje
    {
        /// <summary>
        /// Identificador de dos dígitos con el que la central responde.
        /// </summary>
        public string Id { get; private set; }
        public string Texto { get; private set; }
        public bool Encriptado { get; private set; }

        public Mensaje(int id, string texto, bool encriptado)
        {
            Id = id.ToString("D2");
            Texto = texto;
            Encriptado = encriptado;
        }
    }
}
