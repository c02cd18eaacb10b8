/*
 * Moves an article's stock from an origin warehouse and location to a destination, with lot or
 * serial numbers and Matricula, and is sent in RequestTransferenciaAlmacen; NSeries stays null
 * unless it is set.
 */
using System;
using System.Collections.Generic;

namespace TorvaRen.SYDALOR.Models.Stocks
{
    public class TransferenciaAlmacen
    {
        public string IDAlmacenOrigen { get; set; }
        public string IDAlmacenDestino { get; set; }
        public string IDArticulo { get; set; }
        public double Cantidad { get; set; }
        public bool GestionStockPorLotes { get; set; } = false;
        public bool GestionStockPorNSerie { get; set; } = false;
        public string Lote { get; set; }
        public List<String> NSeries { get; set; }
        public string IDUbicacionOrigen { get; set; }
        public string IDUbicacionDestino { get; set; }
        public string Matricula { get; set; }
    }

}
