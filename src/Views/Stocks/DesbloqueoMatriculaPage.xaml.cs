/*
 * Lets the user unblock a scanned matrícula in a chosen warehouse (almacén) and location
 * (ubicación) through StocksService. Each time the page appears it loads the warehouses, sorted by
 * description, into the view model, then clears and focuses the code entry. Choosing a warehouse
 * loads that warehouse's locations in the same way. The unblock button checks both combo
 * selections and the entry text, validates the code with Utils, sends the request and reports the
 * result in a banner label that fades out. The view model is the binding context and holds both
 * collections, which the page replaces after each load.
 */
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using Microsoft.AppCenter.Crashes;
using Syncfusion.Data.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Helpers;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DesbloqueoMatriculaPage : ContentPage
    {
        /// <summary>
        /// Same instance as BindingContext, kept typed so the load methods can assign its
        /// collections without casting.
        /// </summary>
        DesbloqueoMatriculaViewModel viewModel;

        public DesbloqueoMatriculaPage()
        {
            InitializeComponent();

            this.BindingContext = new DesbloqueoMatriculaViewModel();

            this.viewModel = (DesbloqueoMatriculaViewModel)this.BindingContext;
        }

        /// <summary>
        /// Runs on every appearance, so the warehouse list is reloaded each time. A load error is
        /// reported and logged, and the entry is still reset afterwards.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                await RellenarAlmacenes();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }

            resetearValores();
        }

        /// <summary>
        /// realizarDesbloqueo is async void, so this handler returns as soon as the first await
        /// inside it is reached.
        /// </summary>
        void btnDesbloquear_Clicked(System.Object sender, System.EventArgs e)
        {
            realizarDesbloqueo();
        }

        void txtMatricula_Completed(System.Object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// The checks run in a fixed order: warehouse, location, code text, then the
        /// blank-selection checks. Only the first failing check is reported.
        /// </summary>
        async void realizarDesbloqueo()
        {
            string ssMatricula = txtMatricula.Text;

            if (cmbAlmacen.SelectedValue == null)
            {
                mostrarMensaje("Introduzca Almacen", Color.Red);
                return;
            }

            if (cmbUbicacion.SelectedValue == null)
            {
                mostrarMensaje("Introduzca Ubicación", Color.Red);
                return;
            }

            string ssAlmacen = cmbAlmacen.SelectedValue.ToString();
            string ssUbicacion = cmbUbicacion.SelectedValue.ToString();

            // Strips CRLF pairs that a scanner may append, so a scan of only a line break counts
            // as empty below.
            ssMatricula = ssMatricula.Replace("\r\n", "");

            if (ssMatricula == string.Empty)
            {
                mostrarMensaje("Introduzca Matricula a Desbloquear", Color.Red);
                txtMatricula.Focus();

                return;
            }
            else if (ssAlmacen == string.Empty)
            {
                mostrarMensaje("Introduzca Almacen", Color.Red);

                return;
            }
            else if (ssUbicacion == string.Empty)
            {
                mostrarMensaje("Introduzca Ubicación", Color.Red);

                return;
            }
            else
            {
                try
                {
                    string Matricula = ssMatricula;
                    string Almacen = ssAlmacen;
                    string Ubicacion = ssUbicacion;

                    // If Utils rejects the text, the entry is cleared and refocused and nothing is
                    // sent.
                    bool bLeido = Utils.GetEsLeidaMatricula(Matricula);

                    if (!bLeido)
                    {
                        mostrarMensaje("El código leido no es una matricula.", Color.Red);
                        txtMatricula.Text = string.Empty;
                        await Task.Delay(1);
                        this.txtMatricula.Focus();
                        return;
                    }
                    // The cleaned code returned by Utils, not the raw text, is what gets sent.
                    Matricula = Utils.GetMatriculaLimpia(Matricula);

                    using HUD Hud = new HUD("Desbloqueando Matricula, espere por favor...");

                    // The HUD above is a using declaration, so it stays shown until the end of
                    // this try block and covers the call and the result message.
                    StocksService mStocksService = new StocksService();

                    Response respDesblMatricula = await mStocksService.SetDesbloquearMatricula(Matricula, Almacen, Ubicacion);

                    if (respDesblMatricula.IsSuccess)
                    {
                        mostrarMensaje(respDesblMatricula.Message, Color.Green);
                    }
                    else
                    {
                        mostrarMensaje(respDesblMatricula.Message, Color.Red);
                    }

                    // The form is reset after both success and failure, so each unblock needs a
                    // new selection and scan.
                    txtMatricula.Text = string.Empty;
                    cmbAlmacen.SelectedValue = string.Empty;
                    cmbUbicacion.SelectedValue = string.Empty;

                    txtMatricula.Focus();
                }
                catch (Exception ex)
                {
                    mostrarMensaje("ERROR: " + ex.Message, Color.Red);
                    Crashes.TrackError(ex);
                }
            }
        }

        void txtMatricula_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            string ss_ult_caracter = "";

            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > 2)
            {
                ss_ult_caracter = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);

            }

            if (ss_ult_caracter == "\n")
            {

            }
        }

        /// <summary>
        /// e.Value is the selected Almacen, or null when the selection is cleared.
        /// </summary>
        async void cmbAlmacen_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            Almacen itemSeleccionado = (Almacen)e.Value;

            // Locations are loaded only for a selected warehouse with a non-empty id. Other
            // selections (none, or the blank entry) leave the current location list as it is.
            if (itemSeleccionado != null && itemSeleccionado.IDAlmacen != string.Empty)
            {
                // Yields once before loading, so the load starts after this selection event has
                // finished.
                await Task.Delay(1);
                // Empty strings are passed for article code and lot, so only the warehouse id
                // selects what is loaded.
                await RellenarUbicaciones(itemSeleccionado.IDAlmacen, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// A successful response with a null list leaves the current warehouses unchanged, and a
        /// failure only shows the message. Example: descriptions "Norte", "Centro" are listed as
        /// "Centro", "Norte".
        /// </summary>
        async Task RellenarAlmacenes()
        {
            using HUD Hud = new HUD("Cargando Almacenes, espere por favor...");

            StocksService mStocksService = new StocksService();

            ResponseAlmacen respuestaAlmacenes = await mStocksService.GetAlmacenes(string.Empty, false);

            if (respuestaAlmacenes.IsSuccess)
            {
                if (respuestaAlmacenes.Almacenes != null)
                {
                    var almacenes = respuestaAlmacenes.Almacenes.ToObservableCollection();
                    this.viewModel.AlmacenesCollection = almacenes
                        .OrderBy(x => x.DescAlmacen).ToObservableCollection();
                }
            }
            else
            {
                mostrarMensaje(respuestaAlmacenes.Message, Color.Red);
            }
        }
        /// <summary>
        /// Unlike RellenarAlmacenes, this empties the location list when the response fails or has
        /// no locations, so stale locations of another warehouse are not offered. The HUD lasts
        /// until the method returns.
        /// </summary>
        private async Task RellenarUbicaciones(string IDAlmacen, string sCodArticulo, string sLote)
        {
            using HUD Hud = new HUD("Cargando Ubicaciones, espere por favor...");

            StocksService mStocksService = new StocksService();

            ResponseAlmacen respuestaAlmacenes = await mStocksService.GetUbicacionesAlmacen(IDAlmacen, sCodArticulo, sLote);

            if (respuestaAlmacenes.IsSuccess)
            {
                if (respuestaAlmacenes.Ubicaciones != null)
                {
                    this.viewModel.UbicacionesCollection = respuestaAlmacenes.Ubicaciones
                        .OrderBy(x => x.DescUbicacion).ToObservableCollection();
                }
                else
                {
                    viewModel.UbicacionesCollection.Clear();
                }
            }
            else
            {
                viewModel.UbicacionesCollection.Clear();
                mostrarMensaje(respuestaAlmacenes.Message, Color.Red);
            }
        }

        /// <summary>
        /// async void, so OnAppearing does not wait for the focus to be set.
        /// </summary>
        async void resetearValores()
        {
            txtMatricula.Text = string.Empty;

            // Yields once, so Focus runs after the current handler has finished.
            await Task.Delay(1);

            this.txtMatricula.Focus();
        }

        /// <summary>
        /// async void, so callers continue as soon as the fade has started; later calls in the same
        /// handler replace this message.
        /// </summary>
        async void mostrarMensaje(string sMensaje, Color colorFondo)
        {
            lblMensaje.BackgroundColor = colorFondo;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;

            lblMensaje.Text = sMensaje;

            // The label starts hidden (height 0, opacity 0). Each call makes it fully visible at
            // 100 high, then fades it out over 4000 ms and collapses it again. A newer message
            // overrides the colour and text of one still fading and cancels its fade, which then
            // does not collapse it.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }
    }
}
