/*
 * Shows the pending inventory lines of one warehouse in a data grid and lets the user delete a
 * line. The caller sets IDAlmacen and DescAlmacen before the page appears. OnAppearing and the
 * refresh toolbar item both reload through RellenarRegistrosInventariosPendientes, which queries
 * StocksService and puts the rows into the view model. A long press on a row toggles a one-button
 * context menu, and the press handler and the delete handler share iIDRegistro and
 * isContextMenuDisplayed.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Data.Extensions;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.AppCenter.Crashes;
using Syncfusion.SfComboBox.XForms;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventarioDetallePage : ContentPage
    {
        /// <summary>
        /// Warehouse whose pending lines are loaded; passed unchanged to
        /// GetLineasInventarioPendientes on every reload.
        /// </summary>
        public string IDAlmacen = string.Empty;
        public string DescAlmacen;

        StackLayout contextMenu;
        Button deleteButton;
        /// <summary>
        /// Lets a long press toggle the menu, so it is never added to relativeLayout twice.
        /// </summary>
        bool isContextMenuDisplayed = false;

        /// <summary>
        /// ID of the last long-pressed row; 0 means no row is selected, and deletion is skipped
        /// unless it is above 0.
        /// </summary>
        int iIDRegistro = 0;

        public InventarioDetallePage()
        {
            InitializeComponent();

            // The reload code casts BindingContext back to InventarioViewModel, so a binding
            // context of any other type would throw there.
            this.BindingContext =  new InventarioViewModel();

            SetToolBarItems();

            // The menu is built once here and is later only added to and removed from the layout.
            CreateContextMenu();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                lblDescAlmacen.Text = "ALMACEN: " + DescAlmacen;

                // Reloads every time the page appears, including when the user returns from
                // another page. Errors are sent to App Center and shown in red.
                await RellenarRegistrosInventariosPendientes();  
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                mostrarMensaje("ERROR: " + e.Message, Color.Red);
            }
        }

        private void SetToolBarItems()
        {
            // Clearing first leaves the refresh button as the only toolbar item.
            ToolbarItems.Clear();
            ToolbarItems.Add(GetRefreshDetalleInventarioToolBarItem());
        }


        private ToolbarItem GetRefreshDetalleInventarioToolBarItem()
        {
            ToolbarItem refreshDetalleInventarioToolBarItem = new ToolbarItem()
            {
                Text = "Actualizar",
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "\uf450"
                },
            };

            refreshDetalleInventarioToolBarItem.Clicked += RefreshDetalleInventarioToolBarItem_Clicked;

            return refreshDetalleInventarioToolBarItem;
        }




        private async void RefreshDetalleInventarioToolBarItem_Clicked(object sender, EventArgs e)
        {
             await RellenarRegistrosInventariosPendientes();
        }

        private async Task RellenarRegistrosInventariosPendientes()
        {
            // Disposing the HUD at the end of the using block removes it on both return paths.
            using (new HUD($"Cargando Registros, espere por favor..."))
            {
                var viewModel = (InventarioViewModel)BindingContext;

                var _apiService = new StocksService();

                Helpers.ResponseInventario responseInventarioPendiente = await _apiService.GetLineasInventarioPendientes(
                    IDAlmacen);

                if (responseInventarioPendiente.IsSuccess)
                {
                    // If a successful response carries no rows, the grid keeps showing the
                    // previous collection.
                    if (responseInventarioPendiente.Registros != null)
                    {
                        var oInventarioPendiente = responseInventarioPendiente.Registros.ToObservableCollection();

                        viewModel.DetalleInventarioPendiente = oInventarioPendiente;
                    }

                    return;
                }
                else
                {
                    // A failed request empties the grid as well as showing the server message.
                    viewModel.DetalleInventarioPendiente = null;
                    mostrarMensaje(responseInventarioPendiente.Message, Color.Red);
                    return;
                }
            }
        }


        /// <summary>
        /// Callers don't await this. The label appears at full opacity and 100 high, then fades
        /// over 4000 ms. FadeTo yields true when a newer fade cancels it, so the height collapses
        /// to 0 only after an uninterrupted fade.
        /// </summary>
        private async void mostrarMensaje(string sMensaje, Color colorFondo)
        {
            lblMensaje.BackgroundColor = colorFondo;
            lblMensaje.TextColor = Color.White;

            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;
            lblMensaje.Text = sMensaje;

            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }

        private void dataGridDetalle_GridLongPressed(object sender, GridLongPressedEventArgs e)
        {
            // If context menu not displayed, add it to layout and show it     
            if (!isContextMenuDisplayed)
            {
                // A press that gives no row data resets the selection and opens no menu.
                var lineaPulsada = (Inventario)e.RowData;
                if (lineaPulsada != null)
                {
                    iIDRegistro = lineaPulsada.IDRegistro;

                    relativeLayout.Children.Add(contextMenu);
                    isContextMenuDisplayed = true;
                }
                else
                {
                    iIDRegistro = 0;
                }

            }
            else
            {
                // If context menu is displayed, remove it from the layout and set IsContextMenuDisplayed to "false"
                relativeLayout.Children.Remove(contextMenu);
                // Closing the menu here keeps iIDRegistro, so the last selected ID stays set.
                isContextMenuDisplayed = false;
            }
          
        }

        public void CreateContextMenu()
        {
            //-- StackLayout
            contextMenu = new StackLayout();

            //-- Button 1
            deleteButton = new Button();
            deleteButton.Text = "Eliminar";
            deleteButton.BackgroundColor = Color.Black;
            deleteButton.TextColor = Color.White;
            deleteButton.Clicked += DeleteButton_Clicked;

            contextMenu.Children.Add(deleteButton);

        }

        private async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            // With no selected row the method only closes the menu, at the end.
            if (iIDRegistro > 0)
            {
                bool answer = await this.DisplayAlert("Confirmación", "¿Desea eliminar el registro con ID " + iIDRegistro + "?", "Si", "No");

                if (answer == true)
                {
                    using (new HUD($"Eliminando Registro, espere por favor..."))
                    {

                        var _apiService = new StocksService();

                        // On success the list is reloaded inside this using block, so the reload's
                        // own HUD opens while the deletion HUD is still active.
                        Helpers.Response responseInventario= await _apiService.SetEliminarRegistroInventario(iIDRegistro);

                        if (responseInventario.IsSuccess)
                        {
                            mostrarMensaje(responseInventario.Message, Color.Green);

                            await RellenarRegistrosInventariosPendientes();
                        }
                        else
                        {
                            mostrarMensaje(responseInventario.Message, Color.Red);
                        }
                    
                        // Reset after either outcome, so tapping Eliminar again needs a new long
                        // press first.
                        iIDRegistro = 0;
                    }
                }

            }

            // Runs on every path (cancel, no ID, success or failure), so the menu always closes
            // after a tap.
            relativeLayout.Children.Remove(contextMenu);
            isContextMenuDisplayed = false;
        }

    }
}
