/*
 * Lets the user pick a warehouse, loaded from the stocks service, and create a new location in it.
 * OnAppearing loads the warehouses into the view model sorted by description, then clears the
 * selection and the location entry. Choosing a warehouse moves focus to the entry. Accept
 * validates the input, sends a single location to the service and resets the form on success.
 * Every message, including caught exceptions (which are also reported to App Center Crashes),
 * appears in one label that fades out.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource.Extensions;
using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrearNuevaUbicacionPage : ContentPage
    {
        /// <summary>
        /// Holds the same instance as BindingContext, cast once in the constructor so
        /// RellenarAlmacenes can replace its warehouse collection.
        /// </summary>
        private TransferenciaAlmacenesViewModel viewModel;
        public CrearNuevaUbicacionPage()
        {
            InitializeComponent();
            this.BindingContext = new TransferenciaAlmacenesViewModel();
            viewModel = (TransferenciaAlmacenesViewModel)BindingContext;
        }

        protected async override void OnAppearing()
        {

            base.OnAppearing();

            try
            {
                await RellenarAlmacenes();
                await Task.Delay(1);
                // Clearing to an empty string rather than null is the state that
                // cmbAlmacen_SelectionChanged ignores and ValidarInformacion rejects.
                cmbAlmacen.SelectedValue = string.Empty;
                ResetearValores();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }
        private async void cmbAlmacen_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // Moves focus only for a real warehouse, so the empty selection set on reset (or no
            // selection at all) leaves focus where it is.
            if (e.Value != null && ((Almacen)e.Value).IDAlmacen != string.Empty)
            {
                await Task.Delay(1);
                txtUbicacion.Focus();
            }
        }
        /// <summary>
        /// Replaces AlmacenesOrigenCollection with the returned warehouses ordered by DescAlmacen.
        /// A successful response with a null list leaves the collection as it was and shows
        /// nothing, and a failed one shows the service message. The HUD is disposed when the using
        /// block ends, even if the call throws.
        /// </summary>
        async Task RellenarAlmacenes()
        {
            using (new HUD("Cargando Almacenes, espere por favor..."))
            {
                var stocksService = new StocksService();
                var oResponseAlmacenes = await stocksService.GetAlmacenes(string.Empty);

                if (oResponseAlmacenes.IsSuccess)
                {
                    if (oResponseAlmacenes.Almacenes != null)
                    {
                        var almacenesSinOrdenar = oResponseAlmacenes.Almacenes.ToObservableCollection();

                        viewModel.AlmacenesOrigenCollection = almacenesSinOrdenar.OrderBy(x => x.DescAlmacen).ToObservableCollection();
                    }
                }
                else
                {
                    mostrarMensaje(oResponseAlmacenes.Message, Color.Red);
                }
            }
        }
        /// <summary>
        /// Because this is async void, callers continue at once while the label fades from full
        /// opacity to zero over six seconds.
        /// </summary>
        private async void mostrarMensaje(string sMensaje, Color color)
        {
            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;
            lblMensaje.Text = sMensaje;

            // FadeTo returns true when the animation was cancelled, so the label collapses to zero
            // height only when the fade actually finished.
            if (!await lblMensaje.FadeTo(0, 6000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }
        private async void btnAceptar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (ValidarInformacion())
                {
                    using (new HUD("Creando Ubicación, espere por favor..."))
                    {
                        var oUbicacionAlmacen = new Ubicacion();
                        // ValidarInformacion has already rejected a null or empty selection, so
                        // the ToString call here has a value to convert.
                        oUbicacionAlmacen.IDAlmacen = cmbAlmacen.SelectedValue.ToString();
                        oUbicacionAlmacen.IDUbicacion = txtUbicacion.Text;
                        // The entered text is used unchanged as both the location ID and its
                        // description.
                        oUbicacionAlmacen.DescUbicacion = txtUbicacion.Text;

                        // The service call takes a list, so the single new location is wrapped in
                        // a one-element list.
                        var lUbicacionAlmacen = new List<Ubicacion>();
                        lUbicacionAlmacen.Add(oUbicacionAlmacen);

                        var stocksService = new StocksService();
                        var response = await stocksService.SetCrearUbicacionAlmacen(lUbicacionAlmacen);

                        if (response.IsSuccess)
                        {
                            mostrarMensaje(response.Message, Color.Green);
                            await Task.Delay(1);
                            // The form is reset only on success. On failure the warehouse and text
                            // stay filled in, so the user can retry.
                            ResetearValores();
                        }
                        else
                        {
                            mostrarMensaje(response.Message, Color.Red);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }
        private void ResetearValores()
        {
            txtUbicacion.Text = string.Empty;
            cmbAlmacen.SelectedValue = string.Empty;

        }
        /// <summary>
        /// Runs the checks in order and stops at the first failure, showing its message. A null
        /// selection and the empty-string selection left by ResetearValores are both rejected.
        /// </summary>
        private bool ValidarInformacion()
        {
            if (cmbAlmacen.SelectedValue == null)
            {
                mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                return false;
            }
            if (cmbAlmacen.SelectedValue.ToString() == string.Empty)
            {
                mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                return false;
            }
            if (txtUbicacion.Text == string.Empty)
            {
                mostrarMensaje("La Ubicacion no puede estar vacio.", Color.Red);
                return false;
            }
            return true;
        }
    }
}
