/*
 * SQLite row for a purchase order, keyed by IDPedido, with its number.
 */
using SQLite;

namespace TorvaRen.SYDALOR.Models.Compras
{
    public class Pedido
    {
        [PrimaryKey]
        public int IDPedido { get; set; }
        public string NPedido { get; set; }
    }
}
