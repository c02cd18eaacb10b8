/*
 * Edits and saves the API base URL kept in the local Configuracion row. The constructor seeds
 * UrlAPI from the Helpers Configuracion class. The view binds UrlAPI and runs GuardarCommand, and
 * GuardarDatos stores the value and then decides where the user goes next. It goes to login when
 * nobody is signed in, or when the URL changed for a signed-in user; otherwise a confirmation
 * alert is shown.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.Views;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.ViewModels
{
    public class AjustesViewModel : BaseViewModel
    {
        private string _UrlAPI;
        private DataService _dataService;

        public System.Windows.Input.ICommand GuardarCommand { private set; get; }

        public string UrlAPI
        {
            get { return _UrlAPI; }
            set
            {
                _UrlAPI = value;
                OnPropertyChanged("UrlAPI");
            }
        }

        public AjustesViewModel()
        {
            _dataService = new DataService();
            GuardarCommand = new Command(GuardarDatos);
            _UrlAPI = new TorvaRen.SYDALOR.Helpers.Configuracion().URLServicioAPI();
        }

        /// <summary>
        /// Creating a new row counts as a change, so a signed-in user with no stored Configuracion
        /// is logged out on the first save. Update runs even when the URL is unchanged.
        /// </summary>
        private async void GuardarDatos()
        {
            try
            {
                bool bCambiosRealizados = false;
                var user = _dataService.First<User>();
                var configuracion = _dataService.First<TorvaRen.SYDALOR.Models.Configuracion>();
                if (configuracion == null)
                {
                    configuracion = new TorvaRen.SYDALOR.Models.Configuracion();
                    configuracion.UrlAPI = UrlAPI;
                    bCambiosRealizados = true;
                    _dataService.Insert(configuracion);
                }
                else
                {
                    if (configuracion.UrlAPI != UrlAPI)
                    {
                        configuracion.UrlAPI = UrlAPI;
                        bCambiosRealizados = true;
                    }
                    _dataService.Update(configuracion);
                }

                if (user == null)
                {
                    Application.Current.MainPage = new LoginPage();
                }
                else
                {
                    // A changed URL clears the parameters, user and companies fetched from the
                    // previous server, which forces a fresh login against the new one.
                    if (bCambiosRealizados)
                    {
                        _dataService.DeleteAll<ParametrosGlobales>();
                        _dataService.DeleteAll<User>();
                        _dataService.DeleteAll<UserEmpresas>();
                        Application.Current.MainPage = new LoginPage();
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Configuracion Almacenada", "", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from storage or navigation are reported to App Center and shown to the
                // user instead of escaping this async void method.
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Se ha producido algun error", ex.Message, "OK");
            }
        }
    }
}
