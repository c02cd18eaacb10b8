/*
 * Lets an operator block a stock matricula with a chosen reason. On appearing, the page loads the
 * block reasons from StocksService into the view model, sorted by description, then clears and
 * focuses the entry. A button click, the entry's Completed event, or a trailing newline in its
 * text all call realizarBloqueo. That method validates the input and the reason, cleans the code
 * through Utils, and sends the block request. Results show in a label that fades out; exceptions
 * go to AppCenter Crashes and appear in red.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using Microsoft.AppCenter.Crashes;
using Syncfusion.Data.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BloqueoMatriculaPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so obtenerRazonesBloqueo can replace ListaRazones on the same object
        /// that serves as BindingContext.
        /// </summary>
        private BloqueoMatriculaViewModel viewModel { get; set; }

        public BloqueoMatriculaPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new BloqueoMatriculaViewModel();
        }

        /// <summary>
        /// Being async void, nothing can catch what escapes here, so every failure is caught and
        /// shown. The entry is reset only after the reasons load without throwing.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                //Obtenemos las razones de bloqueo para mostrar al operario
                await obtenerRazonesBloqueo();

                resetearValores();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }

        private void btnBloquear_Clicked(object sender, EventArgs e)
        {
            realizarBloqueo();
        }

        private void txtMatricula_Completed(object sender, EventArgs e)
        {
            realizarBloqueo();
        }

        /// <summary>
        /// Catches input that arrives ending in a newline. The text must be longer than two
        /// characters: "AB\n" (length 3) triggers a block, while "A\n" (length 2) does not.
        /// </summary>
        private void txtMatricula_TextChanged(object sender, TextChangedEventArgs e)
        {
            string sCaracterFinal = string.Empty;
            if (string.IsNullOrEmpty(e.NewTextValue) == false &&
                e.NewTextValue.Length > 2)
            {
                sCaracterFinal = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
            }

            if (sCaracterFinal == "\n")
            {
                realizarBloqueo();
            }
        }

        private async void realizarBloqueo()
        {
            string sMatricula = txtMatricula.Text ?? string.Empty;
            // Removes only CR-LF pairs before the empty check, so text made of just "\r\n" counts
            // as empty.
            sMatricula = sMatricula.Replace("\r\n", "");
            RazonesBloqueoMatricula oRazon = (RazonesBloqueoMatricula)RazonBloqueoCombo.SelectedItem;

            if (sMatricula == string.Empty)
            {
                mostrarMensaje("Introduzca Matricula a Bloquear", Color.Red);
                txtMatricula.Focus();
                return;
            }

            // SelectedItem is cast directly, so the combo is expected to hold only
            // RazonesBloqueoMatricula items from ListaRazones.
            if (oRazon == null)
            {
                mostrarMensaje("Seleccione la razon de bloqueo", Color.Red);
                RazonBloqueoCombo.Focus();
                return;
            }

            try
            {
                string s_CodMatricula = sMatricula;
                // A code that Utils rejects clears the entry and returns before any service call.
                // The one-millisecond delay yields before refocusing, as resetearValores also
                // does.
                bool b_Matr = Utils.GetEsLeidaMatricula(s_CodMatricula);
                if (b_Matr == false)
                {
                    mostrarMensaje("El código leido no es una matricula.", Color.Red);
                    txtMatricula.Text = string.Empty;
                    await Task.Delay(1);
                    txtMatricula.Focus();
                    return;
                }

                //Obtenemos identificador real de la matrícula
                s_CodMatricula = Utils.GetMatriculaLimpia(s_CodMatricula);

                // The HUD stays up for the service call and is disposed when the using block ends,
                // including when an exception is thrown.
                using (var HUD = new HUD("Bloqueando Matricula, espere por favor..."))
                {
                    var service = new StocksService();
                    var response = await service.SetBloquearMatricula(s_CodMatricula, oRazon.CodigoBloqueo);
                    // The service's own message is shown either way, only in a different colour.
                    // The entry is then cleared for the next scan whatever the outcome.
                    if (response.IsSuccess)
                    {
                        mostrarMensaje(response.Message, Color.Green);
                    }
                    else
                    {
                        mostrarMensaje(response.Message, Color.Red);
                    }

                    txtMatricula.Text = string.Empty;
                    txtMatricula.Focus();
                }
            }
            catch (Exception ex)
            {
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
                Crashes.TrackError(ex);
            }
        }

        private async void resetearValores()
        {
            txtMatricula.Text = string.Empty;
            await Task.Delay(1);
            txtMatricula.Focus();
        }

        /// <summary>
        /// Async void, so callers continue without waiting for the four-second fade.
        /// </summary>
        private async void mostrarMensaje(string sMensaje, Color colorFondo)
        {
            lblMensaje.BackgroundColor = colorFondo;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;
            lblMensaje.Text = sMensaje;
            // Each message fades over four seconds and then collapses to zero height so it no
            // longer takes space. A newer message resets opacity and height and cancels an older
            // fade, which then leaves the height alone.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }

        /// <summary>
        /// A failed response shows its message but does not throw, so OnAppearing still resets the
        /// entry. A successful response with null reasons leaves the current list unchanged and
        /// shows nothing.
        /// </summary>
        private async Task obtenerRazonesBloqueo()
        {
            using (var HUD = new HUD("Obteniendo posibles razones de bloqueo, espere por favor..."))
            {
                var service = new StocksService();
                ResponseRazonesBloqueoMatricula response = await service.GetRazonesBloqueoMatricula();
                if (response.IsSuccess)
                {
                    if (response.RazonesBloqueo != null)
                    {
                        var list = response.RazonesBloqueo.ToObservableCollection();
                        viewModel.ListaRazones = list.OrderBy(x => x.Descripcion).ToObservableCollection();
                    }
                }
                else
                {
                    mostrarMensaje(response.Message, Color.Red);
                }
            }
        }
    }
}
