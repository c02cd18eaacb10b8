/*
 * Line already stored for a transfer request, returned in
 * ResponseSolicitudesTransferenciaAlmacenada; quantity and creation date arrive as text, and
 * Procesada starts false.
 */
namespace TorvaRen.SYDALOR.Models.Stocks
{
    public class SolicitudTransferenciaAlmacenada
    {
        public int IDRegistro { get; set; }
        public string NSolicitud { get; set; }
        public string IDSolicitud { get; set; }
        public string IDArticulo { get; set; }
        public string DescArticulo { get; set; }
        public string Cantidad { get; set; }
        public int IDUsuario { get; set; }
        public int IDEmpresa { get; set; }
        public string FechaCreacionAudi { get; set; }

        public bool Procesada { get; set; } = false;

    }
}
