/*
 * Xamarin.Forms page showing when data was last synchronized. The constructor creates a data
 * service and a view model used as binding context. Each time the page appears, it copies the
 * first stored user's last-sync date into that view model.
 */
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.ViewModels;
using TorvaRen.SYDALOR.Services;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SincronizarPage : ContentPage
    {
        
        DataService _dataService;
        
        SincronizarViewModel viewModel;

        public SincronizarPage()
        {
            InitializeComponent();
            _dataService = new DataService();
            this.BindingContext = new SincronizarViewModel();
            // Keeps a typed reference to the same object the XAML binds to, so changes made in
            // OnAppearing reach the bindings.
            viewModel = (SincronizarViewModel)this.BindingContext;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var usuarioGuardado = _dataService.First<User>();
            viewModel.FechaUltSincronizacion = usuarioGuardado.FechaUltimaSincronizacion;
        }

    }

}
