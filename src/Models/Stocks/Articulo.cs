/*
 * SQLite row for an article with its description, state text and flags for lot and serial number
 * management, both false by default.
 */
using SQLite;

namespace TorvaRen.SYDALOR.Models.Stocks
{
    public class Articulo
    {
        [PrimaryKey]
        public string IDArticulo { get; set; }
        public string DescArticulo { get; set; }
        public bool GestionStockPorLotes { get; set; } = false;
        public bool GestionStockPorNSerie { get; set; } = false;
        public string DescEstadoArticulo { get; set; }
    }
}
