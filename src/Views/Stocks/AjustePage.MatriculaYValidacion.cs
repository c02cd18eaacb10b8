/*
 * Handles a scanned matricula on the stock adjustment page and validates the form around it.
 * realizarBusquedaMatricula checks the scan and asks StocksService for the stock record in the
 * selected warehouse. It then sets up the lot, serial-number and quantity controls from the first
 * returned record. The flags bArticuloPorLotes and bArticuloPorNSerie are set by that search and
 * read by ValidarInformacionInventario and ValidarInformacionAjuste, so the search must run before
 * either check can apply lot or serial rules. sGestionPorMatricula equal to "1" decides which code
 * field is required and where focus returns after a failed lookup. Every problem is reported
 * through the fading mostrarMensaje banner.
 */
using System;
using System.Linq;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using TorvaRen.SYDALOR.Services;
using Syncfusion.DataSource.Extensions;
using Syncfusion.SfAutoComplete.XForms;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    public partial class AjustePage : ContentPage
    {
        /// <summary>
        /// Runs as async void, so every exception after validation must be caught inside. Nothing
        /// can reach a caller.
        /// </summary>
        private async void realizarBusquedaMatricula()
        {
            // The flags are cleared before validating. With both false and bCompleta false,
            // ValidarInformacionInventario checks only the warehouse, and leftovers from the
            // previous article cannot block the new scan.
            bArticuloPorLotes = false;
            bArticuloPorNSerie = false;
            if (ValidarInformacionInventario(false))
            {
                try
                {
                    // Only the exact "\r\n" pair is removed. A lone "\n" or "\r" stays in the code
                    // passed on.
                    string sLeido = txtMatricula.Text.Replace("\r\n", "");
                    // The null-conditional is redundant after the validation above, but it keeps a
                    // null SelectedValue from throwing here.
                    string sIDAlmacen = cmbAlmacen.SelectedValue?.ToString();
                    bool bMatricula = Utils.GetEsLeidaMatricula(sLeido);
                    if (!bMatricula)
                    {
                        mostrarMensaje("El código leido no es una matricula.", Color.Red);
                        txtMatricula.Text = string.Empty;
                        // Yields to the UI loop once after clearing the text, before focus is
                        // moved back to the matricula field.
                        await Task.Delay(1);
                        txtMatricula.Focus();
                        return;
                    }
                    else
                    {
                        // The cleaned matricula, not the raw scan, is what the service receives.
                        sLeido = Utils.GetMatriculaLimpia(sLeido);
                    }
                    // The HUD is disposed when the using block ends, including when an exception
                    // leaves it for the catch below. The busy overlay therefore never stays on
                    // screen.
                    using (new HUD("Obteniendo información, espere por favor..."))
                    {
                        var service = new StocksService();
                        ResponseArticulo respuestaStock = await service.GetInfoStockMatricula(sLeido, sIDAlmacen);

                        if (respuestaStock.IsSuccess)
                        {
                            // Only element 0 of StockArticulo is used from here on. If a
                            // successful response carries an empty list, the indexer throws and
                            // the catch shows an ERROR message.
                            lblDescArticulo.Text = respuestaStock.StockArticulo[0].IDArticulo + " - " + respuestaStock.StockArticulo[0].DescArticulo;

                            #region Gestión por lotes
                            // Lot tracking is checked first. A record flagged for both lots and
                            // serial numbers is handled as a lot article here, yet the quantity
                            // block below still fixes it to 1 as a serial article.
                            if (respuestaStock.StockArticulo[0].GestionStockPorLotes)
                            {
                                bArticuloPorLotes = true;
                                bArticuloPorNSerie = false;
                                // Awaited so that UbicacionesCollection is refreshed for this
                                // record's warehouse before the count check and the location
                                // selection below read it.
                                await RellenarUbicaciones(respuestaStock.StockArticulo[0].IDAlmacen);
                                var lote = respuestaStock.StockArticulo[0].Lote;
                                // An empty lot from the server leaves whatever text txtLote
                                // already held.
                                if (lote != string.Empty)
                                {
                                    txtLote.Text = lote;
                                }

                                // RellenarUbicaciones clears the collection on any failure without
                                // a message, so an empty collection is reported here instead.
                                if (viewModel.UbicacionesCollection.Count == 0)
                                {
                                    mostrarMensaje("No existen ubicaciones en el almacen a Inventariar.", Color.Red);
                                }
                                else
                                {
                                    cmbUbicacion.SelectedValue = respuestaStock.StockArticulo[0].Ubicacion;
                                }
                                if (respuestaStock.StockArticulo[0].FechaCaducidad.HasValue)
                                {
                                    datFechaCaducidad.Date = respuestaStock.StockArticulo[0].FechaCaducidad.Value;
                                }
                                // The lot zone is shown read-only. Lot, location and expiry come
                                // fixed from the matricula record, and the per-lot entry controls,
                                // buttons and lot list are hidden.
                                zonaLotes.IsVisible = true;
                                ntxtCantidadActual.IsEnabled = false;
                                ntxtCantidadAsignada.IsEnabled = false;
                                ntxtCantidadPendiente.IsEnabled = false;
                                sfTxtCantidadAsignada.IsVisible = false;
                                sfTxtCantidadPendiente.IsVisible = false;
                                sfTxtCantidadLote.IsVisible = false;
                                btnAceptarLineaLote.IsVisible = false;
                                btnCancelarLineaLote.IsVisible = false;
                                znaListLotes.IsVisible = false;
                                txtLote.IsEnabled = false;
                                cmbUbicacion.IsEnabled = false;
                                datFechaCaducidad.IsEnabled = false;
                                zonaNSerie.IsVisible = false;
                                txtNSerie.Text = string.Empty;
                            }
                            #endregion
                            #region Gestión por Número de Serie
                            else if (respuestaStock.StockArticulo[0].GestionStockPorNSerie)
                            {
                                // For serial-tracked items the lot zone is hidden and its text
                                // cleared, so validation cannot see a stale lot.
                                bArticuloPorNSerie = true;
                                zonaNSerie.IsVisible = true;
                                bArticuloPorLotes = false;
                                zonaLotes.IsVisible = false;
                                txtLote.Text = string.Empty;
                            }
                            #endregion
                            else
                            {
                                // Plain items clear both zones and both flags.
                                bArticuloPorLotes = false;
                                zonaLotes.IsVisible = false;
                                txtLote.Text = string.Empty;

                                bArticuloPorNSerie = false;
                                zonaNSerie.IsVisible = false;
                                txtNSerie.Text = string.Empty;
                            }

                            btnAceptarCB.IsEnabled = true;
                            lblDescArticulo.IsVisible = true;

                            // The current quantity shows the server's physical stock. Assigned and
                            // pending restart at 0 for every scan.
                            ntxtCantidadActual.Value = respuestaStock.StockArticulo[0].StockFisico;
                            ntxtCantidadAsignada.Value = 0;
                            ntxtCantidadPendiente.Value = 0;

                            // A serial-tracked item is adjusted one unit at a time, so the
                            // quantity is fixed at 1, the quantity field is disabled, and the next
                            // scan goes to the serial number.
                            if (respuestaStock.StockArticulo[0].GestionStockPorNSerie)
                            {
                                ntxtCantidad.Value = 1;
                                ntxtCantidad.IsEnabled = false;
                                txtNSerie.Focus();
                            }
                            else
                            {
                                // For non-serial items the quantity starts at 0 and the user types
                                // it. Validation rejects a negative value only for inventory, not
                                // for adjustment.
                                ntxtCantidad.Value = 0;
                                ntxtCantidad.IsEnabled = true;
                                ntxtCantidad.Focus();
                            }
                        }
                        else
                        {
                            // On a failed lookup the article data is cleared and accept is
                            // disabled, so nothing can be confirmed against the previous article.
                            mostrarMensaje(respuestaStock.Message, Color.Red);
                            txtMatricula.Text = string.Empty;
                            ntxtCantidad.Value = 0;
                            ntxtCantidad.IsEnabled = false;
                            lblDescArticulo.Text = string.Empty;
                            lblDescArticulo.IsVisible = false;

                            bArticuloPorLotes = false;
                            zonaLotes.IsVisible = false;
                            txtLote.Text = string.Empty;

                            btnAceptarCB.IsEnabled = false;
                            await Task.Delay(1);
                            // Focus returns to the matricula field when sGestionPorMatricula is
                            // "1", otherwise to the barcode field. These are the same two fields
                            // the validators require when bCompleta is true.
                            if (sGestionPorMatricula == "1")
                            {
                                txtMatricula.Focus();
                            }
                            else
                            {
                                txtCodBarras.Focus();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is recorded with App Center Crashes before the message is shown.
                    Crashes.TrackError(ex);
                    mostrarMensaje("ERROR: " + ex.Message, Color.Red);
                }
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so only one message is shown. With
        /// bCompleta false, only the warehouse and the flag-driven lot and serial checks apply.
        /// Example for a lot article with sGestionPorMatricula "0", quantity 5 and assigned 3: the
        /// quantity is not negative, 5 != 3, so the method shows the mismatch message and returns
        /// false. With "1" the comparison is skipped and the method returns true.
        /// </summary>
        private bool ValidarInformacionInventario(bool bCompleta)
        {
            // Null and empty are tested separately so that ToString is never called on null.
            if (cmbAlmacen.SelectedValue == null)
            {
                mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                return false;
            }
            else if (cmbAlmacen.SelectedValue.ToString() == string.Empty)
            {
                mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                return false;
            }
            if (bArticuloPorLotes)
            {
                if (ntxtCantidad.Value == null)
                {
                    mostrarMensaje("La cantidad no puede ser menor que 0.", Color.Red);
                    return false;
                }
                // The value is turned to text and parsed back as a double, so any numeric type the
                // control holds can be compared.
                if (Convert.ToDouble(ntxtCantidad.Value.ToString()) < 0)
                {
                    mostrarMensaje("La cantidad no puede ser menor que 0.", Color.Red);
                    return false;
                }
                if (sGestionPorMatricula != "1")
                {
                    // The quantity must equal the assigned quantity only when lots are allocated
                    // manually, that is when the matricula mode is off.
                    if (Convert.ToDouble(ntxtCantidad.Value.ToString()) != Convert.ToDouble(ntxtCantidadAsignada.Value.ToString()))
                    {
                        mostrarMensaje("La cantidad y la cantidad asignada no coinciden.", Color.Red);
                        return false;
                    }
                }
            }

            if (bArticuloPorNSerie)
            {
                // Only an exactly empty string fails here. A null serial text passes this check.
                if (txtNSerie.Text == string.Empty)
                {
                    mostrarMensaje("El Numero de Serie no puede estar vacio.", Color.Red);
                    return false;
                }
            }

            // The full check adds the mode-specific code field and a non-null quantity that is not
            // negative.
            if (bCompleta)
            {
                if (sGestionPorMatricula == "1")
                {
                    if (txtMatricula.Text == string.Empty)
                    {
                        mostrarMensaje("La Matricula no puede estar vacia.", Color.Red);
                        return false;
                    }
                }
                else
                {
                    if (txtCodBarras.Text == string.Empty)
                    {
                        mostrarMensaje("El Articulo no puede estar vacio.", Color.Red);
                        return false;
                    }
                }

                if (ntxtCantidad.Value == null)
                {
                    mostrarMensaje("La cantidad no puede ser menor que 0.", Color.Red);
                    return false;
                }
                if (Convert.ToDouble(ntxtCantidad.Value.ToString()) < 0)
                {
                    mostrarMensaje("La cantidad no puede ser menor que 0.", Color.Red);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same sequence as ValidarInformacionInventario, except that a negative quantity is never
        /// rejected, in the lot branch or the full check. An adjustment may therefore take stock
        /// down.
        /// </summary>
        private bool ValidarInformacionAjuste(bool bCompleta)
        {
            if (cmbAlmacen.SelectedValue == null)
            {
                mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                return false;
            }
            else if (cmbAlmacen.SelectedValue.ToString() == string.Empty)
            {
                mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                return false;
            }
            if (bArticuloPorLotes)
            {
                if (ntxtCantidad.Value == null)
                {
                    mostrarMensaje("La cantidad no puede ser menor que 0.", Color.Red);
                    return false;
                }
                if (sGestionPorMatricula != "1")
                {
                    if (Convert.ToDouble(ntxtCantidad.Value.ToString()) != Convert.ToDouble(ntxtCantidadAsignada.Value.ToString()))
                    {
                        mostrarMensaje("La cantidad y la cantidad asignada no coinciden.", Color.Red);
                        return false;
                    }
                }
            }

            if (bArticuloPorNSerie)
            {
                if (txtNSerie.Text == string.Empty)
                {
                    mostrarMensaje("El Numero de Serie no puede estar vacio.", Color.Red);
                    return false;
                }
            }

            if (bCompleta)
            {
                if (sGestionPorMatricula == "1")
                {
                    if (txtMatricula.Text == string.Empty)
                    {
                        mostrarMensaje("La Matricula no puede estar vacia.", Color.Red);
                        return false;
                    }
                }
                else
                {
                    if (txtCodBarras.Text == string.Empty)
                    {
                        mostrarMensaje("El Articulo no puede estar vacio.", Color.Red);
                        return false;
                    }
                }

                // Only null is refused here. Any negative value passes.
                if (ntxtCantidad.Value == null)
                {
                    mostrarMensaje("La cantidad no puede ser menor que 0.", Color.Red);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces AlmacenesCollection with the warehouses sorted by description. A successful
        /// response with no list leaves the previous collection in place, and a failure only shows
        /// the server message.
        /// </summary>
        private async Task RellenarAlmacenes()
        {
            using (new HUD("Cargando Almacenes, espere por favor..."))
            {
                var service = new StocksService();
                ResponseAlmacen respuestaAlmacen = await service.GetAlmacenes(string.Empty, false);

                if (respuestaAlmacen.IsSuccess)
                {
                    if (respuestaAlmacen.Almacenes != null)
                    {
                        // The intermediate collection is sorted into a second new collection, so
                        // the bound property is assigned once, already ordered.
                        var lAlmacenFinal = respuestaAlmacen.Almacenes.ToObservableCollection();
                        viewModel.AlmacenesCollection = lAlmacenFinal.OrderBy(x => x.DescAlmacen).ToObservableCollection();
                    }
                }
                else
                {
                    mostrarMensaje(respuestaAlmacen.Message, Color.Red);
                }
            }
        }
        /// <summary>
        /// Loads the locations for one warehouse, sorted by description. Unlike RellenarAlmacenes
        /// it shows no message on failure; it empties the collection so the caller's count check
        /// reports the problem.
        /// </summary>
        private async Task RellenarUbicaciones(string IDAlmacen)
        {

            using (new HUD("Cargando Ubicaciones, espere por favor..."))
            {
                var service = new StocksService();
                ResponseAlmacen respuestaUbicacion = await service.GetUbicacionesAlmacen(IDAlmacen, string.Empty, string.Empty);

                if (respuestaUbicacion.IsSuccess)
                {
                    if (respuestaUbicacion.Ubicaciones != null)
                    {
                        viewModel.UbicacionesCollection = respuestaUbicacion.Ubicaciones.OrderBy(x => x.DescUbicacion).ToObservableCollection();
                    }
                    else
                    {
                        // The existing collection is cleared in place rather than replaced, so a
                        // null list also removes locations left from an earlier warehouse.
                        viewModel.UbicacionesCollection.Clear();
                    }
                }
                else
                {
                    viewModel.UbicacionesCollection.Clear();
                }
            }
        }

        /// <summary>
        /// This runs as fire-and-forget. The banner is shown at full opacity, fades over 4000 ms,
        /// and then collapses to zero height. A message sent during a running fade changes the text
        /// and colour; the earlier fade is then cancelled and leaves the banner's height alone.
        /// </summary>
        private async void mostrarMensaje(string sMensaje, Color colorFondo)
        {
            lblMensaje.BackgroundColor = colorFondo;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            // The height is restored on every call because a completed earlier fade left it at 0.
            lblMensaje.HeightRequest = 100;
            lblMensaje.Text = sMensaje;
            // FadeTo yields true when the animation was cancelled, so the negation collapses the
            // banner only after a fade that ran to completion.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }
    }
}
