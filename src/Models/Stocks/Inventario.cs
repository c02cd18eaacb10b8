/*
 * Inventario holds the fields of one inventory line, and InventarioResponseModel pairs a message
 * with a list of such lines, for example as the result of a query.
 */
using System;
using System.Collections.Generic;

namespace TorvaRen.SYDALOR.Models.Stocks
{
    public partial class Inventario
    {
        public int IDPropietario { get; set; }
        public string IDEstado { get; set; }
        public string IDSituacion { get; set; }
        public int EnvioTerminado { get; set; }
        public int Linea { get; set; }
        public string Partida { get; set; }
        public string Nombre { get; set; }
    }

    public class InventarioResponseModel
    {
        public string Message { get; set; }
        public List<Inventario> InventarioDB { get; set; }
    }
}
