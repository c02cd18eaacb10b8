/*
 * Builds the side menu page. It shows the session user's details, the device identifier, the app
 * and API versions and the API endpoint, then fills the menu list and passes each tap to the
 * owning RootPage. A MessagingCenter message keeps the API version label current. All setup runs
 * in the constructor, and InitializeComponent must come first because the labels and the list it
 * touches are created from the XAML.
 */
using System;
using System.Collections.Generic;
using TorvaRen.SYDALOR.Models;
using Configuracion = TorvaRen.SYDALOR.Helpers.Configuracion;
using TorvaRen.SYDALOR.ViewModels;
using TorvaRen.SYDALOR.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.Interfaces;

namespace TorvaRen.SYDALOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Owning root page; every menu tap is forwarded to its NavigateAsync.
        /// </summary>
        RootPage root;
        DataService _dataService;
        public MenuPage(RootPage root)
        {
            this.root = root;
            InitializeComponent();
 
            // The view model carries the page title and a platform-specific path for the menu
            // icon.
            BindingContext = new BaseViewModel(this.Navigation)
            {
                Title = "ZENBETIA SYDALOR",
                Icon = Utils.GetRutaIconPlataforma("ic_action_menu.png")
            };

            _dataService = new DataService();
            var usuarioSesion = _dataService.First<User>();
            lblNombreCompleto.Text = usuarioSesion.NombreUsuario;
            lblGrupo.Text = usuarioSesion.DescGrupo;
            lblUltLogin.Text = "Ult. Login: " + usuarioSesion.UltimoLogin;

            lblIdenDispositivo.Text = Utils.GetIdentDispositivo().ToString();
            lblVersion.Text = DependencyService.Get<IVersion>().VersionApp;
            
            lblURLApi.Text = new Configuracion().URLServicioAPI();
            lblVersionApi.Text = "API v." + new Configuracion().VersionServicioAPI();
            // Any sender may post this message. The payload is read with "as string", so a
            // non-string payload leaves the label reading "API v. " with nothing after it.
            MessagingCenter.Subscribe<Object, Object>(this, "lblVersionApiChanged", (sender, args) =>
            {
                lblVersionApi.Text = "API v. " + (args as string);
            });

            // Dashboard is always first, and Ajustes, Sincronizar and Salir are always last. The
            // five entries between them are added only when Utils.GetPantallaDisponible allows
            // their code with argument 1, so the list holds four to nine items; for example,
            // allowing only STK gives five.
            var masterPageItems = new List<HomeMenuItem>();
            masterPageItems.Add(new HomeMenuItem { Title = "Dashboard", MenuType = MenuType.Dashboard, Icon = "\uF56E" });
            if (Utils.GetPantallaDisponible("STK", 1)) masterPageItems.Add(new HomeMenuItem { Title = Utils.GetDescPantallaDisponible("STK"), MenuType = MenuType.Stock, Icon = "ﾻ" });
            if (Utils.GetPantallaDisponible("COM", 1)) masterPageItems.Add(new HomeMenuItem { Title = Utils.GetDescPantallaDisponible("COM"), MenuType = MenuType.Compras, Icon = "\uF110" });
            if (Utils.GetPantallaDisponible("VEN", 1)) masterPageItems.Add(new HomeMenuItem { Title = Utils.GetDescPantallaDisponible("VEN"), MenuType = MenuType.Ventas, Icon = "Ｙ" });
            if (Utils.GetPantallaDisponible("FAB", 1)) masterPageItems.Add(new HomeMenuItem { Title = Utils.GetDescPantallaDisponible("FAB"), MenuType = MenuType.Fabricacion, Icon = "\uF20F" });
            if (Utils.GetPantallaDisponible("ADM", 1)) masterPageItems.Add(new HomeMenuItem { Title = Utils.GetDescPantallaDisponible("ADM"), MenuType = MenuType.Administrador, Icon = "\uF18D" });
            masterPageItems.Add(new HomeMenuItem { Title = "Ajustes", MenuType = MenuType.Ajustes, Icon = "\uF493" });
            masterPageItems.Add(new HomeMenuItem { Title = "Sincronizar", MenuType = MenuType.Sincronizar, Icon = "\uF246" });
            masterPageItems.Add(new HomeMenuItem { Title = "Salir", MenuType = MenuType.Logout, Icon = "\uF206" });
            ListViewMenu.ItemsSource = masterPageItems;

            ListViewMenu.ItemTapped += async (sender, e) =>
            {
                // A tap while nothing is selected is ignored. Otherwise the tapped item's MenuType
                // chooses the destination.
                if (ListViewMenu.SelectedItem == null)
                    return;

                await this.root.NavigateAsync(((HomeMenuItem)e.Item).MenuType);
            };
        }
    }
}
