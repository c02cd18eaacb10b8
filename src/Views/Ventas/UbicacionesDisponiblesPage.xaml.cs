/*
 * Modal page that shows one article's free stock locations. OnAppearing binds whatever the public
 * article fields and location collection hold at that moment to the label and list, and the cancel
 * button closes the modal.
 */
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.ViewModels.Ventas;
using Syncfusion.SfNumericTextBox.XForms;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Ventas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UbicacionesDisponiblesPage : ContentPage
    {
        PedidoVentaViewModel viewModel;
        public string IDArticulo;
        public string DescArticulo;
        public ObservableCollection<ArticuloStock> UbicacionesLibres;
     

        public UbicacionesDisponiblesPage()
        {
            InitializeComponent();
            viewModel = (PedidoVentaViewModel)BindingContext;
            UbicacionesLibres = new ObservableCollection<ArticuloStock>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Read again here so a BindingContext assigned after construction is picked up.
            viewModel = (PedidoVentaViewModel)BindingContext;

            // Items added to this instance later show up through change notifications, but
            // replacing the field afterwards would not.
            listViewUbicaciones.ItemsSource = UbicacionesLibres;
            // A null field is interpolated as empty text.
            lblDescArticulo.Text = $"{IDArticulo} - {DescArticulo}";     
        }

        async void btnCancelar_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
