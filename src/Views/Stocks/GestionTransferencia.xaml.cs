/*
 * Runs a stock transfer screen. Each time the page appears it clears the entry fields and loads
 * transfer requests from StocksService into the page view model, sorted by request number. A
 * scanned or typed article code is looked up to fill in the description. Insert checks the
 * request, article and quantity, sends them to the service, then reloads the lines already stored
 * for the selected request into a second view model, highest IDRegistro first. Tapping a stored
 * line opens its detail page, and errors appear in a banner label that fades out.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Syncfusion.Data.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    #region [DECLARACION DE CLASE]
    /// <summary>
    /// Descripción breve de GestionTransferencia 
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestionTransferencia : ContentPage
    {
        /// <summary>
        /// This is the same instance as the page BindingContext, kept typed so the code-behind can
        /// replace SolicitudesCollection.
        /// </summary>
        SolicitudTransferenciaViewModel viewModel;

        /// <summary>
        /// Bound only to listViewLineasInsertadas, so the stored-lines list has a data source
        /// separate from the page context.
        /// </summary>
        SolicitudTransferenciasGuardadasViewModel viewModelTransferenciasGuardadas;

        #endregion

        // CONSTRUCTOR
        #region [Constructor - Desarrolador]
        public GestionTransferencia()
        {
            //Desarrollador
            InitializeComponent();
            BindingContext = new SolicitudTransferenciaViewModel();
            viewModel = (SolicitudTransferenciaViewModel)this.BindingContext;
            // Setting the list view's own BindingContext stops it inheriting the page context, so
            // its bindings resolve against the saved-transfers view model.
            this.listViewLineasInsertadas.BindingContext = new SolicitudTransferenciasGuardadasViewModel();
            viewModelTransferenciasGuardadas = (SolicitudTransferenciasGuardadasViewModel)this.listViewLineasInsertadas.BindingContext;

            // The handler is attached in code, once per page instance.
            listViewLineasInsertadas.ItemTapped += ListViewLineasInsertadas_ItemTapped;
        }
        #endregion [Constructor - Desarrolador]

        //PAGE OVERWRITE
        #region [Onappearing - Desarrollador]
        protected override async void OnAppearing()
        {
            // OnAppearing also runs when returning from the detail page, so fields are reset and
            // requests reloaded every time the page shows again.
            base.OnAppearing();
            try
            {

                this.resetearValoresZona();

                await this.RellenarSolicitudes();

            }
            catch (Exception ex)
            {
                // The second argument is null, so no extra properties are attached to the report.
                Crashes.TrackError(ex, null);

                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }
        #endregion [Onappearing - Desarrollador]

        //MENSAJES
        #region [Mostrar Mensaje - Desarrollador]
        /// <summary>
        /// Método para mostrar un mensaje por pantalla
        /// </summary>
        /// <param name="sMensaje">Mensaje</param>
        /// <param name="colorFondo">Color de fondo</param>
        private async void mostrarMensaje(string sMensaje, Color colorFondo)
        {
            // Callers never await this method, because it is async void and returns at its first
            // await; their code carries on while the banner is still fading.
            this.lblMensaje.BackgroundColor = colorFondo;
            this.lblMensaje.TextColor = Color.White;

            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;
            lblMensaje.Text = sMensaje;

            // The banner fades over 4 seconds and then collapses to zero height. A new message
            // during the fade resets opacity and height and cancels the earlier fade, which then
            // does not collapse it.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }
        #endregion [Mostrar Mensaje - Desarrollador]

        //MAIN FUNCTIONS
        #region [resetearValores - Desarrollador]
        private void resetearValoresZona()
        {
            this.ArticuloEntry.Text = "";
            // The text "0" is the value that the Insert handler rejects as a missing quantity.
            this.CantidadEntry.Text = "0";
            this.Descripcion.Text = "";
        }
        #endregion [resetearValores - Desarrollador]

        #region [RellenarSolicitudes - Desarrollador]
        private async Task RellenarSolicitudes()
        {
            // The HUD is disposed when the using block ends, so the indicator stays up for the
            // whole awaited service call.
            using (new HUD("Cargando Solicitudes, espere por favor..."))
            {
                StocksService stockService = new StocksService();
                ResponseSolicitudesTransferencia result = await stockService.GetSolicitudesTransferencia();
                if (result.IsSuccess)
                {
                    // A successful result with a null list leaves the previous collection in place
                    // rather than clearing it.
                    if (result.SolicitudesTransferencia != null)
                    {

                        var collection = result.SolicitudesTransferencia.ToObservableCollection();

                        // The whole collection is replaced with a new sorted one, so the view
                        // model receives a new reference instead of changes to the old one.
                        viewModel.SolicitudesCollection = collection.OrderBy(x => x.NSolicitud).ToObservableCollection();

                    }
                }
                else
                {
                    this.mostrarMensaje(result.Message, Color.Red);
                }
            }
        }
        #endregion [RellenarSolicitudes - Desarrollador]

        #region [txtArticulo_Completed - Desarrollador]
        private void txtArticulo_Completed(object sender, EventArgs e)
        {
            realizarBusquedaArticulo();
        }
        #endregion [txtArticulo_Completed - Desarrollador]

        #region [realizarBusquedaArticulo - Desarrollador]
        private async void realizarBusquedaArticulo()
        {
            try
            {
                string CodArticulo = this.ArticuloEntry.Text;
                // Only the exact CR LF pair is removed from the local copy; the entry text itself
                // is left unchanged. A null entry text throws here and is caught below.
                CodArticulo = CodArticulo.Replace("\r\n", "");
                using (new HUD("Obteniendo información, espere por favor..."))
                {
                    StocksService _stockService = new StocksService();

                    // Leemos la información del codigo de barras
                    ResponseArticulo _oResult = await _stockService.GetInfoArticulo(CodArticulo, true, "");
                    if (_oResult.IsSuccess)
                    {
                        bool encontrado = false;

                        // The loop stops at the first entry whose IDArticulo equals the cleaned
                        // code exactly and case-sensitively, so "A1" matches "A1" but not "a1". If
                        // nothing matches, the previous description stays on screen.
                        for (int i = 0; (encontrado != true) && (i < _oResult.InfoArticulo.Count); i++)
                        {

                            if (_oResult.InfoArticulo[i].IDArticulo.Equals(CodArticulo))
                            {
                                Descripcion.Text = _oResult.InfoArticulo[i].DescArticulo;
                                encontrado = true;
                            }
                        }

                        if (encontrado == false)
                        {
                            this.mostrarMensaje("El codigo leido no es un articulo de la solicitud: ", Color.Red);
                        }
                    }
                    else
                    {
                        //Si hubiera un error borramos el articulo actual y la cantidad para como mínimo asegurar que el usuario lee de nuevo
                        //el código del articulo, y así evitar posibles cambios erroneos en el producto a consumir.
                        Descripcion.Text = string.Empty;
                        ArticuloEntry.Text = string.Empty;
                        CantidadEntry.Text = "0";

                        mostrarMensaje(_oResult.Message, Color.Red);
                        await Task.Delay(1);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, null);

                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }
        #endregion [realizarBusquedaArticulo - Desarrollador]

        #region [btnInsertar_Clicked - Desarrollador]
        private async void btnInsertar_Clicked(object sender, EventArgs e)
        {
            // The checks run in order, and the first one that fails shows its message and stops
            // the insert.
            if (this.cmbNSolicitud.SelectedValue == null)
            {
                mostrarMensaje("El numero de solicitud es un dato obligatorio.", Color.Red);
                return;
            }
            if (this.ArticuloEntry.Text.ToString() == string.Empty)
            {
                mostrarMensaje("El articulo es un dato obligatorio.", Color.Red);
                return;
            }
            // Only null and the exact text "0" are rejected, so "00" passes this check.
            if (this.CantidadEntry.Text == null || this.CantidadEntry.Text.ToString().Equals("0"))
            {
                mostrarMensaje("La cantidad es un dato obligatorio y no puede ser 0.", Color.Red);
                return;
            }
            using (new HUD("Insertando información, espere por favor..."))
            {
                StocksService _stockService = new StocksService();

                // The selected combo item is passed as an object, and the article, description and
                // quantity are passed as the raw entry texts.
                Response _oResult = await _stockService.ComprobarArticulo(this.cmbNSolicitud.SelectedItem, this.ArticuloEntry.Text,
                    Descripcion.Text, this.CantidadEntry.Text);
                if (_oResult.IsSuccess)
                {
                    // The stored lines are reloaded by calling the selection handler directly with
                    // placeholder arguments, which it ignores. Because it is async void, this HUD
                    // closes while the reload runs under its own HUD. The entry fields are not
                    // cleared after a successful insert.
                    this.BuscarInformacion(new object(), new Syncfusion.XForms.ComboBox.SelectionChangedEventArgs());
                }
                else
                {
                    this.mostrarMensaje(_oResult.Message, Color.Red);
                }
            }
        }
        #endregion [BtnInsertar_Clicked - Desarrollador]

        #region [btnCancelar_Clicked - Desarrollador]
        private void btnCancelar_Clicked(object sender, EventArgs e)
        {
            this.resetearValoresZona();
        }
        #endregion [btnCancelar_Clicked - Desarrollador]

        #region [BuscarInformacion - Desarrollador]
        /// <summary>
        /// The signature matches the combo box SelectionChanged event, but neither argument is
        /// used; the request always comes from cmbNSolicitud.SelectedItem.
        /// </summary>
        public async void BuscarInformacion(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            using (new HUD("Cargando elementos gestionados, espere por favor..."))
            {
                StocksService servicioStocks = new StocksService();
                ResponseSolicitudesTransferenciaAlmacenada result = await servicioStocks.DescargarSolicitudesTransferencia(this.cmbNSolicitud.SelectedItem);
                if (result.IsSuccess)
                {
                    if (result.SolicitudesTransferencia != null)
                    {

                        var collection = result.SolicitudesTransferencia.ToObservableCollection();

                        // Sorting by descending IDRegistro lists ids 10, 12 and 11 as 12, 11, 10.
                        this.viewModelTransferenciasGuardadas.SolicitudesCollection = collection.OrderByDescending(x => x.IDRegistro).ToObservableCollection();

                    }
                }
                else
                {
                    this.mostrarMensaje(result.Message, Color.Red);
                }
            }
        }
        #endregion [BuscarInformacion - Desarrollador]

        private async void ListViewLineasInsertadas_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // ItemData is the tapped row object and goes to the detail page unchanged. Returning
            // from that page triggers OnAppearing again.
            var oSelected = e.ItemData;
            // Abrimos la página GestionTransferenciaItemDetail
            await Navigation.PushAsync(new GestionTransferenciaItemDetail(oSelected)
            {
                Title = "Detalle del elemento"
            });
        }
    }
}
