/*
 * Exposes the companies stored locally for the signed-in user as a bindable collection. The
 * constructor reads every UserEmpresas row once; if Select returns null, the collection stays
 * empty rather than null.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Services;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;
using Syncfusion.Data.Extensions;

namespace TorvaRen.SYDALOR.ViewModels
{
    public class DashboardViewModel : BaseViewModel
    {
        private ObservableCollection<UserEmpresas> empresasCollection;
        public ObservableCollection<UserEmpresas> EmpresasCollection
        {
            get => empresasCollection;
            set
            {
                empresasCollection = value;
                OnPropertyChanged("EmpresasCollection");
            }
        }

        public DashboardViewModel()
        {
            DataService _dataService = new DataService();
            empresasCollection = new ObservableCollection<UserEmpresas>();
            var datEmpresas = _dataService.Select<UserEmpresas>();
            if (datEmpresas != null)
            {
                // Assigns the field directly, so no PropertyChanged is raised while constructing.
                empresasCollection = datEmpresas.ToObservableCollection();
            }
        }
    }
}
