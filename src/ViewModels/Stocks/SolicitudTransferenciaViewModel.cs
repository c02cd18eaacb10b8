/*
 * Exposes a bindable collection of Solicitud items that raises a change notice when replaced.
 */
using TorvaRen.SYDALOR.Models.Stocks;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace TorvaRen.SYDALOR.ViewModels.Stocks
{
    public class SolicitudTransferenciaViewModel: BaseViewModel
    {
        ObservableCollection<Solicitud> solicitudesCollection;
        
        public ObservableCollection<Solicitud> SolicitudesCollection
        {
            get
            {
                return solicitudesCollection;
            }
            set
            {
                solicitudesCollection = value;
                OnPropertyChanged("SolicitudesCollection");
            }
        }

        /// <summary>
        /// Leaves SolicitudesCollection null; a view bound to it shows nothing until something
        /// assigns a collection through the property.
        /// </summary>
        public SolicitudTransferenciaViewModel() : base()
        {
        }
    }
}
