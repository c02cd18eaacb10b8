/*
 * Lists manufacturing orders whose start date falls in a window around today, and refreshes one
 * selected order. Both constructors compute the window from two Utils settings added to today's
 * date. The list command asks FabricacionService for id 0 within that window and publishes the
 * orders sorted by NOrden. The refresh command asks for the selected order's IDOrden on its own
 * FechaInicio date and replaces the selection with the first result. Both commands share IsBusy to
 * avoid overlapping calls and report exceptions to App Center and in an alert.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models.Fabricacion;
using TorvaRen.SYDALOR.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.ViewModels.Fabricacion
{
    public class OrdenFabricacionViewModel : BaseViewModel
    {
        #region ATRIBUTOS PRIVADOS

        private ObservableCollection<TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion> ordenesCollection;
        /// <summary>
        /// Only the constructor that takes an order sets this; the refresh reads IDOrden and
        /// FechaInicio from it.
        /// </summary>
        private TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion _ordenSeleccionada;
        
        #endregion

        #region PROPIEDADES PUBLICAS

        public Command LoadItemsCommand { get; set; }
        public Command RefreshItemsSelectedCommand { get; set; }
        /// <summary>
        /// Public nullable fields: a view can change them before running LoadItemsCommand, and the
        /// change raises no notification.
        /// </summary>
        public DateTime? FechaInicioDesde;
        public DateTime? FechaInicioHasta;

        public ObservableCollection<TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion> OrdenesCollection
        {
            get
            {
                return ordenesCollection;
            }

            set
            {
                ordenesCollection = value;
                OnPropertyChanged("OrdenesCollection");
            }
        }

        public TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion OrdenSeleccionada
        {
            get
            {
                return _ordenSeleccionada;
            }

            set
            {
                _ordenSeleccionada = value;
                OnPropertyChanged("OrdenSeleccionada");
            }
        }

        #endregion
        #region CONSTRUCTORES

        public OrdenFabricacionViewModel() : base(null)
        {
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            RefreshItemsSelectedCommand = new Command(async () => await ExecuteRefreshItemsSelectedCommand());
            OrdenesCollection = new ObservableCollection<TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion>();

            // DateTime.Today is midnight, so the window has whole-day bounds; a hypothetical
            // setting of -7 would make the start a week before today at 00:00.
            FechaInicioDesde = DateTime.Today.AddDays(Utils.GetOrdenesFabricacionFiltroDiasAtrasDesdeHoy());
            FechaInicioHasta = DateTime.Today.AddDays(Utils.GetOrdenesFabricacionFiltroDiasDesdeHoy());
        }

        public OrdenFabricacionViewModel(TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion ordenSeleccionada) : base(null)
        {
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            RefreshItemsSelectedCommand = new Command(async () => await ExecuteRefreshItemsSelectedCommand());
            OrdenesCollection = new ObservableCollection<TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion>();

            // A null argument is replaced by a new empty order, so the selection field is never
            // null after this constructor.
            if (ordenSeleccionada != null)
            {
                _ordenSeleccionada = ordenSeleccionada;
            }
            else
            {
                _ordenSeleccionada = new TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion();
            }

            FechaInicioDesde = DateTime.Today.AddDays(Utils.GetOrdenesFabricacionFiltroDiasAtrasDesdeHoy());
            FechaInicioHasta = DateTime.Today.AddDays(Utils.GetOrdenesFabricacionFiltroDiasDesdeHoy());
        }

        #endregion

        #region METODOS ASINCRONOS

        private async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            IsVisible = Device.RuntimePlatform == "UWP" ? IsBusy : false;

            try
            {
                // Clearing in place empties the bound list during the await; success then replaces
                // the collection through the setter.
                OrdenesCollection.Clear();

                FabricacionService FabricacionService = new FabricacionService();
                // Passes the current window fields, including any value a view assigned after
                // construction.
                ResponseOrdenFabricacion response = await FabricacionService.GetOrdenesFabricacion(0, FechaInicioDesde, FechaInicioHasta);
                if (response.IsSuccess)
                {   
                    // Ascending by NOrden: orders numbered 9, 2 and 5 show as 2, 5, 9.
                    OrdenesCollection = response.Ordenes.OrderBy(x => x.NOrden).ToObservableCollection();
                    // An empty list sets SinRegistros.
                    SinRegistros = (OrdenesCollection.Count == 0) ? true : false;
                }
                else
                {
                    // A failed response leaves the list cleared and shows no message.
                    SinRegistros = true;
                }
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Opps!! Error", e.Message, "OK");

            }
            finally
            {
                IsBusy = false;
                IsVisible = Device.RuntimePlatform == "UWP" ? IsBusy : false;
            }
        }

        private async Task ExecuteRefreshItemsSelectedCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            IsVisible = Device.RuntimePlatform == "UWP" ? IsBusy : false;

            try
            {
                FabricacionService FabricacionService = new FabricacionService();
                // Unlike the other refresh methods, the selection is not nulled before the call,
                // so the old order stays visible until a result arrives.
                ResponseOrdenFabricacion response = await FabricacionService.GetOrdenesFabricacion(_ordenSeleccionada.IDOrden, _ordenSeleccionada.FechaInicio.Value, _ordenSeleccionada.FechaInicio.Value);
                if (response.IsSuccess)
                {
                    // Index 0 needs at least one order; an empty list throws
                    // ArgumentOutOfRangeException, which the catch reports as an alert.
                    // SinRegistros is not touched by this method.
                    OrdenSeleccionada = response.Ordenes.OrderBy(x => x.NOrden).ToObservableCollection()[0];
                }
                else
                {
                    // On failure the previous selection is kept and the service's message is
                    // shown.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Opps!! Error", response.Message, "OK");
                }
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Opps!! Error", e.Message, "OK");
            }
            finally
            {
                // Runs on every path, so the busy flag is always released.
                IsBusy = false;
                IsVisible = Device.RuntimePlatform == "UWP" ? IsBusy : false;
            }
        }

        #endregion
    }
}
