/*
 * Keeps saved SolicitudTransferenciaAlmacenada items and the selected one for binding. Callers
 * hand in untyped objects through setSelectedElement and addElement, which cast them to that type.
 * An object of any other type throws InvalidCastException.
 */
using TorvaRen.SYDALOR.Models.Stocks;
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace TorvaRen.SYDALOR.ViewModels.Stocks {
    public class SolicitudTransferenciasGuardadasViewModel : BaseViewModel {

        ObservableCollection<SolicitudTransferenciaAlmacenada> solicitudesCollection;
        SolicitudTransferenciaAlmacenada solicitudSeleccionada;


        public ObservableCollection<SolicitudTransferenciaAlmacenada> SolicitudesCollection {
            get {
                return solicitudesCollection;
            }
            set {
                solicitudesCollection = value;
                OnPropertyChanged("SolicitudesCollection");
            }
        }

        public SolicitudTransferenciaAlmacenada SolicitudSeleccionada {
            get {
                return solicitudSeleccionada;
            }
            set {
                solicitudSeleccionada = value;
                OnPropertyChanged("SolicitudSeleccionada");
            }
        }

        /// <summary>
        /// A null argument passes the cast and clears the selection, raising the change notice.
        /// </summary>
        public void setSelectedElement(Object e) {
            SolicitudSeleccionada = (SolicitudTransferenciaAlmacenada)e;
        }

        public void addElement(Object e) {
            // The collection is created lazily through the property, so its change notice lets a
            // binding made while it was null see the new collection.
            if (solicitudesCollection == null)
                SolicitudesCollection = new ObservableCollection<SolicitudTransferenciaAlmacenada>();

            // A null argument is cast without error and added as a null entry.
            SolicitudTransferenciaAlmacenada solicitud = (SolicitudTransferenciaAlmacenada)e;
            solicitudesCollection.Add(solicitud);
        }

        /// <summary>
        /// The collection stays null until addElement or the setter creates it.
        /// </summary>
        public SolicitudTransferenciasGuardadasViewModel() : base()
        {
        }
    }
}
