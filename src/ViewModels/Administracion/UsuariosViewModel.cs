/*
 * Loads the user list for an administration screen into a bindable collection that the view
 * refreshes through LoadItemsCommand. The loader runs one fetch at a time, guarded by the
 * inherited IsBusy flag. It asks AdministracionService for the users, sorts them by NombreUsuario
 * and replaces UsuariosCollection so bindings are notified. SinRegistros and IsVisible, shared
 * with BaseViewModel, tell the view whether the list is empty and whether to show a busy
 * indicator.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models.Administracion;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.Views.Administracion;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.ViewModels.Administracion
{
    public class UsuariosViewModel : BaseViewModel
    {
        private System.Collections.ObjectModel.ObservableCollection<UsuariosSYDALOR> usuariosCollection;
        private System.Collections.ObjectModel.ObservableCollection<GruposUsuario> gruposUsuariosCollection;

        public Command LoadItemsCommand { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<UsuariosSYDALOR> UsuariosCollection
        {
            get { return usuariosCollection; }
            set
            {
                usuariosCollection = value;
                OnPropertyChanged(nameof(UsuariosCollection));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<GruposUsuario> GruposUsuariosCollection
        {
            get { return gruposUsuariosCollection; }
            set
            {
                gruposUsuariosCollection = value;
                OnPropertyChanged(nameof(GruposUsuariosCollection));
            }
        }


        public UsuariosViewModel()
        {
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            // Both collections start empty so bindings have a non-null source before the first
            // load.
            usuariosCollection = new System.Collections.ObjectModel.ObservableCollection<UsuariosSYDALOR>();
            gruposUsuariosCollection = new System.Collections.ObjectModel.ObservableCollection<GruposUsuario>();
        }

        async Task ExecuteLoadItemsCommand()
        {
            // Returns at once if a load is already running, so repeated triggers do not start
            // overlapping fetches.
            if (IsBusy)
                return;

            IsBusy = true;
            // IsVisible follows IsBusy only on UWP; on every other platform it stays false.
            IsVisible = Device.RuntimePlatform == Device.UWP ? IsBusy : false;

            try
            {
                // Empties the current list in place so the view clears before the fetch; the
                // sorted result later replaces the whole collection.
                UsuariosCollection.Clear();

                var administracionService = new AdministracionService();
                var response = await administracionService.GetUsuarios();

                if (response.IsSuccess)
                {
                    // Assigning through the property raises the change notification; for example,
                    // users named Luis and Ana come back as Ana, Luis.
                    UsuariosCollection = response.Registros.OrderBy(x => (x.NombreUsuario)).ToObservableCollection();
                    if (UsuariosCollection.Count != 0) SinRegistros = false; else SinRegistros = true;
                }
                else
                {
                    SinRegistros = true;
                    await Application.Current.MainPage.DisplayAlert("Se ha producido algun error, revise la información", response.Message, "OK");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Se ha producido algun error.", ex.Message, "OK");
            }
            // Runs after both the success and the caught-error paths, so the next command can load
            // again.
            IsBusy = false;
            IsVisible = Device.RuntimePlatform == Device.UWP ? IsBusy : false;
        }

    }
}
