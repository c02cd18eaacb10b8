/*
 * Stock of an article at one warehouse, location, lot and Matricula, returned in
 * ResponseArticulo.StockArticulo and held in PedidoVentaLinea.UbicacionesDisponibles.
 */
using System;

namespace TorvaRen.SYDALOR.Models.Stocks
{
    public class ArticuloStock
    {
        //Datos complementarios
        public string IDArticulo { get; set; }
        public string DescArticulo { get; set; }
        public string IDAlmacen { get; set; }
        public string DescAlmacen { get; set; }
        public string Lote { get; set; }
        public string DescUbicacion { get; set; }
        public string Ubicacion { get; set; }
        public DateTime? FechaCaducidad { get; set; }
        //Datos del stock
        public double StockFisico { get; set; }
        public string Matricula { get; set; }
        public bool GestionStockPorLotes { get; set; } = false;
        public bool GestionStockPorNSerie { get; set; } = false;

        /// <summary>
        /// Uses the same global Matricula switch as the other models, read through Utils on every
        /// get.
        /// </summary>
        public bool IsVisibleMatricula
        {
            get
            {
                return Helpers.Utils.GetGestionPorMatriculaActiva();
            }
        }

        /// <summary>
        /// The lot column shows only for articles managed by lot.
        /// </summary>
        public bool IsVisibleLote
        {
            get
            {
                return GestionStockPorLotes;
            }
        }        
    }
}
