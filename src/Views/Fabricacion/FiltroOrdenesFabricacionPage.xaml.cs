/*
 * Lets the user edit the parent view model's start-date range for the order filter in a modal
 * page. The constructor fills both pickers, the filter button only closes the modal, and
 * OnDisappearing copies both picker values back to the parent, so any way of leaving the page
 * commits them. The date handlers warn about an inverted range but keep the chosen date.
 */
using TorvaRen.SYDALOR.ViewModels.Fabricacion;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Fabricacion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FiltroOrdenesFabricacionPage : ContentPage
    {
        public OrdenFabricacionViewModel _viewModelPadre;
        public FiltroOrdenesFabricacionPage(OrdenFabricacionViewModel viewModelPadre)
        {
            InitializeComponent();
            _viewModelPadre = viewModelPadre;

            // Both defaults are today shifted by configured day offsets; with offsets -7 and 0 the
            // default range runs from a week ago to today.
            var desde = DateTime.Today.AddDays(Helpers.Utils.GetOrdenesFabricacionFiltroDiasAtrasDesdeHoy());
            var hasta = DateTime.Today.AddDays(Helpers.Utils.GetOrdenesFabricacionFiltroDiasDesdeHoy());

            // A stored start equal to the default start counts as unset, so the default end
            // replaces any stored end.
            if (_viewModelPadre.FechaInicioDesde != null && _viewModelPadre.FechaInicioDesde != desde)
            {
                datFechaInicioDesde.Date = _viewModelPadre.FechaInicioDesde.Value;
                datFechaInicioHasta.NullableDate = _viewModelPadre.FechaInicioHasta;
            }
            else
            {
                datFechaInicioDesde.Date = desde;
                datFechaInicioHasta.Date = hasta;
            }
        }

        private async void btnFiltrar_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _viewModelPadre.FechaInicioDesde = datFechaInicioDesde.NullableDate;
            _viewModelPadre.FechaInicioHasta = datFechaInicioHasta.NullableDate;
        }

        private async void datFechaInicioHasta_DateSelected(object sender, DateChangedEventArgs e)
        {
            // With no start date the lifted comparison is false, so no alert shows.
            if (datFechaInicioDesde.NullableDate > e.NewDate)
            {
                await Application.Current.MainPage.DisplayAlert("ERROR", "La fecha desde no puede ser mayor que la fecha hasta.", "OK");
            }
        }

        private async void datFechaInicioDesde_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (datFechaInicioHasta.NullableDate < e.NewDate)
            {
                await Application.Current.MainPage.DisplayAlert("ERROR", "La fecha hasta no puede ser menor que la fecha desde.", "OK");
            }
        }
    }
}
