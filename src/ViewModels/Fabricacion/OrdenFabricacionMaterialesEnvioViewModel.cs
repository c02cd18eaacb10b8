/*
 * Carries the material line chosen for sending, plus whether it belongs to a group of orders and
 * that group's ID string. It also offers three bindable collections for source locations,
 * destination locations and warehouses. Neither constructor creates these collections, so they
 * return null until a setter assigns them. Their setters raise OnPropertyChanged by property name.
 */
using TorvaRen.SYDALOR.Models.Fabricacion;
using TorvaRen.SYDALOR.Models.Stocks;
using System;
using System.Collections.ObjectModel;

namespace TorvaRen.SYDALOR.ViewModels.Fabricacion
{
    public class OrdenFabricacionMaterialesEnvioViewModel : BaseViewModel
    {

        #region ATRIBUTOS PRIVADOS

        /// <summary>
        /// Public fields, so changes to them raise no notification.
        /// </summary>
        public Boolean EsMaterialAgrupado;
        public String IDsOrdenesAgrupadas;

        ObservableCollection<Ubicacion> ubicacionesCollection;
        ObservableCollection<Ubicacion> ubicacionesDestinoCollection;
        ObservableCollection<Almacen> almacenesCollection;

        #endregion

        #region PROPIEDADES PUBLICAS
        /// <summary>
        /// Set by both constructors to the caller's line, which may be null.
        /// </summary>
        public OrdenFabricacionMateriales lineaMaterialSeleccionado;

        public ObservableCollection<Ubicacion> UbicacionesCollection
        {
            get
            {
                return ubicacionesCollection;
            }

            set
            {
                ubicacionesCollection = value;
                // Notifies only on replacement; item changes come from the ObservableCollection
                // itself.
                OnPropertyChanged("UbicacionesCollection");
            }
        }
        public ObservableCollection<Ubicacion> UbicacionesDestinoCollection
        {
            get
            {
                return ubicacionesDestinoCollection;
            }

            set
            {
                ubicacionesDestinoCollection = value;
                OnPropertyChanged("UbicacionesDestinoCollection");
            }
        }
        public ObservableCollection<Almacen> AlmacenesCollection
        {
            get
            {
                return almacenesCollection;
            }

            set
            {
                almacenesCollection = value;
                OnPropertyChanged("AlmacenesCollection");
            }
        }

        #endregion

        #region CONSTRUCTORES

        public OrdenFabricacionMaterialesEnvioViewModel(OrdenFabricacionMateriales lineaSeleccionada) : base(null)
        {
            lineaMaterialSeleccionado = lineaSeleccionada;
            EsMaterialAgrupado = false;
            IDsOrdenesAgrupadas = string.Empty;
        }

        public OrdenFabricacionMaterialesEnvioViewModel(OrdenFabricacionMateriales lineaSeleccionada, Boolean esAgrupado, string sIDsOrdenesAgrupadas) : base(null)
        {
            lineaMaterialSeleccionado = lineaSeleccionada;
            EsMaterialAgrupado = esAgrupado;
            // The ID string is kept only for grouped material, so (line, false, "ids") still
            // stores an empty string.
            if (esAgrupado) IDsOrdenesAgrupadas = sIDsOrdenesAgrupadas;
            else IDsOrdenesAgrupadas = string.Empty;
        }

        #endregion


    }
}
