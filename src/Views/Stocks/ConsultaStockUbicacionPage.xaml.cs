using System;
using System.Linq;
using System.Threading.Tasks;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.Themes;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using Newtonsoft.Json;
using Syncfusion.DataSource.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsultaStockUbicacionPage : ContentPage
    {
        ConsultaStockViewModel viewModel;

        public ConsultaStockUbicacionPage()
        {
            InitializeComponent();
            // The view model is created here and cast back for typed access; DataGridStock is
            // replaced on each search, so the layout relies on its binding being notified.
            BindingContext = new ConsultaStockViewModel();
            viewModel = (ConsultaStockViewModel)BindingContext;
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            //Quitamos el Teclado al Cargar
            await Task.Delay(1);
            // The one-millisecond delay lets the page finish appearing before focus is set on the
            // entry.
            resetearValores();
        }
        #region <<< Eventos de la Pantalla>>>
        //Botón Buscar
        void btnBuscar_Clicked(System.Object sender, System.EventArgs e)
        {
            //Verificamos que Haya Ncapturado Alguna Ubicacion
            if (txtIDUbicacion.Text.Replace("\r\n", "") == string.Empty)
            {
                //Mandamos Mensaje de Error
                mostrarMensaje("Introduzca Ubicacion a Consultar", Color.Red);
                resetearValores();
                return;
            }
            //Realizamos Búsqueda
            realizarBusqueda();
        }
        //Evento del Enter
        void txtIDUbicacion_Completed(System.Object sender, System.EventArgs e)
        {
            //Realizamos Búsqueda
            realizarBusqueda();
        }
        void txtIDUbicacion_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            string strEnter = "";
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                if (e.NewTextValue.Length > 2)
                {
                    // Takes the last character only when the text is longer than two characters,
                    // so a newline typed into a one- or two-character entry never starts a search.
                    strEnter = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
                }
            }
            // Treats a trailing newline, as a scanner may send, like pressing Enter and searches
            // at once.
            if (strEnter == "\n")
            {
                //Realizamos Búsqueda
                realizarBusqueda();
            }
        }
        #endregion

        #region <<< Funciones de la Pantalla>>>
        private async void realizarBusqueda()
        {
            //Cramos Variable de Referencia a Search
            string ubicacionID = txtIDUbicacion.Text;
            //Limpiamos la Variable de Salto de Pagina
            ubicacionID = ubicacionID.Replace("\r\n", "");
            //Revisamos si No Capturo Nada
            if (ubicacionID == string.Empty)
            {
                //Mandamos Mensaje de Error
                mostrarMensaje("Introduzca Ubicacion a Consultar", Color.Red);
                //Quitamos el Teclado al Cargar
                await Task.Delay(1);
                //Reseteamos Valores
                resetearValores();
            }
            else
            {
                try
                {
                    //Capturamos la Ubicacion a Buscar
                    string strUbicacionID = ubicacionID;
                    using (new HUD("Obteniendo información, espere por favor..."))
                    {
                        //Limpamos Datagrid
                        viewModel.DataGridStock.Clear();
                        //Realiza Consulta del Stock
                        var service = new StocksService();
                        // Runs on the UI thread after an await; a failed result shows its Message,
                        // while success with a null or empty list leaves the cards cleared.
                        var resultStock = await service.GetInfoStockUbicacion(strUbicacionID);
                        // Si Consulto Correctamente
                        if (resultStock.IsSuccess)
                        {
                            // Llenamos Stock
                            if (resultStock.StockArticulo != null)
                            {
                                if (resultStock.StockArticulo.Count > 0)
                                {
                                    // OrderBy then OrderBy re-sorts the whole list by IDArticulo;
                                    // since LINQ's OrderBy is stable, cards with equal article
                                    // keep IDAlmacen order, so warehouse acts only as a
                                    // tie-breaker.
                                    viewModel.DataGridStock = resultStock.StockArticulo.OrderBy(x => x.IDAlmacen).OrderBy(x => x.IDArticulo).ToObservableCollection();
                                }
                            }
                        }
                        else
                        {
                            //Mandamos Mensaje de Error
                            mostrarMensaje(resultStock.Message, Color.Red);
                        }
                        //Reseteamos Valores
                        txtIDUbicacion.Text = string.Empty;
                        //Quitamos el Teclado al Cargar
                        await Task.Delay(1);
                        //Mantenemos Foco en Caja de Búsqueda
                        txtIDUbicacion.Focus();
                        // Returns inside the using so the HUD is disposed before the method exits,
                        // on success and failure alike.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a null Text on the Replace call above, ends here
                    // and is reported to App Center without resetting the entry.
                    mostrarMensaje("ERROR: " + ex.Message, Color.Red);
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            }
        }
        //Reseteo los Controles a su Posición Inicial
        private void resetearValores()
        {
            //Limpiamos el Datagrid
            viewModel.DataGridStock.Clear();
            //Limpiamos la Caja de Texto
            txtIDUbicacion.Text = string.Empty;
            //Ponemos Foco Automático en la Caja de ID
            txtIDUbicacion.Focus();
        }
        #endregion

        #region <<< Métodos Personalizados >>>>>
        async void mostrarMensaje(string sMensaje, Color color)
        {
            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            // The label is hidden at height 0, so it must be given a height before the message can
            // show.
            lblMensaje.HeightRequest = 125;
            lblMensaje.Text = sMensaje;
            // Fades the label out over 4000 ms; until the fade ends the label keeps its height of
            // 125, then collapses to 0.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }

        #endregion

    }

}
