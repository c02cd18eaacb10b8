namespace TorvaRen.SYDALOR.Models.Stocks
{
    /// <summary>
    /// Transfer request header as identified by the service.
    /// </summary>
    public class Solicitud
    {
        /// <summary>
        /// GUID Solicitud
        /// </summary>
        public string IdSolicitud { get; set; }
        /// <summary>
        /// Numero Solicitud
        /// </summary>
        public string NSolicitud { get; set; }
    }
}
