using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.ViewModels.Compras;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Compras
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VerLineasRecepcionadasCompra : ContentPage
	{
		#region Members

		private ApplicationMenuViewModel _viewModel;
		public ApplicationMenuViewModel ViewModel
		{
			get { return _viewModel; }
			set
			{
				if (_viewModel == value)
					return;
				_viewModel = value;
				// Raising the change lets anything bound to this page's ViewModel property re-read
				// it; the equality check above skips the notification when the same instance is
				// assigned again.
				OnPropertyChanged("ViewModel");
			}
		}

		#endregion


		#region Constructors

		public VerLineasRecepcionadasCompra()
		{
			try
			{
				InitializeComponent();
				this.ViewModel = Services.DependencyService.Get<ApplicationMenuViewModel>();
				// Each page built adds a subscription to resume events on App.Current, and nothing
				// shown here unsubscribes.
				MessagingCenter.Subscribe<App>(App.Current, App.APP_EVENT_RESUMEAPP, async (app) => await Resume());
			}
			catch (Exception ex)
			{
				// Imposible gestionar la traza.
				Crashes.TrackError(ex);
				// The call is not awaited, since a constructor cannot await, so construction
				// finishes before the alert is shown.
				DisplayAlert(null, "Se ha producido un error inesperado en la aplicación", "OK");
			}
		}

		#endregion
	}
}
