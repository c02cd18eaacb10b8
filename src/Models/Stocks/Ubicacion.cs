using SQLite;

namespace TorvaRen.SYDALOR.Models.Stocks
{
    /// <summary>
    /// Location within a warehouse, cached locally.
    /// </summary>
    public class Ubicacion
    {
        [PrimaryKey]
        public string IDUbicacion { get; set; }
        [PrimaryKey]
        public string IDAlmacen { get; set; }
        public string DescUbicacion { get; set; }       
    }
}
