/*
 * Fills the page's listView through a UsuariosViewModel set as the binding context, running its
 * LoadItemsCommand in two cases: when the page appears with an empty list, and when the toolbar
 * refresh item is clicked. Before each use, the viewModel field is read again from BindingContext,
 * so the command always comes from the current binding context.
 */
namespace TorvaRen.SYDALOR.Views.Administracion
{
    using TorvaRen.SYDALOR.ViewModels.Administracion;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListadoUsuariosPage : ContentPage
    {
        UsuariosViewModel viewModel;

        public ListadoUsuariosPage()
        {
            this.InitializeComponent();
            this.BindingContext = new UsuariosViewModel();
            viewModel = (UsuariosViewModel)this.BindingContext;
            SetToolBarItems();
        }

        private void SetToolBarItems()
        {
            // Clearing first leaves the refresh item as the only toolbar entry, whatever was there
            // before.
            this.ToolbarItems.Clear();
            this.ToolbarItems.Add(GetRefreshToolBarItem());
        }

        private ToolbarItem GetRefreshToolBarItem()
        {
            // The font resource is cast to OnPlatform<string>, so a resource of any other type
            // makes this cast throw.
            ToolbarItem toolbarItem = new ToolbarItem
            {
                Text = "Actualizar",
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "\uF450",
                }
            };
            toolbarItem.Clicked += RefreshToolBarItem_Clicked;

            return toolbarItem;
        }

        private void RefreshToolBarItem_Clicked(object sender, EventArgs e)
        {
            viewModel = (UsuariosViewModel)this.BindingContext;
            viewModel.LoadItemsCommand.Execute(null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            viewModel = (UsuariosViewModel)this.BindingContext;

            // A load starts only when the list is empty, so coming back to a page that already has
            // items keeps them; reloading then depends on the refresh item.
            if (this.listView.DataSource.Items.Count == 0)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
        }
    }
}
