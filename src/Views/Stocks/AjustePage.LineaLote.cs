/*
 * Builds AjusteLote lines from the lot-entry form of the stock adjustment page and defines the row
 * template for the line list. On accept, the lot and origin location are checked, then a line is
 * filled from the warehouse, barcode, quantity, lot, location and expiry controls and added to the
 * view model. The list is then rebound, the assigned lot quantity refreshed and the cancel handler
 * reused to close the entry.
 */
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Models.Compras;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using Microsoft.AppCenter.Crashes;
using Syncfusion.XForms.Buttons;
using System;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    public partial class AjustePage : ContentPage
    {

        private async void btnAceptar_Clicked(object sender, EventArgs e)
        {
            try
            {

                if (string.IsNullOrEmpty(this.txtLote.Text))
                {
                    this.mostrarMensaje("El Lote no puede estar vacio.", Color.Red);
                    return;
                }
                if (this.cmbUbicacion.SelectedValue == null)
                {
                    this.mostrarMensaje("La Ubicacion de Origen no puede estar vacio.", Color.Red);
                    return;
                }
                // A selected value whose text is empty counts as no location, the same as null.
                if (this.cmbUbicacion.SelectedValue.ToString() == string.Empty)
                {
                    this.mostrarMensaje("La Ubicacion de Origen no puede estar vacio.", Color.Red);
                    return;
                }

                // Every field is read before the Add, so an exception while converting leaves the
                // view model's list unchanged.
                AjusteLote linea = new AjusteLote();

                linea.IDAlmacen = this.cmbAlmacen.SelectedValue.ToString();
                linea.IDArticulo = await Helpers.Utils.GetTrozoCodigoBarras(this.txtCodBarras.Text, "01");
                linea.Cantidad = Convert.ToDouble(this.ntxtCantidadLote.Value.ToString());
                linea.Lote = this.txtLote.Text;
                linea.IDUbicacion = this.cmbUbicacion.SelectedValue.ToString();
                linea.FechaCaducidad = datFechaCaducidad.NullableDate;

                this.viewModel.ListLineasAjusteLote.Add(linea);

                // Reassigning ItemsSource after the add makes the list view pick up the new line.
                listView.ItemsSource = this.viewModel.LineasAjusteLote;

                this.RefrescarCantidadAsignadaLote();

                // Passing the original sender runs the cancel handler's logic after each
                // successful add.
                this.btnCancelarLineaLote_Clicked(sender, new EventArgs());
            }
            catch (Exception ex)
            {
                // Errors go to App Center and are shown in red rather than escaping this async
                // void handler, where they could end the app.
                Crashes.TrackError(ex);
                this.mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }

        /// <summary>
        /// Each row is a one-column grid whose red background fills the row, with a centered 35x35
        /// image on top.
        /// </summary>
        private DataTemplate CrearPlantillaSwipe()
        {
            return new DataTemplate(() =>
            {
                Grid grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                Grid fondo = new Grid
                {
                    BackgroundColor = Color.Red,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                Grid.SetColumn(fondo, 0);

                Grid contenedor = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                Image imagen = new Image
                {
                    HeightRequest = 35,
                    WidthRequest = 35,
                    BackgroundColor = Color.Transparent
                };
                Grid.SetColumn(imagen, 0);
                Grid.SetRow(imagen, 0);
                // The image is created without a source; this handler runs whenever a row's
                // binding context changes.
                imagen.BindingContextChanged += leftImage_BindingContextChanged;

                contenedor.Children.Add(imagen);
                fondo.Children.Add(contenedor);
                grid.Children.Add(fondo);

                return grid;
            });
        }

    }
}
