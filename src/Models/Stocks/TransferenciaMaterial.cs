/*
 * Same move fields as TransferenciaAlmacen plus the manufacturing order the move serves, sent in
 * RequestTransferenciaMaterialOF.
 */
using System;
using System.Collections.Generic;

namespace TorvaRen.SYDALOR.Models.Stocks
{
    public class TransferenciaMaterial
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
        /// <summary>
        /// IDOrdenEstructura matches the primary key of OrdenFabricacionMateriales, which ties the
        /// move to one material line of order IDOrden.
        /// </summary>
        public string NOrden { get; set; }
        public int IDOrden { get; set; }
        public int IDOrdenEstructura { get; set; }
    }

}
