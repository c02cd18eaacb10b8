/*
 * Keeps the company combo box in step with the first locally stored user. When the page appears,
 * it selects that user's stored database ID. When the selection changes to a different company, it
 * saves the new ID, runs a sync and broadcasts the API version.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models;
using Configuracion = TorvaRen.SYDALOR.Helpers.Configuracion;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels;
using Xamarin.Forms;
using Syncfusion.XForms.ComboBox;

namespace TorvaRen.SYDALOR.Views
{
	public partial class DashboardPage : ContentPage
	{
		public DashboardPage()
		{
			InitializeComponent();

			BindingContext = new DashboardViewModel();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			DataService dataService = new DataService();
			var user = dataService.First<User>();

			// An ID of zero or less counts as no stored company, so the combo box keeps its own
			// default.
			if (user != null && user.IDBaseDatos > 0)
			{
				cmbEmpresa.SelectedValue = user.IDBaseDatos;
			}
		}

		void cmbEmpresa_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
		{
			DataService dataService = new DataService();
			var user = dataService.First<User>();

			if (user != null)
			{
				UserEmpresas empresa = (UserEmpresas)e.Value;

				// Picking the company already stored causes no save, sync or broadcast.
				if (user.IDBaseDatos != empresa.IDBaseDatos)
				{
					user.IDBaseDatos = empresa.IDBaseDatos;
					dataService.Update(user);

					var   sincronizarViewModel = new SincronizarViewModel();
					sincronizarViewModel.Sincronizar();

					var configuracion = new Configuracion();

					// Subscribers to "lblVersionApiChanged" receive the version read after the
					// sync.
					MessagingCenter.Send<object, object>(this, "lblVersionApiChanged", configuracion.VersionServicioAPI());
				}
			}
		}
	}
}
