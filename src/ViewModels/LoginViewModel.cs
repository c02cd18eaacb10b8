/*
 * Drives the login screen by validating the entered user and authenticating through
 * UsuariosService. On success it replaces the locally stored user, companies and screens with the
 * server's answer, then syncs and opens the app root. Errors are reported through MensajeLogin and
 * IsVisibleMensajeLogin, which the view binds to show a message line. VersionCommand swaps the
 * main page for the settings page, and TestCommand calls the service's test endpoint; the property
 * setters skip notification when the value is unchanged.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.Views;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {

        private DataService _dataService;
        private string _mensajeLogin;
        private bool _isVisibleMensajeLogin;
        private string usuario;

        public string MensajeLogin
        {
            get { return _mensajeLogin; }
            set
            {
                if (_mensajeLogin == value)
                    return;
                _mensajeLogin = value;
                OnPropertyChanged("MensajeLogin");
            }
        }

        public bool IsVisibleMensajeLogin
        {
            get { return _isVisibleMensajeLogin; }
            set
            {
                if (_isVisibleMensajeLogin == value)
                    return;
                _isVisibleMensajeLogin = value;
                OnPropertyChanged("IsVisibleMensajeLogin");
            }
        }

        /// <summary>
        /// Copied into the stored User at login; starts as true.
        /// </summary>
        public bool IsRecuerdame { get; set; }

        public string Usuario
        {
            get { return usuario; }
            set
            {
                if (usuario == value)
                    return;
                usuario = value;
                OnPropertyChanged("Usuario");
            }
        }

        private string password;

        public string Password
        {
            get { return password; }
            set
            {
                if (password == value)
                    return;
                password = value;
                OnPropertyChanged("Password");
            }
        }

        public Command LoginCommand { get; set; }
        public Command VersionCommand { get; set; }
        public Command TestCommand { get; set; }


        /// <summary>
        /// Starts with the message empty and hidden and with remember-me checked.
        /// </summary>
        public LoginViewModel()        {
            _dataService = new DataService();
            LoginCommand = new Command(LoginClicked);
            VersionCommand = new Command(VersionClicked);
            TestCommand = new Command(Test);
            IsRecuerdame = true;
            MensajeLogin = string.Empty;
            IsVisibleMensajeLogin = false;
        }

        private async void LoginClicked(object obj)
        {
            // Clears any message left from a previous attempt before validating.
            MensajeLogin = string.Empty;
            IsVisibleMensajeLogin = false;
            // Only Usuario is required; an empty password is allowed.
            if (string.IsNullOrEmpty(Usuario))
            {
                MensajeLogin = "El campo Usuario es Obligatorio.";
                IsVisibleMensajeLogin = true;
                return;
            }

            bool bCorrecto = false;

            // The HUD stays up for the whole server exchange and the local storage update, and
            // disappears when the using block disposes it, before syncing starts.
            using (new HUD(message: "Validando Usuario, espere por favor..."))
            {
                // A null password is sent as an empty string, and that empty value is also what
                // gets stored in the User.
                if (Password == null)
                    Password = string.Empty;

                var usuariosService = new UsuariosService();
                ResponseUsuario response = await usuariosService.Login(Usuario, Password);
                if (response.IsSuccess)
                {
                    // A successful call without a user list is treated as a failed login, and the
                    // server's Message is shown as is.
                    if (response.Usuarios == null)
                    {
                        MensajeLogin = response.Message;
                        IsVisibleMensajeLogin = true;
                        bCorrecto = false;
                    }
                    else
                    {
                        if (response.Usuarios.Count > 0)
                        {
                            // Only the first returned user is used; the typed Usuario and Password
                            // are stored alongside its server fields.
                            User datosUsuario = new User();
                            datosUsuario.IsRecuerdame = IsRecuerdame;
                            datosUsuario.IDUsuario = response.Usuarios[0].IDUsuario;
                            datosUsuario.NombreUsuario = response.Usuarios[0].NombreUsuario;
                            datosUsuario.DescGrupo = response.Usuarios[0].DescGrupo;
                            datosUsuario.UltimoLogin = response.Usuarios[0].UltimoLogin;
                            datosUsuario.Usuario = Usuario;
                            datosUsuario.Password = Password;

                            // The table is cleared even when the response carries no companies, so
                            // companies from a previous login never remain.
                            _dataService.DeleteAll<UserEmpresas>();
                            if (response.EmpresasUsuario != null)
                            {
                                for (int rg = 0; rg <= response.EmpresasUsuario.Count - 1; rg++)
                                {
                                    _dataService.Insert(response.EmpresasUsuario[rg]);
                                }
                                // A company is preselected only when there is exactly one; with
                                // two or more, IDBaseDatos keeps the default value of a new User.
                                if (response.EmpresasUsuario.Count == 1)
                                {
                                    datosUsuario.IDBaseDatos = response.EmpresasUsuario[0].IDBaseDatos;
                                }
                            }

                            // Screens are replaced the same way as companies, including being
                            // cleared when none come back.
                            _dataService.DeleteAll<UserPantallas>();
                            if (response.PantallasUsuario != null)
                            {
                                for (int rg = 0; rg <= response.PantallasUsuario.Count - 1; rg++)
                                {
                                    _dataService.Insert(response.PantallasUsuario[rg]);
                                }
                            }

                            // Leaves a single User row, which other view models read with First.
                            _dataService.DeleteAllAndInsert(datosUsuario);
                            bCorrecto = true;

                            // The version is fetched after the user is saved; a failed or null
                            // answer stores an empty VersionAPI and does not undo the login.
                            AdministracionService adminService = new AdministracionService();
                            Response VersionAPI = await adminService.GetVersionAPI();

                            var datConfig = _dataService.First<TorvaRen.SYDALOR.Models.Configuracion>();
                            bool bSinConfig = false;
                            if (datConfig == null)
                            {
                                datConfig = new TorvaRen.SYDALOR.Models.Configuracion();
                                bSinConfig = true;
                            }
                            if (VersionAPI.IsSuccess)
                            {
                                if (VersionAPI.Message != null)
                                {
                                    datConfig.VersionAPI = VersionAPI.Message;
                                }
                                else
                                {
                                    datConfig.VersionAPI = string.Empty;
                                }
                            }
                            else
                            {
                                datConfig.VersionAPI = string.Empty;
                            }

                            // When no Configuracion row exists yet, one is created with the
                            // built-in base URL, so later reads find a row.
                            if (bSinConfig)
                            {
                                datConfig.UrlAPI = TorvaRen.SYDALOR.Helpers.Configuracion.cnURLBaseApi;
                                _dataService.Insert(datConfig);
                            }
                            else
                            {
                                _dataService.Update(datConfig);
                            }

                        }
                        else
                        {
                            // An empty user list gets its own message, separate from a missing
                            // list.
                            MensajeLogin = "Usuario configurado incorrectamente.";
                            IsVisibleMensajeLogin = true;
                            bCorrecto = false;
                        }
                    }
                }
                else
                {
                    MensajeLogin = response.Message;
                    IsVisibleMensajeLogin = true;
                    bCorrecto = false;
                }
            }

            // Runs after the HUD is gone so Sincronizar can show its own. Sincronizar is async
            // void, so GoToRoot runs as soon as Sincronizar reaches its first await, while syncing
            // carries on.
            if (bCorrecto)
            {
                SincronizarViewModel svm = new SincronizarViewModel();
                svm.Sincronizar();
                App.GoToRoot();
            }
        }

        /// <summary>
        /// Replaces the whole main page; AjustesViewModel later sets LoginPage when it sends the
        /// user back.
        /// </summary>
        private void VersionClicked(object obj)
        {
            Application.Current.MainPage = new AjustesPage();
        }

        /// <summary>
        /// On success this only writes the server message to the console; on failure it shows the
        /// message in the login message line.
        /// </summary>
        private async void Test(object obj)
        {
            bool bCorrecto = false;

            using (new HUD(message: "Realizando test..."))
            {
                var usuariosService = new UsuariosService();
                Response response = await usuariosService.Test();
                if (response.IsSuccess)
                {
                    Console.WriteLine(response.Message);
                }
                else
                {
                    MensajeLogin = response.Message;
                    IsVisibleMensajeLogin = true;
                    bCorrecto = false;
                }
            }

            if (bCorrecto)
            {
                SincronizarViewModel svm = new SincronizarViewModel();
                svm.Sincronizar();
                App.GoToRoot();
            }
        }

    }
}
