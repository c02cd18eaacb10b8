/*
 * Shows the shipped lines of one sales order: the constructor stores the order ID and starts a
 * fetch through VentasService while a progress HUD is shown. Returned lines are sorted into the
 * view model's grid collection, and its empty flag is raised when nothing comes back or the call
 * fails. Failures appear in a red label that fades out, and exceptions are also reported to App
 * Center.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Ventas;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels.Ventas;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Ventas
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerLineasExpedidasVentaPage : ContentPage
    {
        VerExpedicionVentaViewModel viewModel;
        int IDPedido;

        public VerLineasExpedidasVentaPage(int IDpedido)
        {
            InitializeComponent();

            // The view model is created as the binding context and cast back, so the page and the
            // XAML bindings share one instance.
            BindingContext = new VerExpedicionVentaViewModel();
            viewModel = (VerExpedicionVentaViewModel)BindingContext;

            IDPedido = IDpedido;
            // Runs as async void and is not awaited, so the constructor returns before the data
            // arrives; errors are caught inside the method.
            realizarBusqueda();
        }

        async void realizarBusqueda()
        {
            try
            {
                using (new HUD("Obteniendo información, espere por favor..."))
                {
                    viewModel.DataGridDatos.Clear();

                    VentasService _service = new VentasService();
                    var respuestaLineas = await _service.GetLineasExpedidasTerminal(IDPedido);
                    if (respuestaLineas.IsSuccess)
                    {
                        // A successful reply with null records leaves the grid empty and does not
                        // change SinRegistros.
                        if (respuestaLineas.Registros != null)
                        {
                            if (respuestaLineas.Registros.Count > 0)
                            {
                                // OrderBy is a stable sort, so the result is ordered by
                                // IDArticulo, with ties kept in IDPedido order. For example,
                                // (pedido 2, art 1), (pedido 1, art 1) and (pedido 1, art 3)
                                // become (1,1), (2,1), (1,3).
                                viewModel.DataGridDatos = respuestaLineas.Registros.OrderBy(x => x.IDPedido).OrderBy(x => x.IDArticulo).ToObservableCollection();
                                viewModel.SinRegistros = false;
                            }
                            else
                            {
                                viewModel.SinRegistros = true;
                            }
                        }
                    }
                    else
                    {
                        mostrarMensaje(respuestaLineas.Message, Color.Red);
                        viewModel.SinRegistros = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception, SinRegistros keeps its previous value.
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
                Crashes.TrackError(ex);
            }
        }

        private async void mostrarMensaje(string sMensaje, Color color)
        {
            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 125;
            lblMensaje.Text = sMensaje;
            // Fades out over 4000 ms, then collapses the banner to zero height so it stops taking
            // space, unless a newer message cancelled the fade.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }
    }
}
