/*
 * Shows one saved transfer request and lets the user delete it: the item constructor binds a new
 * SolicitudTransferenciasGuardadasViewModel and selects the item, the delete button sends
 * SolicitudSeleccionada to StocksService.EliminarArticulo, and the page then pops or shows the
 * error in a fading label.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestionTransferenciaItemDetail : ContentPage
    {
        SolicitudTransferenciasGuardadasViewModel viewModelTransferenciasGuardadas;
        public GestionTransferenciaItemDetail()
        {
            this.InitializeComponent();
        }
        public GestionTransferenciaItemDetail(Object item)
        {
            this.InitializeComponent();

            BindingContext = new SolicitudTransferenciasGuardadasViewModel();
            // Keeps a typed reference to the same view model so the handlers need no cast; it has
            // to follow the BindingContext assignment.
            viewModelTransferenciasGuardadas = ((SolicitudTransferenciasGuardadasViewModel)BindingContext);

            viewModelTransferenciasGuardadas.setSelectedElement(item);
        }

        private async void btnEliminar_Clicked(object sender, EventArgs e)
        {
            // The HUD object is disposed when the block exits, whether the deletion succeeds,
            // fails or throws.
            using (new HUD("Eliminando información, espere por favor..."))
            {
                StocksService _stocksService = new StocksService();

                Response response = await _stocksService.EliminarArticulo(viewModelTransferenciasGuardadas.SolicitudSeleccionada);
                if (response.IsSuccess)
                {
                    // Navegar a la lista
                    await Navigation.PopAsync();                 
                }
                else
                {
                    // On failure the page stays open and the service message is shown on a red
                    // background.
                    mostrarMensaje(response.Message, Color.Red);
                }
            }
        }
        async void mostrarMensaje(string sMensaje, Color colorFondo)
        {
            // Each call resets opacity and height, so a label that an earlier message faded and
            // collapsed becomes visible again.
            lblMensaje.BackgroundColor = colorFondo;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;
            lblMensaje.Text = sMensaje;
            // Collapses the label once the 4-second fade ends so it stops taking space; a fade
            // cancelled by a newer message leaves it.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }
    }
}
