/*
 * Refreshes one manufacturing order so its operations can be shown. It requests the order by
 * IDOrden, with FechaInicio as both date bounds, and keeps the first result by NOrden.
 * SinRegistros reflects whether the order has any Operaciones. It shares the IsBusy guard and UWP
 * visibility rule of the other screens, and on a failed response it also shows the service's
 * message.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models.Fabricacion;
using TorvaRen.SYDALOR.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.ViewModels.Fabricacion
{
    public class OrdenFabricacionOperacionesViewModel : BaseViewModel
    {
        public Command RefreshItemsSelectedCommand { get; set; }

        /// <summary>
        /// Set by the constructor that takes an order; the parameterless constructor leaves it
        /// null.
        /// </summary>
        private TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion _ordenSeleccionada;

        #region PROPIEDADES PUBLICAS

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

        public OrdenFabricacionOperacionesViewModel() : base(null)
        {
            RefreshItemsSelectedCommand = new Command(async () => await ExecuteRefreshItemsSelectedCommand());
        }

        public OrdenFabricacionOperacionesViewModel(TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion ordenSeleccionada) : base(null)
        {
            RefreshItemsSelectedCommand = new Command(async () => await ExecuteRefreshItemsSelectedCommand());

            // A null argument is replaced by an empty order, so IDOrden can still be read during
            // the refresh.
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

        private async Task ExecuteRefreshItemsSelectedCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            IsVisible = Device.RuntimePlatform == "UWP" ? IsBusy : false;

            try
            {
                // Kept locally because the next line nulls the bound property to clear the screen
                // while the call runs.
                TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacion OrdenActual = _ordenSeleccionada;
                OrdenSeleccionada = null;
                FabricacionService FabricacionService = new FabricacionService();
                // Requires FechaInicio to have a value; passing it as both bounds limits the
                // search to that single start date.
                ResponseOrdenFabricacion response = await FabricacionService.GetOrdenesFabricacion(OrdenActual.IDOrden, OrdenActual.FechaInicio.Value, OrdenActual.FechaInicio.Value);
                if (response.IsSuccess)
                {
                    // No order back leaves the selection null, which the check below shows as no
                    // records.
                    OrdenSeleccionada = response.Ordenes.OrderBy(x => x.NOrden).FirstOrDefault();

                    // No records when no order came back, or when its Operaciones list is null or
                    // empty.
                    if (OrdenSeleccionada != null && OrdenSeleccionada.Operaciones != null && OrdenSeleccionada.Operaciones.Count > 0)
                        SinRegistros = false;
                    else
                        SinRegistros = true;
                }
                else
                {
                    SinRegistros = true;
                    // Shown after SinRegistros is set, so the empty state is already in place when
                    // the alert appears.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Opps!! Error", response.Message, "OK");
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
                // Always clears busy, so the next refresh is accepted even after an error.
                IsBusy = false;
                IsVisible = Device.RuntimePlatform == "UWP" ? IsBusy : false;
            }
        }

        #endregion
    }
}
