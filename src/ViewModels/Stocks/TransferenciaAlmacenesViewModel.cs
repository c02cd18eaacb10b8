/*
 * Holds separate bindable collections of Almacen and Ubicacion for an origin side and a
 * destination side, plus DataGridNSerieLeidos, a collection of ArticuloStock. Every setter stores
 * the new collection and raises a change notice under its own property name, so a view rebinds
 * when a whole collection is replaced. Adding or removing items is reported by the collection
 * itself.
 */
using TorvaRen.SYDALOR.Models.Stocks;
using System.Collections.ObjectModel;

namespace TorvaRen.SYDALOR.ViewModels.Stocks
{
    public class TransferenciaAlmacenesViewModel : BaseViewModel
    {
        
        /// <summary>
        /// Origin and destination use distinct collection instances, so filling or clearing one
        /// side's list leaves the other side's list unchanged.
        /// </summary>
        private ObservableCollection<Almacen> almacenesOrigenCollection;
        private ObservableCollection<Almacen> almacenesDestinoCollection;
        private ObservableCollection<Ubicacion> ubicacionesOrigenCollection;
        private ObservableCollection<Ubicacion> ubicacionesDestinoCollection;
        /// <summary>
        /// Declared without an access modifier, so it is private like the fields above.
        /// </summary>
        ObservableCollection<ArticuloStock> dataGridNSerieLeidos;



        public ObservableCollection<Almacen> AlmacenesOrigenCollection
        {
            get
            {
                return almacenesOrigenCollection;
            }

            set
            {
                almacenesOrigenCollection = value;
                OnPropertyChanged("AlmacenesOrigenCollection");
            }
        }

        public ObservableCollection<Almacen> AlmacenesDestinoCollection
        {
            get
            {
                return almacenesDestinoCollection;
            }

            set
            {
                almacenesDestinoCollection = value;
                OnPropertyChanged("AlmacenesDestinoCollection");
            }
        }

        public ObservableCollection<Ubicacion> UbicacionesOrigenCollection
        {
            get
            {
                return ubicacionesOrigenCollection;
            }

            set
            {
                ubicacionesOrigenCollection = value;
                OnPropertyChanged("UbicacionesOrigenCollection");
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

        public ObservableCollection<ArticuloStock> DataGridNSerieLeidos
        {
            get
            {
                return dataGridNSerieLeidos;
            }

            set
            {
                dataGridNSerieLeidos = value;
                OnPropertyChanged("DataGridNSerieLeidos");
            }
        }

        /// <summary>
        /// Creates all five collections empty, assigning the fields directly; no change notice
        /// fires, since bindings read the values when they attach.
        /// </summary>
        public TransferenciaAlmacenesViewModel() : base()
        {
            this.almacenesOrigenCollection = new ObservableCollection<Almacen>();
            this.almacenesDestinoCollection = new ObservableCollection<Almacen>();
            this.ubicacionesOrigenCollection = new ObservableCollection<Ubicacion>();
            this.ubicacionesDestinoCollection = new ObservableCollection<Ubicacion>();
            this.dataGridNSerieLeidos = new ObservableCollection<ArticuloStock>();
        }
    }
}
