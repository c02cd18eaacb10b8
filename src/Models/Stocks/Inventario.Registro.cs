/*
 * Fields of one counted inventory line, declared in this part of the partial Inventario class:
 * device, user, company, dates, article, warehouse, location, lot, Matricula and quantity. It is
 * stored with SQLite under IDRegistro and sent in RequestInventario, and Inventariado and both
 * stock flags start false.
 */
using SQLite;
using System;

namespace TorvaRen.SYDALOR.Models.Stocks
{
    public partial class Inventario
    {
        [PrimaryKey]
        public int IDRegistro { get; set; }
        public string IdentDispositivo { get; set; }
        public int IDUsuario { get; set; }
        public int IDEmpresa { get; set; }
        public DateTime? FechaCreacionAudi { get; set; }
        public DateTime? FechaInventario { get; set; }
        public string IDArticulo { get; set; }
        public string IDAlmacen { get; set; }
        public double Cantidad { get; set; }
        public string Lote { get; set; }
        public DateTime? FechaCaducidad { get; set; }
        public string IDUbicacion { get; set; }
        public bool Inventariado { get; set; } = false;
        public bool GestionStockPorLotes { get; set; } = false;
        public bool GestionStockPorNSerie { get; set; } = false;
        public string Matricula { get; set; }
        public String TipoInventario { get; set; }
    }
}
