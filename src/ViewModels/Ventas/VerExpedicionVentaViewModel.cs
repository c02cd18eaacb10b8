/*
 * Shows the PedidoVentaExpedicion rows bound to DataGridDatos and lets the user delete one.
 * Selecting a row asks for confirmation and calls
 * VentasService.SetEliminarLineasExpedicionTerminal with its IDRegistro. On success it reloads the
 * rows of the same IDPedido from GetLineasExpedidasTerminal into the same collection instance.
 * Exceptions during the reload are reported to App Center Crashes without an alert.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Ventas;
using TorvaRen.SYDALOR.Services;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource.Extensions;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Collections.ObjectModel;

namespace TorvaRen.SYDALOR.ViewModels.Ventas
{
    public class VerExpedicionVentaViewModel : BaseViewModel
    {

        ObservableCollection<PedidoVentaExpedicion> dataGridDatos;
        public ObservableCollection<PedidoVentaExpedicion> DataGridDatos
        {
            get
            {
                return dataGridDatos;
            }
            set
            {
                dataGridDatos = value;
                OnPropertyChanged("DataGridDatos");
            }

        }

        public VerExpedicionVentaViewModel() : base() {
            dataGridDatos = new ObservableCollection<PedidoVentaExpedicion>();
            ItemSelectedCommand = new Command(ItemSelected);
        }

        public Command ItemSelectedCommand { get; set; }



        /// <summary>
        /// Any item not exactly of type PedidoVentaExpedicion, or a NO answer, leaves the grid
        /// untouched; a failed delete response is dropped without a message.
        /// </summary>
        private async void ItemSelected(object selectedItem) {
            if (selectedItem.GetType() == typeof(PedidoVentaExpedicion)) {
                var result = await Application.Current.MainPage.DisplayAlert("Confirmacion", "Se va a eliminar la linea seleccionada. ¿Desea continuar?", "SI", "NO");
                if (result) {
                    PedidoVentaExpedicion item = (PedidoVentaExpedicion)selectedItem;
                    VentasService vs = new VentasService();
                    var response = await vs.SetEliminarLineasExpedicionTerminal(item.IDRegistro);
                    if (response.IsSuccess) {
                        try {
                            // The HUD object is disposed when the block ends, including when an
                            // exception leaves it.
                            using (new HUD("Refrescando información, espere por favor..."))
                            {
                                // Refilled in place rather than replaced, so the grid sees the
                                // change through the collection's own notices with no property
                                // notice; it stays empty if the reload fails or returns null.
                                dataGridDatos.Clear();
                                var respuestaLineas = await vs.GetLineasExpedidasTerminal(item.IDPedido);
                                if (respuestaLineas.IsSuccess) {
                                    if (respuestaLineas.Registros != null) {
                                        if (respuestaLineas.Registros.Count > 0) {
                                            // The second OrderBy re-sorts by IDArticulo alone, and
                                            // stable sorting keeps IDPedido order among equal
                                            // articles: (P2,A1),(P1,A1),(P1,A0) becomes
                                            // (P1,A0),(P1,A1),(P2,A1).
                                            var orderedList = respuestaLineas.Registros.OrderBy(x => x.IDPedido).OrderBy(x => x.IDArticulo).ToObservableCollection();
                                            for (int i = 0; i < orderedList.Count; i++) {
                                                dataGridDatos.Add(orderedList[i]);
                                            }
                                            SinRegistros = false;
                                        } else
                                            SinRegistros = true;

                                    }
                                } else
                                    SinRegistros = true;

                            }

                        } catch (Exception ex) {
                            Crashes.TrackError(ex);
                        }
                    }
                }

            }
        }

    }
}
