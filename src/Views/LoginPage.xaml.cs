/*
 * Sets up the login screen with the app version and, on UWP, a platform-specific logo. While the
 * page is visible, it shows or hides a label as network access changes.
 */
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TorvaRen.SYDALOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();

            znaCopyright.BackgroundColor = Color.FromHex("#2e2f30");

            // The version text comes from the platform's IVersion implementation, resolved through
            // DependencyService.
            labelVersion.Text = "v. " + DependencyService.Get<IVersion>().VersionApp;

            if (Device.RuntimePlatform == "UWP")
            {
                imgLogo.Source = Utils.GetRutaIconPlataforma("splash.png");
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the unsubscribe in OnDisappearing, so the handler only reacts while the
            // page is on screen.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Any access other than full Internet, such as None, Local or ConstrainedInternet,
            // takes the else branch and shows the label.
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                labelConInternet.IsVisible = false;
                labelConInternet.FadeTo(0, 250).ContinueWith((result) => //fade out 1
                { });
            }
            else
            {
                labelConInternet.IsVisible = true;
                // Fades the label to full opacity over 250 ms after making it visible.
                labelConInternet.FadeTo(1, 250).ContinueWith((result) => //fade in 1
                {
                });
            }
        }
    }
}
