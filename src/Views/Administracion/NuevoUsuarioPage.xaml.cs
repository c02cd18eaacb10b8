/*
 * Lets a user create a new account. When the page appears, it loads the user groups from
 * AdministracionService into the view model and clears the form. The single toolbar item checks
 * the name, user, password and group fields. If they pass, it sends one UsuariosSYDALOR to the
 * service and clears the form on success. Outcomes and check failures all show in lblMensaje
 * through mostrarMensaje, green for success and red for errors.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Administracion;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels.Administracion;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Administracion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NuevoUsuarioPage : ContentPage
    {
        /// <summary>
        /// Holds the same object as BindingContext, typed so that loaded groups can be assigned
        /// without casting.
        /// </summary>
        private UsuariosViewModel viewModel;

        public NuevoUsuarioPage()
        {
            InitializeComponent();

            BindingContext = new UsuariosViewModel();
            viewModel = (UsuariosViewModel)BindingContext;

            SetToolBarItems();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // RellenarGruposUsuario is async void and not awaited here, so the clearing below
                // can run while the groups are still loading.
                RellenarGruposUsuario();

                await Task.Delay(1);

                ResetearValores();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }

        private async void RellenarGruposUsuario()
        {
            // The HUD is disposed only when the using block ends, after the awaited service call
            // returns, so it stays up for the whole load.
            using (new HUD("Cargando Datos, espere por favor..."))
            {
                var oAdministracionService = new AdministracionService();
                ResponseGruposUsuario responseInfo = await oAdministracionService.GetGruposUsuarios();

                if (responseInfo.IsSuccess)
                {
                    // A successful response with null Registros leaves the current group
                    // collection unchanged.
                    if (responseInfo.Registros != null)
                    {
                        var gruposRecibidos = responseInfo.Registros.ToObservableCollection();
                        // The collection is replaced as a whole rather than added to, so loading
                        // again on each appearance does not duplicate groups.
                        viewModel.GruposUsuariosCollection = gruposRecibidos.OrderBy(x => x.DescGrupo).ToObservableCollection();
                    }
                }
                else
                {
                    mostrarMensaje(responseInfo.Message, Color.Red);
                }
            }
        }

        private void SetToolBarItems()
        {
            // Clearing first keeps exactly one toolbar item even if this runs more than once.
            ToolbarItems.Clear();
            ToolbarItems.Add(GetNuevoUsuarioToolBarItem());
        }

        private ToolbarItem GetNuevoUsuarioToolBarItem()
        {
            ToolbarItem oToolBarItem = new ToolbarItem();
            oToolBarItem.Text = "Crear Usuario";
            // The font family resource is read as OnPlatform<string> and converted to the family
            // name for the running platform.
            oToolBarItem.IconImageSource = new FontImageSource
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                Size = 30,
                Color = Color.White,
                Glyph = "\uF193"
            };
            oToolBarItem.Clicked += NuevoUsuarioToolBarItem_Clicked;

            return oToolBarItem;
        }

        private async void NuevoUsuarioToolBarItem_Clicked(object sender, EventArgs e)
        {
            // Nothing is sent unless every field check passes, and the check itself shows why it
            // failed.
            if (ValidarInformacion())
            {
                using (new HUD("Creando Usuario, espere por favor..."))
                {
                    UsuariosSYDALOR oCrearUsuario = new UsuariosSYDALOR();

                    oCrearUsuario.NombreUsuario = txtNombre.Text;
                    oCrearUsuario.Usuario = txtUsuario.Text;
                    oCrearUsuario.Pass = txtPassword.Text;
                    // ValidarInformacion has already rejected a null or empty selection, so
                    // ToString is not called on null here.
                    oCrearUsuario.IDGrupo = cmbGrupo.SelectedValue.ToString();
                    oCrearUsuario.IDOperario = txtOperario.Text;

                    // The service call takes a list, so the single new user goes in a one-element
                    // list.
                    List<UsuariosSYDALOR> oCrearUsuarioList = new List<UsuariosSYDALOR>();
                    oCrearUsuarioList.Add(oCrearUsuario);

                    var oAdministracionService = new AdministracionService();
                    Response oResponse = await oAdministracionService.SetCrearUsuarioSYDALOR(oCrearUsuarioList);
                    if (oResponse.IsSuccess)
                    {
                        mostrarMensaje(oResponse.Message, Color.Green);
                        await Task.Delay(1);
                        ResetearValores();
                    }
                    else
                    {
                        // On failure the fields keep their values so the entries can be corrected
                        // and sent again.
                        mostrarMensaje(oResponse.Message, Color.Red);
                    }
                }
            }
        }

        private void ResetearValores()
        {
            txtNombre.Text = String.Empty;
            txtUsuario.Text = String.Empty;
            txtPassword.Text = String.Empty;
            txtOperario.Text = String.Empty;
            // An empty string, rather than null, is set here, and ValidarInformacion's second
            // group check rejects it until a group is picked.
            cmbGrupo.SelectedValue = string.Empty;
            txtNombre.Focus();
        }

        /// <summary>
        /// Because this is async void, callers go on as soon as the label is set and do not wait
        /// for the fade.
        /// </summary>
        private async void mostrarMensaje(string sMensaje, Color color)
        {
            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;
            lblMensaje.Text = sMensaje;
            // The label stays visible at full opacity, then fades over 6000 ms before collapsing.
            // A new message resets opacity and height and starts its own fade; the cancelled
            // earlier fade then leaves the label as it is.
            if (!await lblMensaje.FadeTo(0, 6000, Easing.SpringIn))
            {
                lblMensaje.HeightRequest = 0;
            }
        }

        private bool ValidarInformacion()
        {
            // Checks run in order and stop at the first failure, so only one message shows. For
            // example, with name and password both empty, only the name message appears.
            if (txtNombre.Text.Length == 0)
            {
                mostrarMensaje("El Nombre no puede estar vacio.", Color.Red);
                return false;
            }
            if (txtUsuario.Text.Length == 0)
            {
                mostrarMensaje("El Usuario no puede estar vacio.", Color.Red);
                return false;
            }
            if (txtPassword.Text.Length == 0)
            {
                mostrarMensaje("La Contraseña no puede estar vacia.", Color.Red);
                return false;
            }
            if (cmbGrupo.SelectedValue == null)
            {
                mostrarMensaje("El Grupo de Usuario no puede estar vacio.", Color.Red);
                return false;
            }
            if (cmbGrupo.SelectedValue.ToString() == string.Empty)
            {
                mostrarMensaje("El Grupo de Usuario no puede estar vacio.", Color.Red);
                return false;
            }
            return true;
        }
    }
}
