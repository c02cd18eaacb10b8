/*
 * Refreshes locally cached server data and records when that last happened. The constructor loads
 * the stored User and its last sync time. Sincronizar runs from SincronizarCommand or directly
 * after login. It downloads global parameters, refreshes the API version in the Configuracion row,
 * appends progress to TextoMensajeLog and stamps the User with the current time. It writes to the
 * user captured at construction, so the User row must exist when the view model is created.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.ViewModels
{
    public class SincronizarViewModel : BaseViewModel
    {
        private string _FechaUltSincronizacion;
        private string _TextoMensajeLog;
        private bool _VerMensajeLog;

        private DataService _dataService;
        private User user;

        public ICommand SincronizarCommand { private set; get; }

        public string FechaUltSincronizacion
        {
            get { return _FechaUltSincronizacion; }
            set
            {
                _FechaUltSincronizacion = value;
                OnPropertyChanged("FechaUltSincronizacion");
            }
        }

        public string TextoMensajeLog
        {
            get { return _TextoMensajeLog; }
            set
            {
                _TextoMensajeLog = value;
                OnPropertyChanged("TextoMensajeLog");
            }
        }

        public bool VerMensajeLog
        {
            get { return _VerMensajeLog; }
            set
            {
                _VerMensajeLog = value;
                OnPropertyChanged("VerMensajeLog");
            }
        }

        public SincronizarViewModel()
        {
            _dataService = new DataService();
            SincronizarCommand = new Xamarin.Forms.Command(Sincronizar);
            user = _dataService.First<User>();
            _FechaUltSincronizacion = user.FechaUltimaSincronizacion;
        }

        public async void Sincronizar()
        {
            using (new HUD(message: "Sincronizando, espere por favor..."))

            {
                // Tracks only whether the parameters synced; the version refresh does not affect
                // the final message.
                bool bSyncExistente = false;
                TextoMensajeLog = string.Empty;
                // The log is reset and shown at the start of each run, so text from earlier runs
                // is cleared.
                VerMensajeLog = true;

                TextoMensajeLog += "Sincronizando parametros.....";
                MaestroService maestroService = new MaestroService();
                var parametrosResponse = await maestroService.GetParametrosGlobales();
                // On failure the stored parameters are kept, and the log line is left without OK.
                if (parametrosResponse.IsSuccess)
                {
                    // The delete happens only after a successful download, so a failed request
                    // never empties the table.
                    _dataService.DeleteAll<ParametrosGlobales>();
                    if (parametrosResponse.Parametros != null)
                    {
                        for (int rg = 0; rg <= parametrosResponse.Parametros.Count - 1; rg++)
                        {
                            _dataService.Insert(parametrosResponse.Parametros[rg]);
                        }
                    }
                    TextoMensajeLog += "OK" + Environment.NewLine;
                    bSyncExistente = true;
                }


                // Same version refresh as at login: a missing row is created with the built-in
                // base URL, and a failed or null version is stored as empty.
                var datConfig = _dataService.First<TorvaRen.SYDALOR.Models.Configuracion>();
                bool bSinConfig = false;
                if (datConfig == null)
                {
                    datConfig = new TorvaRen.SYDALOR.Models.Configuracion();
                    bSinConfig = true;
                }

                AdministracionService adminService = new AdministracionService();
                var VersionAPI = await adminService.GetVersionAPI();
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

                if (bSinConfig)
                {
                    datConfig.UrlAPI = TorvaRen.SYDALOR.Helpers.Configuracion.cnURLBaseApi;
                    _dataService.Insert(datConfig);
                }
                else
                {
                    _dataService.Update(datConfig);
                }


                // Example: if parameters succeed, the log ends with Sincronizacion Completada; if
                // they fail, it shows No hay nada que sincronizar, even when the version step
                // succeeded.
                if (bSyncExistente)
                {
                    TextoMensajeLog += Environment.NewLine + "Sincronizacion Completada" + Environment.NewLine;
                }
                else
                {
                    TextoMensajeLog += "No hay nada que sincronizar" + Environment.NewLine;
                }

                // The timestamp is written whether or not anything synced, using DateTime.Now in
                // the current culture's default format. It is then copied to the bound property so
                // the view updates.
                user.FechaUltimaSincronizacion = DateTime.Now.ToString();
                _dataService.Update(user);
                FechaUltSincronizacion = user.FechaUltimaSincronizacion;
            }
        }
    }
}
