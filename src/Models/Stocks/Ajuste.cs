/*
 * Stock adjustment sent in RequestAjusteAlmacen: a change in an article's quantity at a warehouse
 * and location, with one lot, a list of AjusteLote entries or a list of serial numbers.
 */
using System;
using System.Collections.Generic;

namespace TorvaRen.SYDALOR.Models.Stocks
{
    public class Ajuste
    {
        public string IDAlmacen { get; set; }
        public string IDArticulo { get; set; }
        public double Cantidad { get; set; }
        public bool GestionStockPorLotes { get; set; } = false;
        public bool GestionStockPorNSerie { get; set; } = false;
        public string Lote { get; set; }
        public DateTime? FechaCaducidad { get; set; }
        /// <summary>
        /// Both lists have no initializer and stay null unless the caller sets them.
        /// </summary>
        public List<String> NSeries { get; set; }
        public List<AjusteLote> Lotes { get; set; }
        public string IDUbicacion { get; set; }
        public string Matricula { get; set; }
    }

    public class AjusteLote
    {
        public string IDAlmacen { get; set; }
        public string IDArticulo { get; set; }
        public double Cantidad { get; set; }
        public string Lote { get; set; }
        public string IDUbicacion { get; set; }
        public DateTime? FechaCaducidad { get; set; }
    }
}
