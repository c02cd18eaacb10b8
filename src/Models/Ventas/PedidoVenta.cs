/*
 * Sales-order header stored with sqlite-net and keyed by IDPedido, with customer, dates, total
 * amount and line counters.
 */
using System;
using SQLite;

namespace TorvaRen.SYDALOR.Models.Ventas
{
    public class PedidoVenta
    {
        [PrimaryKey]
        public int IDPedido { get; set; }

        public string? NPedido { get; set; }

        public string? PedidoCliente { get; set; }

        public DateTime? FechaPedido { get; set; }

        public DateTime? FechaEntrega { get; set; }

        public string? IDCliente { get; set; }

        public string? DescCliente { get; set; }

        public double ImpTotal { get; set; }

        public int NumLineas { get; set; }

        public int NumLineasPdtesServir { get; set; }

        /// <summary>
        /// Computed, read-only label built from the two counters, pending first and padded with
        /// spaces; for example 3 pending of 10 lines gives " 3 / 10 ".
        /// </summary>
        public string InformacionLineasPendiente { get { return " " + NumLineasPdtesServir.ToString() + " / " + NumLineas.ToString() + " "; } }
    }
}
