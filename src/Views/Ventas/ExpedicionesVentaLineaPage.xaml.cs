/*
 * Lists the lines of one sales order for dispatch, reloading them from VentasService each time the
 * page appears or the refresh icon is tapped, sorted by article description. Tapping a line opens
 * a detail page with a new view model built from that line. Closing first asks the service for
 * dispatched lines still waiting to be processed and, if there are any, asks the user to confirm.
 * Terminar sends those lines for processing and leaves the page on success. SinRegistros on the
 * view model tells the view whether the list is empty.
 */
using System.Linq;
using TorvaRen.SYDALOR.Models.Ventas;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels.Ventas;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Ventas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpedicionesVentaLineaPage : ContentPage
    {
        ExpedicionesVentaViewModel viewModel;
        /// <summary>
        /// Set by VerificamosSalida and read by btnCerrar_Clicked to decide whether the page is
        /// popped.
        /// </summary>
        bool bCerrar = true;

        public ExpedicionesVentaLineaPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            BindingContext = new ExpedicionesVentaViewModel();
            viewModel = (ExpedicionesVentaViewModel)this.BindingContext;

            // The list starts empty until the first load in OnAppearing fills it.
            viewModel.SinRegistros = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // BindingContext is cast again because whoever pushes the page may replace it after
            // construction, and PedidoSeleccionado is then read from that replacement.
            viewModel = (ExpedicionesVentaViewModel)this.BindingContext;

            // This runs on every appearance, including the return from the detail page, so the
            // lines are fetched again each time.
            await RellenarLineasPedido(viewModel.PedidoSeleccionado.IDPedido);
        }

        private async void TapGestureRefresh_Tapped(object sender, System.EventArgs e)
        {
            await RellenarLineasPedido(viewModel.PedidoSeleccionado.IDPedido);
        }

        private async System.Threading.Tasks.Task RellenarLineasPedido(int iIDPedido)
        {
            // The HUD is disposed when the using block ends, so the overlay closes however the
            // load finishes, including when an exception leaves the block.
            using (new Interfaces.HUD("Cargando Articulos del Pedido, espere por favor..."))
            {
                // The list is cleared before the call, so a failed or empty response leaves an
                // empty list rather than stale lines.
                viewModel.LineasPedidosCollection.Clear();

                VentasService apiService = new VentasService();
                Helpers.ResponseLineasPedidoVenta response = await apiService.GetLineasPedido(iIDPedido, false);
                if (response.IsSuccess)
                {
                    if(response.Lineas != null)
                    {
                        if (response.Lineas.Count > 0)
                        {
                            System.Collections.ObjectModel.ObservableCollection<PedidoVentaLinea> lineas = response.Lineas.ToObservableCollection();

                            // A new collection ordered ascending by DescArticulo replaces the old
                            // one, so lines "Tornillo" and "Arandela" show as Arandela, then
                            // Tornillo.
                            viewModel.LineasPedidosCollection = lineas.OrderBy(x => x.DescArticulo).ToObservableCollection();

                            viewModel.SinRegistros = false;
                        }
                        else
                        {
                            viewModel.SinRegistros = true;
                        }
                    }
                    else
                    {
                        viewModel.SinRegistros = true;
                    }
                }
                else
                {
                    viewModel.SinRegistros = true;
                }
            }
        }

        private async void listViewArticulos_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Headers, footers and group headers are also reported as taps and are ignored here.
            if (e.ItemType == Syncfusion.ListView.XForms.ItemType.Record)
            {

                PedidoVentaLinea lineaPedido = (PedidoVentaLinea)e.ItemData;
                if (lineaPedido != null)
                {
                    // The detail view model is built from the tapped line and given this page's
                    // Navigation, and the line's IDAlmacen is passed to the page.
                    ExpedicionesDetalleLineaPage page = new ExpedicionesDetalleLineaPage()
                    {
                        BindingContext = new ExpedicionesVentaViewModel(lineaPedido)
                        {
                            Navigation = this.Navigation
                        },
                        Title = "Detalles Expedicion",
                        IDAlmacen = lineaPedido.IDAlmacen
                    };
                    await Navigation.PushAsync(page);
                }
            }
        }


        private async System.Threading.Tasks.Task VerificamosSalida()
        {
            // Closing stays blocked until the check below decides.
            bCerrar = false;

            bool bTieneRegistros = false;
            VentasService service = new VentasService();
            using (new Interfaces.HUD("Verificando, espere por favor..."))
            {
                // Any returned record counts as pending. A failed call or a null or empty list
                // counts as none, and the page then closes without asking.
                Helpers.ResponseExpedicionPedidoVenta response = await service.GetLineasExpedidasTerminal(-1);
                if(response.IsSuccess)
                {
                    if(response.Registros != null)
                    {
                        if(response.Registros.Count > 0)
                        {
                            bTieneRegistros = true;
                        }
                    }
                }
            }

            if (bTieneRegistros)
            {
                // DisplayAlert returns true for "SI", so the page closes only when the user
                // accepts leaving lines unprocessed.
                bCerrar = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Confirmacion", "Recuerde que deja líneas sin tramitar", "SI", "NO");
            }
            else
            {
                bCerrar = true;
            }
        }

        private async void btnCerrar_Clicked(object sender, System.EventArgs e)
        {
            await VerificamosSalida();

            if (bCerrar)
            {
                await Navigation.PopAsync();
            }
        }

        private async void btnTerminar_Clicked(object sender, System.EventArgs e)
        {
            bool value = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Confirmacion", "¿Desea Tramitar la expedición de las lineas procesadas?", "SI", "NO");
            if (value)
            {
                using (new Interfaces.HUD("Tramitando lineas expedidas, espere por favor..."))
                {
                    VentasService service = new VentasService();
                    Helpers.ResponseExpedicionPedidoVenta respuestaTramite = await service.SetTramitarLineasPedidoExpedicion();
                    if (respuestaTramite.IsSuccess)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Confirmacion", respuestaTramite.Message, "OK");

                        // After the alert closes, this waits one millisecond before popping the
                        // page.
                        await System.Threading.Tasks.Task.Delay(1);
                        await Navigation.PopAsync();
                    }
                    else
                        mostrarMensaje(respuestaTramite.Message, Color.Red);
                }
            }
        }

        private async void btnVerPendientes_Clicked(object sender, System.EventArgs e)
        {
            // The order id is passed through the constructor rather than through a shared view
            // model.
            VerLineasExpedidasVentaPage page = new VerLineasExpedidasVentaPage(viewModel.PedidoSeleccionado.IDPedido)
            {
                Title = "Lineas Pendientes Terminar"
            };
            await Navigation.PushAsync(page);
        }


        /// <summary>
        /// async void so the caller does not wait for the fade. The label is collapsed back to zero
        /// height after the two-second fade so it takes no space, unless a newer message cancelled
        /// the fade.
        /// </summary>
        private async void mostrarMensaje(string sMensaje, Color color)
        {
            // Each call resets colour, opacity and height, so a label that faded and collapsed to
            // zero height becomes visible again.
            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;

            lblMensaje.Text = sMensaje;

            if (!await lblMensaje.FadeTo(0, 2000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }
    }
}
