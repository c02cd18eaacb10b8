/*
 * Manufacturing order header stored with SQLite: article, quantities to make, started, made and
 * rejected, state, dates and warehouse.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace TorvaRen.SYDALOR.Models.Fabricacion
{
    public class OrdenFabricacion
    {
        [PrimaryKey]
        public int IDOrden { get; set; }
        public string NOrden { get; set; }
        public DateTime? FechaCreacion { get; set; }
        public string IDArticulo { get; set; }
        public string DescArticulo { get; set; }
        public double QFabricar { get; set; }
        public double QIniciada { get; set; }
        public double QFabricada { get; set; }
        public double QRechazada { get; set; }
        public int Estado { get; set; }
        public DateTime? FechaInicio { get; set; }
        public DateTime? FechaFin { get; set; }
        public string IDAlmacen { get; set; }

        /// <summary>
        /// Ignore keeps both lists out of the SQLite table, so an order read back from the store
        /// has them null until they are filled separately.
        /// </summary>
        [Ignore]
        public List<OrdenFabricacionMateriales> Materiales { get; set; }
        [Ignore]
        public List<OrdenFabricacionOperaciones> Operaciones { get; set; }

    }
}
