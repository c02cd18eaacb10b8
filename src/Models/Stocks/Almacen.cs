/*
 * SQLite row for a warehouse, keyed by IDAlmacen, with its description.
 */
using SQLite;

namespace TorvaRen.SYDALOR.Models.Stocks
{
    public class Almacen
    {
        [PrimaryKey]
        public string IDAlmacen { get; set; }
        public string DescAlmacen { get; set; }
    }
}
