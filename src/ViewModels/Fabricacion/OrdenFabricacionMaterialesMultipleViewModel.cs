/*
 * Loads the materials of several manufacturing orders at once. The orders are identified by the
 * IDs string given to the constructor, and the list is published sorted by pending quantity to
 * prepare. Nothing loads at construction, so the view must run RefreshItemsSelectedCommand. That
 * command uses the inherited IsBusy guard and the UWP-only IsVisible rule, sets SinRegistros from
 * the result, and reports exceptions to App Center and in an alert.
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
    public class OrdenFabricacionMaterialesMultipleViewModel : BaseViewModel
    {
        public Command RefreshItemsSelectedCommand { get; set; }

        private ObservableCollection<TorvaRen.SYDALOR.Models.Fabricacion.OrdenFabricacionMateriales> _materialesOrden;


        /// <summary>
        /// Set from the constructor argument and sent unchanged to the service on every refresh.
        /// </summary>
        public string IDsOrdenesAgrupadas {  get; set; }

        #region PROPIEDADES PUBLICAS
        public ObservableCollection<OrdenFabricacionMateriales> MaterialesOrden
        {
            get
            {
                return _materialesOrden;
            }

            set
            {
                _materialesOrden = value;
                OnPropertyChanged("MaterialesOrden");
            }
        }
        #endregion

        #region CONSTRUCTORES

        public OrdenFabricacionMaterialesMultipleViewModel(String IDsOrdenes) : base(null)
        {
            RefreshItemsSelectedCommand = new Command(async () => await ExecuteRefreshItemsSelectedCommand());

            IDsOrdenesAgrupadas = IDsOrdenes;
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
                // Nulling first hides the old list during the call; after a failure or an
                // exception it stays null.
                MaterialesOrden = null;
                FabricacionService FabricacionService = new FabricacionService();
                ResponseOrdenFabricacionMateriales response = await FabricacionService.GetMaterialesOrdenesFabricacion(IDsOrdenesAgrupadas);
                
                if (response.IsSuccess)
                {
                    // Descending, so lines with pending quantities 5, 0 and 12 show as 12, 5, 0,
                    // putting the most to prepare first.
                    MaterialesOrden = response.Materiales.OrderByDescending(x => x.QPendientePreparar).ToObservableCollection();
                    // An empty list sets SinRegistros.
                    SinRegistros = (MaterialesOrden.Count != 0) ? false : true;
                }
                else
                {
                    SinRegistros = true;
                }
            }
            catch (Exception e)
            {
                // On an exception SinRegistros keeps its previous value while the list is already
                // null.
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
