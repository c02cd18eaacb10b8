/*
 * Holds the bindable data of one screen: collections of Almacen and Ubicacion items and a list of
 * AjusteLote lines. Replacing any of them raises a change notice under that property's own name.
 * LineasAjusteLote offers the list as an ObservableCollection for controls that need one.
 */
using TorvaRen.SYDALOR.Models.Stocks;
using Syncfusion.DataSource.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TorvaRen.SYDALOR.ViewModels.Stocks
{
    public class AjusteViewModel : BaseViewModel
    {
        private ObservableCollection<Models.Stocks.Almacen> almacenesCollection;
        private ObservableCollection<Models.Stocks.Ubicacion> ubicacionesCollection;
        private List<AjusteLote> listLineasAjusteLote;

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
        /// Starts every member empty rather than null, so bindings made before any data arrives see
        /// no items instead of a null source.
        /// </summary>
        public AjusteViewModel()
        {
            this.almacenesCollection = new ObservableCollection<Models.Stocks.Almacen>();
            this.ubicacionesCollection = new ObservableCollection<Models.Stocks.Ubicacion>();
            this.listLineasAjusteLote = new List<AjusteLote>();
        }

        public List<AjusteLote> ListLineasAjusteLote
        {
            get
            {
                return listLineasAjusteLote;
            }

            set
            {
                listLineasAjusteLote = value;
                OnPropertyChanged("ListLineasAjusteLote");
            }
        }

        /// <summary>
        /// Computed from ListLineasAjusteLote on each read through Syncfusion's
        /// ToObservableCollection; no notice is raised under this name, so a bound view picks up a
        /// new list only when it reads this property again.
        /// </summary>
        public ObservableCollection<AjusteLote> LineasAjusteLote =>
        this.ListLineasAjusteLote.ToObservableCollection();
    }
}
