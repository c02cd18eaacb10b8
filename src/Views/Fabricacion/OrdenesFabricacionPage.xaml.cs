/*
 * Shows manufacturing orders from an OrdenFabricacionViewModel in a Syncfusion list view and lets
 * the user reload, filter, search and open them. The constructor sets the view model as the
 * binding context and builds the toolbar. When the global parameter "IBOFAGRUMT" equals "1", an
 * extra Aceptar button is added that joins the selected order IDs into a comma-separated string
 * and opens a grouped materials page. Both page appearance and the refresh button reload the list
 * through LoadItemsCommand. Double-tapping a record opens a tabbed page whose three child pages
 * each get their own view model built from the same order.
 */
using System;
using TorvaRen.SYDALOR.ViewModels.Fabricacion;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using TorvaRen.SYDALOR.Models.Fabricacion;
using TorvaRen.SYDALOR.Interfaces;
using Syncfusion.ListView.XForms;
using TorvaRen.SYDALOR.Helpers;

namespace TorvaRen.SYDALOR.Views.Fabricacion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdenesFabricacionPage
    {
        /// <summary>
        /// Cached view model, re-read from BindingContext before each reload and handed to the
        /// filter page, so filtering acts on the same instance this page displays.
        /// </summary>
        OrdenFabricacionViewModel viewModel;
        /// <summary>
        /// The last SearchBar that raised a text change; it stays null until the first keystroke,
        /// and while null FilterOrdenes lets every item through.
        /// </summary>
        SearchBar searchBar;

        public OrdenesFabricacionPage()
        {
            InitializeComponent();

            BindingContext = new OrdenFabricacionViewModel();

            // The filter page receives this reference.
            viewModel = (OrdenFabricacionViewModel)BindingContext;

            SetToolBarItems();

            // For any value other than "1", selection becomes SingleDeselect: one order at a time,
            // and tapping it again clears it. The Aceptar button is also absent in that case.
            if (Utils.GetValorParametroGlobal("IBOFAGRUMT") != "1")
                listView.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.SingleDeselect;
        }

        void SetToolBarItems()
        {
            // Clearing first means a repeated call rebuilds the toolbar instead of appending
            // duplicate buttons.
            ToolbarItems.Clear();
            ToolbarItems.Add(GetRefreshToolBarItem());
            ToolbarItems.Add(GetFilterToolBarItem());


            if (Utils.GetValorParametroGlobal("IBOFAGRUMT") == "1")
                ToolbarItems.Add(GetAceptarToolBarItem());
        }
        ToolbarItem GetRefreshToolBarItem()
        {
            var RefreshToolBarItem = new ToolbarItem()
            {
                Text = "Actualizar",
                IconImageSource = new FontImageSource()
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "\uF450",
                }
            };

            RefreshToolBarItem.Clicked += RefreshToolBarItem_Clicked;

            return RefreshToolBarItem;

        }
        private void RefreshToolBarItem_Clicked(object sender, EventArgs e)
        {
            // The no-records panel is hidden before each reload. Nothing in this page sets it
            // visible again.
            stkSinRegistros.IsVisible = false;
            viewModel = (OrdenFabricacionViewModel)BindingContext;
            viewModel.LoadItemsCommand.Execute(null);
        }

        ToolbarItem GetFilterToolBarItem()
        {
            var FilterToolBarItem = new ToolbarItem()
            {
                Text = "Filtro",
                IconImageSource = new FontImageSource()
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "\uF232",

                }
            };

            FilterToolBarItem.Clicked += FiltroToolBarItem_Clicked;
            return FilterToolBarItem;
        }
        /// <summary>
        /// Async void handler, so the exception is caught here and sent to App Center. Without the
        /// catch it would escape to the UI thread.
        /// </summary>
        private async void FiltroToolBarItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The filter page is shown modally. Changes it makes through the shared view model
                // are reloaded by OnAppearing when this page reappears.
                FiltroOrdenesFabricacionPage FiltroPagina = new FiltroOrdenesFabricacionPage(viewModel);

                await Navigation.PushModalAsync(FiltroPagina);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        ToolbarItem GetAceptarToolBarItem()
        {
            var AceptarToolBarItem = new ToolbarItem()
            {
                Text = "Aceptar",
                IconImageSource = new FontImageSource()
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "\uF12C",
                }
            };

            AceptarToolBarItem.Clicked += AceptarToolBarItem_Clicked;

            return AceptarToolBarItem;

        }
        private async void AceptarToolBarItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only populated with several items when multi-selection is active, which depends
                // on the "IBOFAGRUMT" branch in the constructor.
                var misOrdenes = listView.SelectedItems;

                // With nothing selected, an information alert is shown instead of navigating.
                if (misOrdenes.Count > 0)
                {
                    string filtro = string.Empty;
                    bool primerRegistro = true;

                    // The first-record flag avoids a leading comma. For example, selected IDs 12,
                    // 15 and 20 produce "12,15,20".
                    foreach (OrdenFabricacion item in misOrdenes)
                    {
                        if (primerRegistro)
                        {
                            filtro += item.IDOrden.ToString();
                            primerRegistro = false;
                        }
                        else
                            filtro += "," + item.IDOrden.ToString();
                    }

                    if (filtro != string.Empty)
                    {
                        // A fresh grouped-materials view model is built from the ID list on every
                        // press. It shares this page's Navigation so it can push further pages
                        // onto the same stack.
                        OrdenFabricacionMaterialesMultiplesPage Pagina = new OrdenFabricacionMaterialesMultiplesPage()
                        {
                            BindingContext = new OrdenFabricacionMaterialesMultipleViewModel(filtro)
                            {
                                Navigation = this.Navigation
                            },
                            Title = "Materiales Agrupados"
                        };
                        await Navigation.PushAsync(Pagina);
                    }
                }
                else
                    await Application.Current.MainPage.DisplayAlert("Información", "No se han seleccionado ordenes", "OK");
            }
            catch (Exception ex)
            {
                // The error is logged to App Center and its message is shown to the user.
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Opps!! Error", ex.Message, "OK");
            }
        }

        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            // The sender is stored so FilterOrdenes can read its current text on later calls.
            this.searchBar = sender as SearchBar;
            if (listView.DataSource != null)
            {
                // The predicate is reassigned on each change, and RefreshFilter re-evaluates every
                // item against the new text.
                listView.DataSource.Filter = this.FilterOrdenes;
                listView.DataSource.RefreshFilter();
            }
        }

        /// <summary>
        /// Case-insensitive substring match on order number, article description or article ID. For
        /// example, "ab" matches NOrden "AB-001". Empty text matches every item, because
        /// Contains("") is true.
        /// </summary>
        private bool FilterOrdenes(object obj)
        {
            if (searchBar == null) return true;
            if (searchBar.Text == null) return true;

            var orden = obj as OrdenFabricacion;

            if (orden.NOrden.ToLower().Contains(searchBar.Text.ToLower()) ||
                orden.DescArticulo.ToLower().Contains(searchBar.Text.ToLower()) ||
                orden.IDArticulo.ToLower().Contains(searchBar.Text.ToLower())
                )
                return true;

            return false;

        }
        /// <summary>
        /// Runs on every appearance, including return from the filter modal or the detail tabs, so
        /// the list is reloaded each time.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            stkSinRegistros.IsVisible = false;
            viewModel = (OrdenFabricacionViewModel)BindingContext;
            viewModel.LoadItemsCommand.Execute(null);
        }
        private async void listView_ItemDoubleTapped(object sender, ItemDoubleTappedEventArgs e)
        {
            try
            {
                // Only data records open the detail view. Double taps on other list item types are
                // ignored.
                if (e.ItemType == ItemType.Record)
                {
                    Models.Fabricacion.OrdenFabricacion orden = (Models.Fabricacion.OrdenFabricacion)e.ItemData;

                    // The HUD stays visible until the using block ends, which is after PushAsync
                    // completes.
                    using (new HUD("Cargando Orden de Fabricacion..."))
                    {

                        TabbedPage Pagina = new TabbedPage()
                        {
                            Title = "Detalle Orden Fabricacion",
                        };

                        // Each child page gets its own view model built from the same order and
                        // shares this page's Navigation.
                        OrdenFabricacionDetallePage DetallePagina = new OrdenFabricacionDetallePage()
                        {
                            BindingContext = new OrdenFabricacionViewModel(orden)
                            {
                                Navigation = this.Navigation
                            },
                            Title = "Detalles",
                        };

                        OrdenFabricacionMaterialesPage MaterialesPagina = new OrdenFabricacionMaterialesPage()
                        {
                            BindingContext = new OrdenFabricacionMaterialesViewModel(orden)
                            {
                                Navigation = this.Navigation
                            },
                            Title = "Materiales",
                        };

                        OrdenFabricacionOperacionesPage OperacionesPagina = new OrdenFabricacionOperacionesPage()
                        {
                            BindingContext = new OrdenFabricacionOperacionesViewModel(orden)
                            {
                                Navigation = this.Navigation
                            },
                            Title = "Operaciones",
                        };

                        // Tabs appear in the order added: Detalles, Materiales, Operaciones.
                        Pagina.Children.Add(DetallePagina);
                        Pagina.Children.Add(MaterialesPagina);
                        Pagina.Children.Add(OperacionesPagina);

                        await Navigation.PushAsync(Pagina);
                    }


                }
            }
            catch (Exception ex)
            {

                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Opps!! Error", ex.Message, "OK");

            }
        }


    }
}
