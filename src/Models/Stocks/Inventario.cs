using System;
using System.Collections.Generic;

namespace TorvaRen.SYDALOR.Models.Stocks
{
    /// <summary>
    /// One pending inventory count line; the grid's column MappingName values must match these
    /// property names exactly.
    /// </summary>
    public class Inventario
    {
        public int IDRegistro { get; set; }
        public string IDAlmacen { get; set; }
        public string IDArticulo { get; set; }
        public string IDUbicacion { get; set; }
        public DateTime FechaInventario { get; set; }
        public int IDPropietario { get; set; }
        public string Matricula { get; set; }
        public string IDEstado { get; set; }
        public string IDSituacion { get; set; }
        public decimal Cantidad { get; set; }
        public int EnvioTerminado { get; set; }
        public int Linea { get; set; }
        public string Lote { get; set; }
        public DateTime FechaCaducidad { get; set; }
        public string Partida { get; set; }
        public string Nombre { get; set; }
    }

    /// <summary>
    /// Server reply shape carrying a message and the list of lines.
    /// </summary>
    public class InventarioResponseModel
    {
        public string Message { get; set; }
        public List<Inventario> InventarioDB { get; set; }
    }
}
