/*
 * Material line of a manufacturing order, stored with SQLite under IDOrdenEstructura, with needed,
 * consumed and to-deduct quantities plus QPreparadaApp counted on the device. Computed properties
 * give the amount still to prepare and decide whether the Matricula and pending columns appear,
 * using global settings read through Utils on every get.
 */
using TorvaRen.SYDALOR.Helpers;
using SQLite;

namespace TorvaRen.SYDALOR.Models.Fabricacion
{
    public class OrdenFabricacionMateriales
    {
        [PrimaryKey]
        public int IDOrdenEstructura { get; set; }
        public int IDOrden { get; set; }
        public string NOrden { get; set; }
        public string IDComponente { get; set; }
        public string DescArticulo { get; set; }
        public string IDAlmacen { get; set; }
        public double Cantidad { get; set; }
        public double Merma { get; set; }
        public double QNecesaria { get; set; }
        public double QConsumida { get; set; }
        public double QDescontar { get; set; }

        public double QPreparadaApp { get; set; }        
        public bool GestionStockPorLotes { get; set; } = false;
        public bool GestionStockPorNSerie { get; set; } = false;

        public string UbicacionRecomendada { get; set; }

        #region Propiedades calculadas
        /// <summary>
        /// For example, QNecesaria 10 and QPreparadaApp 4 give 6; preparing more than needed gives
        /// a negative value.
        /// </summary>
        public double QPendientePreparar
        {
            get
            {
                return QNecesaria - QPreparadaApp;
            }
        }
        public bool IsVisibleMatricula
        {
            get
            {
                return Utils.GetGestionPorMatriculaActiva();
            }
        }
        public bool IsVisiblePendientePreparar
        {
            get
            {
                // Only the exact text 1 turns the column on; 0, an empty value or any other value
                // hides it.
                if(Utils.GetValorParametroGlobal(Helpers.Configuracion.cnPARAM_OrdenesFabFuncionPreparaMateriales)=="1")
                {
                    return true;
                }
                return false;
            }
        }
        #endregion 
    }
}
