/*
 * Looks up the stock held under a code typed or read into the txtMatricula entry. The search
 * button, the entry's Completed event and a trailing newline in the entry's text all lead to
 * realizarBusqueda. That method checks and cleans the code through Utils, asks StocksService for
 * its stock rows and puts them, sorted, into the view model's DataGridStock. After each attempt
 * the entry is cleared and refocused for the next code, and messages show in a coloured label that
 * fades out over four seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerMatriculaPage : ContentPage
    {
        VerMatriculaViewModel viewModel;

        public VerMatriculaPage()
        {
            InitializeComponent();
            BindingContext = new VerMatriculaViewModel();
            // Keeps the typed view model so handlers can replace DataGridStock without casting
            // BindingContext each time.
            viewModel = (VerMatriculaViewModel)BindingContext;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The short await puts the reset into a later continuation instead of running it
            // inside the OnAppearing call itself.
            await System.Threading.Tasks.Task.Delay(1);
            resetearValores();
        }

        private void btnBuscar_Clicked(object sender, EventArgs e)
        {
            // Only "\r\n" pairs are stripped, so spaces or a lone "\n" count as content and go on
            // to the search.
            if (txtMatricula.Text.Replace("\r\n", "") == String.Empty)
            {
                mostrarMensaje("Introduzca Matricula a Consultar", Color.Red);
                resetearValores();
                return;
            }
            realizarBusqueda();
        }

        private void txtMatricula_Completed(object sender, EventArgs e)
        {
            realizarBusqueda();
        }

        private void txtMatricula_TextChanged(object sender, TextChangedEventArgs e)
        {
            string sCaracterFinal = "";
            // Texts of two characters or fewer never trigger a search; for example "AB\n" has
            // length 3 and ends in "\n", so it searches.
            if (!String.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > 2)
            {
                sCaracterFinal = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
            }
            if (sCaracterFinal == "\n")
            {
                realizarBusqueda();
            }
        }

        async void realizarBusqueda()
        {
            string sMatricula = txtMatricula.Text;
            // A lone trailing "\n" survives this Replace, so Utils decides whether such text is a
            // valid code.
            sMatricula = sMatricula.Replace("\r\n", "");
            if (sMatricula == String.Empty)
            {
                mostrarMensaje("Introduzca Matricula a Consultar", Color.Red);
                await System.Threading.Tasks.Task.Delay(1);
                resetearValores();
            }
            else
            {
                try
                {
                    string sidMatricula = sMatricula;
                    // A rejected code clears the entry and returns before any service call or HUD
                    // is shown.
                    if (!Utils.GetEsLeidaMatricula(sidMatricula))
                    {
                        mostrarMensaje("El código leido no es una matricula.", Color.Red);
                        txtMatricula.Text = string.Empty;
                        await System.Threading.Tasks.Task.Delay(1);
                        txtMatricula.Focus();
                        return;
                    }

                    sidMatricula = Utils.GetMatriculaLimpia(sidMatricula);
                    using (new HUD("Obteniendo información, espere por favor..."))
                    {
                        // The grid is emptied before the call, so a failed or empty response
                        // leaves no old rows visible.
                        viewModel.DataGridStock.Clear();

                        var servicioStocks = new Services.StocksService();

                        ResponseArticulo response = await servicioStocks.GetInfoStockMatricula(sidMatricula, "");

                        if (response.IsSuccess)
                        {
                            List<Models.Stocks.ArticuloStock> list = response.StockArticulo;
                            if (list != null && list.Count > 0)
                            {
                                // The second OrderBy becomes the main key, and because OrderBy is
                                // stable, IDAlmacen order is kept among equal articles:
                                // (A2,W1),(A1,W2),(A1,W1) become (A1,W1),(A1,W2),(A2,W1).
                                viewModel.DataGridStock = list.OrderBy(x => x.IDAlmacen).OrderBy(x => x.IDArticulo).ToObservableCollection();
                            }
                        }
                        else
                        {
                            mostrarMensaje(response.Message, Color.Red);
                        }
                        // Success and failure both clear and refocus the entry here, while the HUD
                        // is still shown.
                        txtMatricula.Text = string.Empty;
                        await System.Threading.Tasks.Task.Delay(1);
                        txtMatricula.Focus();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are shown to the user and reported to App Center, and the entry
                    // text is left as it was.
                    mostrarMensaje("ERROR: " + ex.Message, Color.Red);
                    Crashes.TrackError(ex);
                }
            }
        }

        private void resetearValores()
        {
            viewModel.DataGridStock.Clear();
            txtMatricula.Text = String.Empty;
            txtMatricula.Focus();
        }

        /// <summary>
        /// Being async void, callers continue at once while the label fades on its own.
        /// </summary>
        private async void mostrarMensaje(string sMensaje, Color color)
        {
            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 125;
            lblMensaje.Text = sMensaje;
            // FadeTo yields true when the animation is cancelled, so the label collapses only
            // after a full fade.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }
    }
}
