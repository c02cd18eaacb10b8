/*
 * One received purchase order line as captured on a device: the device, user and company, the
 * order line it fulfils, and the quantity with lot, expiry, location, delivery note and Matricula.
 * It is stored with SQLite under IDRegistro and sent in RequestRecepcionLineaCompra. Terminado and
 * Procesado both start false.
 */
using System;
using SQLite;
using TorvaRen.SYDALOR.Helpers;

namespace TorvaRen.SYDALOR.Models.Compras
{
    public class PedidoCompraRecepcion
    {
        [PrimaryKey]
        public int IDRegistro { get; set; }
        public string IdentDispositivo { get; set; }
        public int IDUsuario { get; set; }
        public int IDEmpresa { get; set; }
        public DateTime? FechaCreacionAudi { get; set; }
        public int IDPedido { get; set; }
        public string NPedido { get; set; }
        public int IDLineaPedido { get; set; }
        public string IDArticulo { get; set; }
        public string DescArticulo { get; set; }
        public string IDAlmacen { get; set; }
        public double Cantidad { get; set; }
        public string Lote { get; set; }
        public DateTime? FechaCaducidad { get; set; }
        public string IDUbicacion { get; set; }
        public string NAlbaran { get; set; }
        public DateTime? FechaAlbaran { get; set; }
        public string Matricula { get; set; }
        public bool Terminado { get; set; } = false;
        public bool Procesado { get; set; } = false;
        public bool GestionStockPorLotes { get; set; } = false;
        public bool GestionStockPorNSerie { get; set; } = false;
        #region Propiedades calculdas
        /// <summary>
        /// Reads the global setting through Utils on every get, so the column shows or hides for
        /// all rows alike rather than per article.
        /// </summary>
        public bool IsVisibleMatricula
        {
            get
            {
                return Utils.GetGestionPorMatriculaActiva();
            }
        }
        /// <summary>
        /// Unlike Matricula, lot visibility follows this line's own GestionStockPorLotes flag.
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
