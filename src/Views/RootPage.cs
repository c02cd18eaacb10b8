/*
 * Hosts the app's side menu and detail area, and switches the detail to a page built for the
 * chosen menu entry. NavigateAsync is the single path for this: it rebuilds the chosen page,
 * refuses most entries until a company is selected, and for Logout wipes stored user data and
 * replaces the whole app with a login page. The Pages dictionary holds the latest page for each
 * entry, and the constructor starts on the dashboard.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Views
{
    public class RootPage : MasterDetailPage
    {
        #region Properties

        /// <summary>
        /// Latest navigation page per menu entry; entries are replaced, not reused, on each
        /// NavigateAsync call.
        /// </summary>
        Dictionary<MenuType, NavigationPage> Pages { get; set; }

        #endregion

        #region Constructors

        public RootPage()
        {
            Pages = new Dictionary<MenuType, NavigationPage>();
            Master = new MenuPage(this); 
            MasterBehavior = MasterBehavior.Popover;

            BindingContext = new BaseViewModel(Navigation) { Title = "ZENBETIA SYDALOR", Icon = AppResOld.logo_sgadrawer__36px };

            // Not awaited; the dashboard branch runs its SetDetailIfNull synchronously, so Detail
            // is already set when the constructor returns.
            NavigateAsync(MenuType.Dashboard);
       }

        #endregion

        #region Methods

        /// <summary>
        /// Assigns only the first page ever built, so a Detail exists even before the final
        /// assignment in NavigateAsync; later calls leave Detail untouched here.
        /// </summary>
        void SetDetailIfNull(Page page)
        {
            if (Detail == null && page != null)
            {
                Detail = page;
            }
        }

        public async Task NavigateAsync(MenuType id)
        {
            // Dropping any stored page means every call builds a fresh page, so the check below
            // always passes and an earlier instance is never shown again.
            if (Pages.ContainsKey(id))
                Pages.Remove(id);

            if (!Pages.ContainsKey(id))
            {
                // Every entry but Logout and Dashboard needs a selected company; otherwise the
                // user is warned and sent to Dashboard, which is exempt, so the recursion ends
                // after one level.
                if (id != MenuType.Logout && id != MenuType.Dashboard && !Helpers.Utils.GetTieneEmpresaSeleccionada())
                {
                    await App.Current.MainPage.DisplayAlert(AppRes.Warning, "No se ha seleccionado Empresa", "OK");
                    await NavigateAsync(MenuType.Dashboard);
                    return;
                }

                switch (id)
                {
                    case MenuType.Dashboard:
                        var ndashboardPage = new AppNavigationPage(new DashboardPage() { Title = AppRes.Dashboard, IconImageSource = AppResOld.ic_dashboard });
                        SetDetailIfNull(ndashboardPage);
                        Pages.Add(id, ndashboardPage);
                        break;
                    case MenuType.Stock:
                        var nSubPageStock = new AppNavigationPage(new SubMenuPage() { BindingContext = new SubMenuViewModel(SubMenuViewModel.SubMenuType.Stock), Title = "Stock", IconImageSource = AppResOld.ic_inventory_2 });
                        SetDetailIfNull(nSubPageStock);
                        Pages.Add(id, nSubPageStock);
                        break;
                    case MenuType.Compras:
                        var nSubPageCompras = new AppNavigationPage(new SubMenuPage() { BindingContext = new SubMenuViewModel(SubMenuViewModel.SubMenuType.Compras), Title = "Compras", IconImageSource = AppResOld.ic_local_mall });
                        SetDetailIfNull(nSubPageCompras);
                        Pages.Add(id, nSubPageCompras);
                        break;
                    case MenuType.Ventas:
                        var nSubPageVta = new AppNavigationPage(new SubMenuPage() { BindingContext = new SubMenuViewModel(SubMenuViewModel.SubMenuType.Ventas), Title = "Ventas", IconImageSource = AppResOld.ic_monetization_on });
                        SetDetailIfNull(nSubPageVta);
                        Pages.Add(id, nSubPageVta);
                        break;
                    case MenuType.Fabricacion:
                        var nSubPageFab = new AppNavigationPage(new SubMenuPage() { BindingContext = new SubMenuViewModel(SubMenuViewModel.SubMenuType.Fabricacion), Title = "Fabricacion", IconImageSource = AppResOld.ig_factory });
                        SetDetailIfNull(nSubPageFab);
                        Pages.Add(id, nSubPageFab);
                        break;
                    case MenuType.Administrador:
                        var nSubPageAdmin = new AppNavigationPage(new SubMenuPage() { BindingContext = new SubMenuViewModel(SubMenuViewModel.SubMenuType.Administrador), Title = "Administrador", IconImageSource = AppResOld.ic_local_atm });
                        SetDetailIfNull(nSubPageAdmin);
                        Pages.Add(id, nSubPageAdmin);
                        break;
                    case MenuType.Ajustes:
                        var npageajustes = new AppNavigationPage(new AjustesPage() { BindingContext = new AjustesViewModel() { Navigation = Navigation }, Title = "Ajustes", IconImageSource = AppResOld.ic_settings });
                        SetDetailIfNull(npageajustes);
                        Pages.Add(id, npageajustes);
                        break; ;
                    case MenuType.Sincronizar:
                        var npagesincro = new AppNavigationPage(new SincronizarPage() { BindingContext = new SincronizarViewModel() { Navigation = Navigation }, Title = "Sincronizar", IconImageSource = AppResOld.ic_sincro, });
                        SetDetailIfNull(npagesincro);
                        Pages.Add(id, npagesincro);
                       break;
                    // Logout returns before the Detail assignment, because the main page is
                    // replaced entirely.
                    case MenuType.Logout:
                        Logout();
                        return;
                }
            }

            // Reached with no entry for an id the switch does not handle, for example a MenuType
            // value without a case.
            if (!Pages.ContainsKey(id))
                return;

            var newPage = Pages[id];

            if (newPage == null)
                return;

            // On UWP the outgoing detail stack is popped to its root before being swapped out;
            // Detail is non-null here whenever SetDetailIfNull has just assigned it.
            if (Detail != null && Device.RuntimePlatform == Device.UWP)
                await Detail.Navigation.PopToRootAsync();

            Detail = newPage;

            // Phones close the popover menu after a choice; tablets leave IsPresented as it is.
            if (Device.Idiom != TargetIdiom.Tablet)
                IsPresented = false;
        }

        private void Logout()
        {
            // The progress indicator lives only while the three tables are cleared, and it is
            // disposed before the login page replaces the app's main page.
            using (new HUD("Desvinculando dispositivo, espere por favor..."))
            {
                var service = new DataService();

                service.DeleteAll<ParametrosGlobales>();
                service.DeleteAll<User>();
                service.DeleteAll<UserEmpresas>();
            }
            App.CurrentApp.MainPage = new LoginPage();
        }
        #endregion
    }
}
