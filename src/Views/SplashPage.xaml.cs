/*
 * Shows the splash page, waits two seconds while the flag is set, then opens the root view if a
 * stored user exists, or else replaces the main page with the login page.
 */
using System.Threading.Tasks;
using TorvaRen.SYDALOR.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        private DataService _dataService;
        bool _ShouldDelayForSplash = true;
        public SplashPage()
        {
            InitializeComponent();
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (_ShouldDelayForSplash) {
                await Task.Delay(2000);
            }

            _dataService = new DataService();

            // The first stored User record picks the route: if one is found it becomes
            // App.CurrentUsuario, and null leads to LoginPage.
            var usuario = _dataService.First<Models.User>();

            if (usuario != null)
            {
                App.CurrentUsuario = usuario;
                App.GoToRoot();
            }
            else
            {
                Application.Current.MainPage = new LoginPage();
            }
        }

    }
}
