/*
 * SQLite row for a supplier, keyed by the text IDProveedor.
 */
using SQLite;

namespace TorvaRen.SYDALOR.Models.Compras
{
    public class Proveedor
    {
        [PrimaryKey]
        public string IDProveedor { get; set; }
        public string DescProveedor { get; set; }
    }
}
