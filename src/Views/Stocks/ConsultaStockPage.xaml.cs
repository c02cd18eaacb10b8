/*
 * Looks up an article's stock. A code is typed or scanned into txtIDArticulo. realizarBusqueda
 * strips "\r\n", takes a piece of the code from Utils.GetTrozoCodigoBarras with "01" and queries
 * StocksService.GetInfoArticulo. It then shows the article description and its stock rows, sorted
 * by DescAlmacen, through the view model's DataGridStock. A search can start from the search
 * button, the entry's Completed event, a trailing newline in the text, or a camera scan that
 * reuses the button handler. Prompts and errors go through mostrarMensaje as a fading label.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.AppCenter.Crashes;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using TorvaRen.SYDALOR.Interfaces;
using Syncfusion.DataSource.Extensions;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsultaStockPage : ContentPage
    {
        /// <summary>
        /// The same instance as BindingContext, kept typed so DataGridStock can be reached without
        /// casting each time.
        /// </summary>
        private ConsultaStockViewModel viewModel;

        public ConsultaStockPage()
        {
            InitializeComponent();
            BindingContext = new ConsultaStockViewModel();
            viewModel = (ConsultaStockViewModel)BindingContext;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The camera button is shown only when the global parameter IBLECTCAM is exactly "1",
            // and any other value hides it.
            if (Utils.GetValorParametroGlobal("IBLECTCAM") == "1")
            {
                btnCamara.IsVisible = true;
            }
            else
            {
                btnCamara.IsVisible = false;
            }

            // Yields once so the appearing pass finishes before the fields are reset and the entry
            // is focused.
            await Task.Delay(1);

            resetearValores();
        }

        private void btnBuscar_Clicked(object sender, EventArgs e)
        {
            // The text is compared after removing "\r\n", so a scanner sending only a line break
            // counts as empty input.
            if (txtIDArticulo.Text.Replace("\r\n","") == string.Empty)
            {
                mostrarMensaje("Introduzca Articulo a Consultar", Color.Red);
                resetearValores();
                return;
            }
            realizarBusqueda();
        }

        private async void btnCamara_Clicked(object sender, EventArgs e)
        {
            string sCode = string.Empty;
           
            sCode = await DependencyService.Get<ICodeScanning>().ScanAsync(false);

            // A cancelled or empty scan leaves the entry untouched. A scan result goes through
            // btnBuscar_Clicked so the same empty check applies.
            if (sCode != null && sCode != string.Empty)
            {
                txtIDArticulo.Text = sCode;
                btnBuscar_Clicked(sender, new EventArgs());
            }
        }

        private void txtIDArticulo_Completed(object sender, EventArgs e)
        {
            realizarBusqueda();
        }

        private void txtIDArticulo_TextChanged(object sender, TextChangedEventArgs e)
        {
            string sCaracterFinal = "";

            // Only texts longer than two characters are checked. For example "AB\n" has 3
            // characters and triggers a search, while "A\n" does not.
            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > 2)
            {
                sCaracterFinal = e.NewTextValue.Substring(e.NewTextValue.Length - 1,1);
            }

            if (sCaracterFinal == "\n")
            {
                realizarBusqueda();
            }
        }

        private async void realizarBusqueda()
        {
            string sIDArticulo = txtIDArticulo.Text;
            //Eliminamos este caracter generado por el IDataWedge
            sIDArticulo = sIDArticulo.Replace("\r\n","");

            if (sIDArticulo == string.Empty)
            {
                mostrarMensaje("Introduzca Articulo a Consultar", Color.Red);

                await Task.Delay(1);

                resetearValores();

                return;
            }

            try
            {
                // The piece returned for "01" is what gets queried, not the raw entry text.
                string _sCodBarras = await Utils.GetTrozoCodigoBarras(sIDArticulo, "01");

    		    // The HUD is disposed when the block ends, including when an exception leaves it.
    		    using (new HUD("Obteniendo información, espere por favor..."))
                {

                    viewModel.DataGridStock.Clear();
                    lblDescArticulo.IsVisible = false;

                    StocksService _StocksService = new StocksService();

                    var _Respuesta = await _StocksService.GetInfoArticulo(_sCodBarras, true, "");

                    if (_Respuesta.IsSuccess)
                    {
                        // Only the first element of InfoArticulo is used for the description.
                        lblDescArticulo.Text = _Respuesta.InfoArticulo[0].IDArticulo + " - " + _Respuesta.InfoArticulo[0].DescArticulo;
                        lblDescArticulo.IsVisible = true;

                        if (_Respuesta.StockArticulo != null)
                        {
                            if (_Respuesta.StockArticulo.Count > 0)
                            {
                                // Replaces the collection with a new one sorted by warehouse
                                // description. A null or empty stock list leaves the grid as
                                // cleared at the start of the block.
                                viewModel.DataGridStock = _Respuesta.StockArticulo.OrderBy(x => x.DescAlmacen).ToObservableCollection();
                            }
                        }


                    }
                    else
                    {
                        mostrarMensaje(_Respuesta.Message, Color.Red);
                    }


                    // Runs after both a successful and a failed response so the entry is ready for
                    // the next scan. It is skipped if an exception is thrown.
                    txtIDArticulo.Text = string.Empty;

                    await Task.Delay(1);

                    txtIDArticulo.Focus();

                }
            }
            catch (Exception ex)
            {
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
                // Besides being shown, the exception is reported to App Center Crashes.
                Crashes.TrackError(ex);
            }

        }

        private void resetearValores()
        {
            viewModel.DataGridStock.Clear();

            lblDescArticulo.Text = string.Empty;
            lblDescArticulo.IsVisible = false;
            txtIDArticulo.Text = string.Empty;
            txtIDArticulo.Focus();

        }

        private async void mostrarMensaje(string sMensaje, Color color)
        {

            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 125;
            lblMensaje.Text = sMensaje;
            // The label fades over 4000 ms. FadeTo returns true when the fade is cancelled, for
            // example by a newer message, so the height collapses to 0 only when the fade
            // completes.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }
    }

}
