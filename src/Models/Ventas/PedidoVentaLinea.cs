/*
 * Sales order line stored with SQLite under IDLineaPedido, with ordered and served quantities,
 * warehouse, state, lot and serial flags, the stock rows where the article is available and a
 * recommended location. Computed properties work out what is still to serve and drive display: a
 * color for the pending amount and switches for the lot, Matricula and recommendation columns, the
 * last two read through Utils on every get.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models.Stocks;
using SQLite;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Models.Ventas
{
    public class PedidoVentaLinea
    {
        [PrimaryKey]
        public int IDLineaPedido { get; set; }

        public int IDPedido { get; set; }
        public string IDArticulo { get; set; }
        public string DescArticulo { get; set; }
        public double QPedida { get; set; }
        public double QServida { get; set; }
        public string IDAlmacen { get; set; }
        public string DescAlmacen { get; set; }
        public int Estado { get; set; }
        public bool GestionStockPorLotes { get; set; } = false;
        public bool GestionStockPorNSerie { get; set; } = false;

        public List<ArticuloStock> UbicacionesDisponibles { get; set; }
        public string UbicacionRecomendada { get; set; }

        #region Propiedades calculadas
        /// <summary>
        /// For example, QPedida 10 and QServida 4 give 6; serving more than ordered gives a
        /// negative value.
        /// </summary>
        public double QPendiente
        {
            get
            {
                return QPedida - QServida;
            }
        }
        /// <summary>
        /// Green once nothing is pending, which includes lines served beyond the order, and black
        /// otherwise; this is the Xamarin.Forms Color.
        /// </summary>
        public Color ColorUndPendientes
        {
            get
            {
                if (QPendiente <= 0)
                {
                    return Color.Green;
                }
                else
                {
                    return Color.Black;
                }
            }
        }
        public bool IsVisibleLote
        {
            get
            {
                return GestionStockPorLotes;
            }
        }
        public bool IsVisibleMatricula
        {
            get
            {
                return Utils.GetGestionPorMatriculaActiva();
            }
        }

        /// <summary>
        /// Shown only for lot-managed articles while the recommendation setting is on; if either
        /// condition is false, the column is hidden.
        /// </summary>
        public bool IsVisibleRecomendacionUbicacion
        {
            get
            {
                if (GestionStockPorLotes && Utils.GetRecomendacionUbicacionActiva())
                {
                    return true;
                }
                return false;
            }
        }

        #endregion 
    }
}
