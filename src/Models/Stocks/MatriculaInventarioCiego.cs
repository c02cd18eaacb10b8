/*
 * Contents recorded for a Matricula, namely warehouse, article, lot, location and quantity, as
 * returned in ResponseMatriculaInventarioCiego.
 */
namespace TorvaRen.SYDALOR.Models.Stocks
{
    public class MatriculaInventarioCiego
    {
        public string Matricula { get; set; }
        public string IDAlmacen { get; set; }
        public string IDArticulo { get; set; }
        public string Lote { get; set; }
        public string Ubicacion { get; set; }
        public double Cantidad { get; set; }
    }  
}
