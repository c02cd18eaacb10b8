/*
 * InventarioViewModel is the binding context for the inventory pages and exposes the warehouse
 * list and the selected warehouse ID. Almacenes reports changes through the base class's SetValue,
 * while IDAlmacen raises PropertyChanged itself and only when the new value differs.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.ViewModels.Stocks
{
    public partial class InventarioViewModel : BaseViewModel
    {
        #region Services
        private StocksService _apiService;
        #endregion

        //Propiedades
        private ObservableCollection<Almacen> _almacenes;
        /// <summary>
        /// The setter hands the field and the new value to SetValue from BaseViewModel instead of
        /// raising the event here.
        /// </summary>
        public ObservableCollection<Almacen> Almacenes
        {
            get { return _almacenes; }
            set { SetValue(ref _almacenes, value); }
        }

        private string _IDAlmacen;
        public string IDAlmacen
        {
            get
            {
                return _IDAlmacen;
            }

            set
            {
                // Strings compare by value here, so assigning the same ID again, or null over
                // null, raises no event and leaves bound controls untouched.
                if (_IDAlmacen != value)
                {
                    _IDAlmacen = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IDAlmacen)));
                }
            }
        }
    }
}
