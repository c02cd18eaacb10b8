/*
 * Warehouse location row for SQLite, with DescUbicacion as its description.
 */
using SQLite;

namespace TorvaRen.SYDALOR.Models.Stocks
{
    public class Ubicacion
    {
        /// <summary>
        /// The pair IDUbicacion and IDAlmacen must be unique, so location A1 may appear in two
        /// warehouses but not twice in one.
        /// </summary>
        [Indexed(Name = "UbicacionAlmacen", Order = 1, Unique = true)]
        public string IDUbicacion { get; set; }
        [Indexed(Name = "UbicacionAlmacen", Order = 2, Unique = true)]
        public string IDAlmacen { get; set; }
        public string DescUbicacion { get; set; }       
    }
}
