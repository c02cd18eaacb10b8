/*
 * Exposes two bindable collections, one of Almacen and one of Ubicacion items, for a screen to
 * fill and bind to. Replacing either raises a change notice under its property name, while adding
 * items relies on the collection's own notices.
 */
using TorvaRen.SYDALOR.Models.Stocks;
using System.Collections.ObjectModel;

namespace TorvaRen.SYDALOR.ViewModels.Stocks
{
    public class DesbloqueoMatriculaViewModel : BaseViewModel
    {
        private ObservableCollection<Models.Stocks.Almacen> almacenesCollection;
        private ObservableCollection<Models.Stocks.Ubicacion> ubicacionesCollection;

        public ObservableCollection<Models.Stocks.Almacen> AlmacenesCollection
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

        public ObservableCollection<Models.Stocks.Ubicacion> UbicacionesCollection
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

        /// <summary>
        /// Both collections start empty and are filled in place or replaced later, so bound lists
        /// never see null at first.
        /// </summary>
        public DesbloqueoMatriculaViewModel() : base()
        {
            this.almacenesCollection = new ObservableCollection<Models.Stocks.Almacen>();
            this.ubicacionesCollection = new ObservableCollection<Models.Stocks.Ubicacion>();
        }


    }
}
