/*
 * Routing step of a manufacturing order stored with SQLite, keyed by IDOrdenRuta, with its
 * position given by Secuencia.
 */
using SQLite;

namespace TorvaRen.SYDALOR.Models.Fabricacion
{
    public class OrdenFabricacionOperaciones
    {
        [PrimaryKey]
        public int IDOrdenRuta { get; set; }
        public int Secuencia { get; set; }
        public int IDOrden { get; set; }
        public string IDOperacion { get; set; }
        public string DescOperacion { get; set; }
    }
}
