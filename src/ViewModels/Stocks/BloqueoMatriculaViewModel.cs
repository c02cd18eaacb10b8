/*
 * Exposes a bindable collection of RazonesBloqueoMatricula that starts empty; replacing it raises
 * a change notice under ListaRazones.
 */
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Services;
using System.Collections.ObjectModel;

namespace TorvaRen.SYDALOR.ViewModels.Stocks
{
    public class BloqueoMatriculaViewModel : BaseViewModel
    {
        ObservableCollection<RazonesBloqueoMatricula> listaRazones;


        public ObservableCollection<RazonesBloqueoMatricula> ListaRazones
        {
            get
            {
                return listaRazones;
            }
            set
            {
                listaRazones = value;
                OnPropertyChanged("ListaRazones");
            }
        }


        public BloqueoMatriculaViewModel()
        {
            DataService dataService = new DataService();
            // Set through the property, so the change notice fires even during construction.
            ListaRazones = new ObservableCollection<RazonesBloqueoMatricula>();
        }
    }
}
