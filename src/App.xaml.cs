/*
 * Boots the Xamarin.Forms app: the constructor registers the Syncfusion license, keeps the
 * instance in a static field and shows a splash page, which GoToRoot later replaces with the root
 * page. OnStart starts App Center analytics and crash reporting.
 */
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR
{
    public partial class App : Application
    {
        /// <summary>
        /// Null until the constructor runs, so CurrentApp and GoToRoot depend on the app having
        /// been created.
        /// </summary>
        static App _app;
        public static App CurrentApp => _app;
        public static User CurrentUsuario { get; internal set; }

        public IHUDProvider _hud;
        public IHUDProvider Hud
        {
            get
            {
                // Resolved on first access and cached; a null result is looked up again next time.
                return _hud ?? (_hud = DependencyService.Get<IHUDProvider>());
            }
        }

        public App()
        {
            InitializeComponent();

            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            _app = this;

            MainPage = new SplashPage();
        }

        public static void GoToRoot()
        {
            CurrentApp.MainPage = new RootPage();
        }

        protected override void OnStart()
        {
            AppCenter.Start("android=YOUR_ANDROID_APP_SECRET;" +
                  "uwp=YOUR_UWP_APP_SECRET;" +
                  "ios=YOUR_IOS_APP_SECRET", typeof(Analytics), typeof(Crashes));
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
