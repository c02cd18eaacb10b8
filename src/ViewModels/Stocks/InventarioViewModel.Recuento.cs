/*
 * Keeps the bindable state of this view model: collections of Almacen and Ubicacion items, a
 * collection of Inventario records in DetalleInventarioPendiente, and a chosen date. Each property
 * setter stores the value and raises a change notice under the property's own name. The
 * constructor starts every collection empty.
 */
using TorvaRen.SYDALOR.Models.Stocks;
using System;
using System.Collections.ObjectModel;

namespace TorvaRen.SYDALOR.ViewModels.Stocks
{
    public partial class InventarioViewModel : BaseViewModel
    {
        private ObservableCollection<Almacen> almacenesCollection;
        private ObservableCollection<Ubicacion> ubicacionesCollection;

        private ObservableCollection<Inventario> detalleInventarioPendiente;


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

        public ObservableCollection<Ubicacion> UbicacionesCollection
        {
            get
            {
                return ubicacionesCollection;
            }

            set
            {
                ubicacionesCollection = value;
                OnPropertyChanged("UbicacionesCollection");
            }
        }

        public ObservableCollection<Inventario> DetalleInventarioPendiente
        {
            get
            {
                return detalleInventarioPendiente;
            }

            set
            {
                detalleInventarioPendiente = value;
                OnPropertyChanged("DetalleInventarioPendiente");
            }
        }

        /// <summary>
        /// Initialized once, when the instance is created, to the local date and time. It does not
        /// follow the clock afterwards, so a view model kept open across midnight keeps the earlier
        /// day until a new date is set.
        /// </summary>
        private DateTime selectedDateInventario = DateTime.Now;
        public DateTime SelectedDateInventario
        {
            get
            {
                return selectedDateInventario;
            }

            set
            {
                selectedDateInventario = value;
                OnPropertyChanged("SelectedDateInventario");
            }
        }


        /// <summary>
        /// Starts the three collections empty so bindings never receive null at first.
        /// </summary>
        public InventarioViewModel() : base()
        {
            this.almacenesCollection = new ObservableCollection<Almacen>();
            this.ubicacionesCollection = new ObservableCollection<Ubicacion>();
            this.detalleInventarioPendiente = new ObservableCollection<Inventario>();
        }
    }
}
