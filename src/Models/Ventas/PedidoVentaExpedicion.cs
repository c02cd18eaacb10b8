/*
 * One expedition line recorded on the terminal against a sales-order line. It records the device,
 * user and company that created it, the article, warehouse, quantity, lot, expiry, location and
 * licence plates, plus Terminado and Procesado state flags. A list of these is the body that
 * VentasService.SetLineaPedidoExpedicion posts. Two computed properties report whether
 * licence-plate and lot data apply.
 */
using System;
using SQLite;
using TorvaRen.SYDALOR.Helpers;

namespace TorvaRen.SYDALOR.Models.Ventas
{
    public class PedidoVentaExpedicion
    {
        /// <summary>
        /// Primary key of the expedition record; VentasService.SetEliminarLineasExpedicionTerminal
        /// sends it as IDRegistro.
        /// </summary>
        [PrimaryKey]
        public int IDRegistro { get; set; }

        public string IdentDispositivo { get; set; }
        

        public int IDUsuario { get; set; }
        

        public int IDEmpresa { get; set; }
        

        public DateTime? FechaCreacionAudi { get; set; }

        /// <summary>
        /// IDPedido of the first line in a posted list becomes the IDPedido query parameter of the
        /// insert call.
        /// </summary>
        public int IDPedido { get; set; }

        public int IDLineaPedido { get; set; }

        public string IDArticulo { get; set; }

        public string DescArticulo { get; set; }

        public string IDAlmacen { get; set; }
        public double Cantidad { get; set; }

        public string Lote { get; set; }

        public DateTime? FechaCaducidad { get; set; }

        public string IDUbicacion { get; set; }

        public string Matricula { get; set; }

        public string MatriculaPicking { get; set; }

        public bool Terminado { get; set; }

        public bool Procesado { get; set; }

        public bool GestionStockPorLotes { get; set; }

        public bool GestionStockPorNSerie { get; set; }
        #region Propiedades calculdas
        /// <summary>
        /// Not per row: the value is read from Utils.GetGestionPorMatriculaActiva() on every
        /// access, so all instances report the same current setting.
        /// </summary>
        public bool IsVisibleMatricula
        {
            get
            {
                return Utils.GetGestionPorMatriculaActiva();
            }
        }
        /// <summary>
        /// Depends only on GestionStockPorLotes; GestionStockPorNSerie plays no part here.
        /// </summary>
        public bool IsVisibleLote
        {
            get
            {
                return GestionStockPorLotes;
            }
        }
        #endregion
    }
}
