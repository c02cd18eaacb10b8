/*
 * Code-behind for a page listing the purchase lines received at the terminal. The constructor
 * binds a new VerRecepcionCompraViewModel and starts realizarBusqueda without awaiting it.
 * realizarBusqueda fetches the lines through ComprasService, fills the view model's grid and
 * SinRegistros flag, and reports failures through mostrarMensaje's fading label.
 */
using System;
using TorvaRen.SYDALOR.ViewModels.Compras;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource.Extensions;
using Syncfusion.SfDataGrid.XForms;
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Models.Compras;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Controls;
using TorvaRen.SYDALOR.Interfaces;
using System.Linq;
using System.Data;
using Xamarin.Essentials;

namespace TorvaRen.SYDALOR.Views.Compras
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerLineasRecepcionadasCompra : ContentPage
    {
        VerRecepcionCompraViewModel viewModel;
        Boolean bGestionPorMatricula;

        public VerLineasRecepcionadasCompra()
        {
            InitializeComponent();

            this.BindingContext = new VerRecepcionCompraViewModel();
            viewModel = (VerRecepcionCompraViewModel)this.BindingContext;

            bGestionPorMatricula = Utils.GetGestionPorMatriculaActiva();

            // The constructor returns before the lines load, so the page shows first and the grid
            // fills when the service call completes.
            realizarBusqueda();

        }

        private async void realizarBusqueda()
        {
            try
            {
                using (new HUD("Obteniendo información, espere por favor..."))
                {
                    // Emptying the grid first leaves no stale rows after a failed or empty
                    // response.
                    viewModel.DataGridDatos.Clear();
                   
                    ComprasService cs = new ComprasService();

                    ResponseRecepcionPedidoCompra respuestaLineas = await cs.GetLineasRecepcionadasCompraTerminal();

                    if (respuestaLineas.IsSuccess)
                    {
                        // A successful response with null Registros leaves SinRegistros at its
                        // previous value.
                        if (respuestaLineas.Registros != null)
                        {
                            if (respuestaLineas.Registros.Count > 0)
                            {
                                // The second OrderBy replaces the first as the sort key, and LINQ
                                // ordering is stable, so rows sort by IDArticulo with equal
                                // articles in IDPedido order; for example, (P1,A2),(P2,A1),(P1,A1)
                                // becomes (P1,A1),(P2,A1),(P1,A2).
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
                // An async void method gives callers no task to observe, so exceptions must be
                // handled here.
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
                Crashes.TrackError(ex);
            }
        }

    
        /// <summary>
        /// mostrarMensaje
        /// </summary>
        private async void mostrarMensaje(String sMensaje, Color color)
        {
            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;

            // The previous message's fade leaves the label transparent and possibly collapsed, so
            // opacity and height are restored.
            lblMensaje.Opacity = 1;

            lblMensaje.HeightRequest = 125;
            lblMensaje.Text = sMensaje;
            // Collapses the label after the 4-second fade so it takes no space, unless a newer
            // message cancelled the fade.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }

    }
}
