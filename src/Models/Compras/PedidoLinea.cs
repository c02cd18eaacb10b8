/*
 * Ordered line of a purchase order as returned by the service, with QPedida and the article's lot
 * and serial flags, which default to false.
 */
namespace TorvaRen.SYDALOR.Models.Compras
{
    public class PedidoLinea
    {
        public int IDPedido { get; set; }
        public string NPedido { get; set; }
        public int IDLineaPedido { get; set; }
        public string IDArticulo { get; set; }
        public string DescArticulo { get; set; } 
        public double QPedida { get; set; }
        public bool GestionStockPorLotes { get; set; } = false;
        public bool GestionStockPorNSerie { get; set; } = false;
    }
}
