/*
 * Shows a sales order's lines page whose PedidoVentaViewModel comes from the BindingContext set in
 * XAML. Each appearance and each click of the one refresh toolbar button re-reads that context and
 * runs its line-loading command.
 */
using System;
using TorvaRen.SYDALOR.ViewModels.Ventas;
using Syncfusion.XForms.ComboBox;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Ventas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PedidoVentaDetallePage : ContentPage
    {
        PedidoVentaViewModel viewModel;

        public PedidoVentaDetallePage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which sets the BindingContext; any other context
            // type makes this cast throw.
            viewModel = (PedidoVentaViewModel)BindingContext;

            SetToolBarItems();
        }

        void SetToolBarItems()
        {
            // Clearing first leaves the refresh button as the only toolbar item.
            ToolbarItems.Clear();
            ToolbarItems.Add(GetRefreshToolBarItem());
        }

        ToolbarItem GetRefreshToolBarItem()
        {
            var tbi = new ToolbarItem
            {
                Text = "Actualizar",
                IconImageSource = new FontImageSource

                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Xamarin.Forms.Color.White,
                    Glyph = "\uf450"
                },
               
            };
            tbi.Clicked += RefreshToolBarItem_Clicked;
            return tbi;
        }

        void RefreshToolBarItem_Clicked(object sender, EventArgs e)
        {
            // Re-reading the BindingContext picks up a view model replaced after construction.
            viewModel = (PedidoVentaViewModel)BindingContext;
            viewModel.LoadLineasItemsCommand.Execute(null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning to the page reloads the lines.
            viewModel = (PedidoVentaViewModel)BindingContext;
            viewModel.LoadLineasItemsCommand.Execute(null);


        }
    }
}
