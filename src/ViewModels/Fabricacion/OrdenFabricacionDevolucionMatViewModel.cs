/*
 * Loads manufacturing orders for material return from FabricacionService and refreshes one chosen
 * order. The list command calls the service with 0, while the refresh command calls it with the
 * current order's IDOrden. Both commands share the inherited IsBusy flag, so a run started while
 * another is in progress returns at once. After each run SinRegistros records whether there is
 * anything to show. Exceptions are sent to App Center Crashes and shown in an alert, and the
 * finally block always clears the busy state.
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
    public class OrdenFabricacionDevolucionMatViewModel : BaseViewModel
    {
        #region ATRIBUTOS PRIVADOS

        private ObservableCollection<TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion> ordenesCollection;
        /// <summary>
        /// Only the constructor that takes an order sets this; the refresh reads IDOrden from it.
        /// </summary>
        private TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion _ordenSeleccionada;

        #endregion

        #region PROPIEDADES PUBLICAS

        public Command LoadItemsCommand { get; set; }
        public Command RefreshItemsSelectedCommand { get; set; }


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

        public OrdenFabricacionDevolucionMatViewModel() : base(null)
        {
            // Each command wraps its async method in a lambda; the methods catch their own
            // exceptions, so none escape through the command.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            RefreshItemsSelectedCommand = new Command(async () => await ExecuteRefreshItemsSelectedCommand());

            OrdenesCollection = new ObservableCollection<TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion>();

        }

        public OrdenFabricacionDevolucionMatViewModel(TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion ordenSeleccionada) : base(null)
        {
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            RefreshItemsSelectedCommand = new Command(async () => await ExecuteRefreshItemsSelectedCommand());

            OrdenesCollection = new ObservableCollection<TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion>();

            // A null argument is replaced by a new empty order, so the refresh still has an object
            // to read IDOrden from.
            if (ordenSeleccionada != null)
            {
                _ordenSeleccionada = ordenSeleccionada;
            }
            else
            {
                _ordenSeleccionada = new TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion();
            }
        }

        #endregion

        #region METODOS ASINCRONOS

        private async Task ExecuteLoadItemsCommand()
        {
            // No queueing: a tap during a running load is simply dropped.
            if (IsBusy)
                return;
            IsBusy = true;
            // IsVisible follows IsBusy only on UWP; on any other platform it is set to false both
            // before and after the call.
            IsVisible = Device.RuntimePlatform == "UWP" ? IsBusy : false;

            try
            {
                // Emptying in place clears the bound list while the service call is awaited; on
                // success the setter below then swaps in a new collection.
                OrdenesCollection.Clear();

                FabricacionService FabricacionService = new FabricacionService();
                ResponseOrdenFabricacion response = await FabricacionService.GetOrdenesFabricacionDevolucion(0);
                if (response.IsSuccess)
                {
                    // Sorted ascending by NOrden, so for example orders numbered 12, 3 and 7
                    // appear as 3, 7, 12.
                    OrdenesCollection = response.Ordenes.OrderBy(x => x.NOrden).ToObservableCollection();
                    // An empty result list sets SinRegistros.
                    SinRegistros = (OrdenesCollection.Count == 0) ? true : false;
                }
                else
                {
                    // On failure the cleared list stays empty and no message is shown.
                    SinRegistros = true;
                }
            }
            catch (Exception e)
            {
                // SinRegistros is left as it was, and the list may already be empty because it was
                // cleared before the call.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Opps!! Error", e.Message, "OK");

            }
            finally
            {
                // Runs after both success and exception, so the busy flag never stays set and
                // later commands can run.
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
                // The current order is kept in a local before the property is nulled; the view
                // clears during the call, and the local still supplies the IDOrden.
                TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion OrdenActual = _ordenSeleccionada;
                OrdenSeleccionada = null;
                FabricacionService FabricacionService = new FabricacionService();
                ResponseOrdenFabricacion response = await FabricacionService.GetOrdenesFabricacionDevolucion(OrdenActual.IDOrden);
                if (response.IsSuccess)
                {
                    // No order back leaves the selection null, which the check below shows as no
                    // records.
                    OrdenSeleccionada = response.Ordenes.OrderBy(x => x.NOrden).FirstOrDefault();

                    // Records exist only when an order came back and its Materiales list has at
                    // least one entry.
                    if (OrdenSeleccionada != null && OrdenSeleccionada.Materiales != null && OrdenSeleccionada.Materiales.Count > 0)
                        SinRegistros = false;
                    else
                        SinRegistros = true;
                }
                else
                {
                    SinRegistros = true;
                }
                // Without a new order the screen stays cleared, but the field keeps the current one
                // so that the next refresh can request it again.
                if (_ordenSeleccionada == null)
                    _ordenSeleccionada = OrdenActual;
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

        #endregion
    }
}
