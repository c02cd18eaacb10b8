/*
 * Opens a page when a row of the submenu list is tapped. The tapped row's SubMenus data chooses
 * the target. A ready-made page object in PaginaItem is pushed as it is. Without one, the
 * NombrePagina string is looked up in a fixed list to build a new page titled with TituloPagina.
 * The page is pushed onto the current navigation stack.
 */
using TorvaRen.SYDALOR.Views.Administracion;
using TorvaRen.SYDALOR.Views.Compras;
using TorvaRen.SYDALOR.Views.Fabricacion;
using TorvaRen.SYDALOR.Views.Stocks;
using TorvaRen.SYDALOR.Views.Ventas;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubMenuPage : ContentPage
    {
        /// <summary>
        /// InitializeComponent builds the page from its XAML markup, compiled ahead of time because
        /// of the XamlCompilation attribute.
        /// </summary>
        public SubMenuPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handler for a tap on the Syncfusion list. As an async void event handler it returns at
        /// its first await, so the caller never waits for the navigation to finish.
        /// </summary>
        async void listViewMenu_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Only data rows navigate; taps on other list item kinds, such as headers or group
            // headers, do nothing.
            if (e.ItemType == ItemType.Record)
            {
                // This is a direct cast, so ItemData of any other type throws
                // InvalidCastException. Null ItemData would leave item null and fail on the next
                // line.
                var item = ((SubMenus)e.ItemData);

                // A prebuilt page takes priority, and the name is read only when it is absent.
                if (item.PaginaItem == null)
                {
                    // Keys are compared as exact, case-sensitive strings and need not match the
                    // class they open. For example, "PedidosVentaPage" opens PedidoVentaPage and
                    // "GestionTransferenciaPage" opens GestionTransferencia.
                    switch (item.NombrePagina)
                    {
                        case "InventarioPage":
                            // Every tap creates a fresh page instance whose Title is copied from
                            // the menu row.
                            await Navigation.PushAsync(new InventarioPage { Title = item.TituloPagina });
                            break;
                        case "InventarioCiegoPage":
                            await Navigation.PushAsync(new InventarioCiegoPage { Title = item.TituloPagina });
                            break;
                        case "AjustePage":
                            await Navigation.PushAsync(new AjustePage { Title = item.TituloPagina });
                            break;
                        case "TransferenciaAlmacenesPage":
                            await Navigation.PushAsync(new TransferenciaAlmacenesPage { Title = item.TituloPagina });
                            break;
                        case "ConsultaStockPage":
                            await Navigation.PushAsync(new ConsultaStockPage { Title = item.TituloPagina });
                            break;
                        case "ConsultaStockUbicacionPage":
                            await Navigation.PushAsync(new ConsultaStockUbicacionPage { Title = item.TituloPagina });
                            break;
                        case "BloqueoMatriculaPage":
                            await Navigation.PushAsync(new BloqueoMatriculaPage { Title = item.TituloPagina });
                            break;
                        case "DesbloqueoMatriculaPage":
                            await Navigation.PushAsync(new DesbloqueoMatriculaPage { Title = item.TituloPagina });
                            break;
                        case "VerMatriculaPage":
                            await Navigation.PushAsync(new VerMatriculaPage { Title = item.TituloPagina });
                            break;
                        case "CrearNuevaUbicacionPage":
                            await Navigation.PushAsync(new CrearNuevaUbicacionPage { Title = item.TituloPagina });
                            break;
                        case "RecepcionComprasPage":
                            await Navigation.PushAsync(new RecepcionComprasPage { Title = item.TituloPagina });
                            break;
                        case "PedidosVentaPage":
                            await Navigation.PushAsync(new PedidoVentaPage { Title = item.TituloPagina });
                            break;
                        case "ExpedicionesVentaPage":
                            await Navigation.PushAsync(new ExpedicionesVentaPage { Title = item.TituloPagina });
                            break;
                        case "OrdenesFabricacionPage":
                            await Navigation.PushAsync(new OrdenesFabricacionPage { Title = item.TituloPagina });
                            break;
                        case "OrdenesFabricacionDevMatePage":
                            await Navigation.PushAsync(new OrdenesFabricacionDevMatePage { Title = item.TituloPagina });
                            break;
                        case "NuevoUsuarioPage":
                            await Navigation.PushAsync(new NuevoUsuarioPage { Title = item.TituloPagina });
                            break;
                        case "ListadoUsuariosPage":
                            await Navigation.PushAsync(new ListadoUsuariosPage { Title = item.TituloPagina });
                            break;
                        case "GestionTransferenciaPage":
                            await Navigation.PushAsync(new GestionTransferencia { Title = item.TituloPagina });
                            break;
                        // Any name not listed, including a null NombrePagina, opens
                        // NoEncontradaPage, and that page gets no Title from the row.
                        default:
                            await Navigation.PushAsync(new NoEncontradaPage());
                            break;
                    }
                    // The return is needed so that control does not go on to push PaginaItem,
                    // which is null on this path.
                    return;
                }
                // The same stored page instance is pushed on every tap of this row, not a new one.
                await Navigation.PushAsync(item.PaginaItem);
            }
        }
    }
}
