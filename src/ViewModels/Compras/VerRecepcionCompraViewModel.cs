/*
 * Backs a grid of received purchase-order lines where selecting a line offers to delete it.
 * ItemSelectedCommand passes the selected item to ItemSelected. ItemSelected asks for confirmation
 * and deletes the line through ComprasService by its IDRegistro. On success it reloads all
 * received lines into DataGridDatos while a HUD message is shown. SinRegistros, inherited from
 * BaseViewModel, tells the view whether the reloaded grid is empty.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Compras;
using TorvaRen.SYDALOR.Services;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.ViewModels.Compras
{
    public class VerRecepcionCompraViewModel : BaseViewModel
    {
        public VerRecepcionCompraViewModel()
        {
            dataGridDatos = new System.Collections.ObjectModel.ObservableCollection<PedidoCompraRecepcion>();
            ItemSelectedCommand = new Command(ItemSelected);
        }

        private System.Collections.ObjectModel.ObservableCollection<PedidoCompraRecepcion> dataGridDatos;
        public System.Collections.ObjectModel.ObservableCollection<PedidoCompraRecepcion> DataGridDatos
        {
            get { return dataGridDatos; }
            set
            {
                dataGridDatos = value;
                OnPropertyChanged(nameof(DataGridDatos));
            }
        }

        public Command ItemSelectedCommand { get; set; }

        private async void ItemSelected(object selectedItem)
        {
            // Acts only when the item's runtime type is exactly PedidoCompraRecepcion; other
            // types, including derived ones, are ignored.
            if (selectedItem.GetType() == typeof(PedidoCompraRecepcion))
            {
                bool confirmado = await Application.Current.MainPage.DisplayAlert("Confirmacion", "Se va a eliminar la linea seleccionada. ¿Desea continuar?", "SI", "NO");
                if (confirmado)
                {
                    var lineaRecepcion = (PedidoCompraRecepcion)selectedItem;
                    var compraserv = new ComprasService();
                    var response = await compraserv.SetEliminarLineasRecepcionTerminal(lineaRecepcion.IDRegistro);
                    // If the deletion response is not a success, the method ends without reloading
                    // or showing a message.
                    if (response.IsSuccess)
                    {
                        try
                        {
                            // The using block disposes the HUD on every exit, including the early
                            // return after a successful load.
                            using (var service = new TorvaRen.SYDALOR.Interfaces.HUD("Refrescando información, espere por favor..."))
                            {
                                // Empties the current collection in place so the grid shows no
                                // rows while the reload runs.
                                dataGridDatos?.Clear();
                                var respuestaLineas = await compraserv.GetLineasRecepcionadasCompraTerminal();
                                if (respuestaLineas.IsSuccess)
                                {
                                    // A null Registros leaves SinRegistros as it was.
                                    if (respuestaLineas.Registros != null)
                                    {
                                        if (respuestaLineas.Registros.Count > 0)
                                        {
                                            // The second OrderBy re-sorts the whole list by
                                            // IDArticulo, and because it is stable it keeps
                                            // IDPedido order among equal articles. For example,
                                            // (P2,A1),(P1,A2),(P1,A1) ends as
                                            // (P1,A1),(P2,A1),(P1,A2).
                                            DataGridDatos = respuestaLineas.Registros.OrderBy(x => (x.IDPedido)).
                                                    OrderBy(x => (x.IDArticulo)).ToObservableCollection();
                                            SinRegistros = false;
                                            return;
                                        }
                                        SinRegistros = true;
                                    }
                                }
                                else
                                {
                                    SinRegistros = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors during the reload are only reported to App Center Crashes;
                            // the user sees no alert.
                            Crashes.TrackError(ex, null);
                        }
                    }
                }
            }
        }
    }
}
