/*
 * Holds the state a purchase-receipt screen binds to: five observable collections (warehouses,
 * orders, suppliers, locations and order lines) and a delivery-note date. Each property setter
 * stores the new value and then raises OnPropertyChanged, so a view bound to the property picks up
 * a collection that has been replaced as a whole. The parameterless constructor starts every
 * collection empty, while the other constructor only stores the chosen order line. No data is
 * loaded here; callers fill the collections through the setters.
 */
using System;
using System.Collections.ObjectModel;

using TorvaRen.SYDALOR.Models.Compras;
using TorvaRen.SYDALOR.Models.Stocks;

namespace TorvaRen.SYDALOR.ViewModels.Compras
{
	/// <summary>
	/// Recepción de compra
	/// </summary>
	public class RecepcionCompraViewModel : BaseViewModel
	{
        #region ATRIBUTOS PRIVADOS

		/// <summary>
		/// Set when the instance is created, so the default date is the creation moment, time of
		/// day included, not midnight.
		/// </summary>
		private System.DateTime selectedDateFechaAlbaran = System.DateTime.Now;

		ObservableCollection<Almacen> almacenesOrigenCollection;
		ObservableCollection<Pedido> pedidosCollection;
		ObservableCollection<Proveedor> proveedoresCollection;
		ObservableCollection<Ubicacion> ubicacionesCollection;
		ObservableCollection<PedidoLinea> dataGridDatos;
        #endregion

        #region PROPIEDADES PÚBLICAS

        /// <summary>
        /// A public field rather than a property, so assigning it raises no change notification;
        /// only the constructor that takes a line sets it.
        /// </summary>
        public PedidoLinea pedidoLineaSeleccionado;
        public ObservableCollection<Almacen> AlmacenesOrigenCollection
        {
            get
            {
                return almacenesOrigenCollection;
            }
            set
            {
                almacenesOrigenCollection = value;
                OnPropertyChanged(nameof(AlmacenesOrigenCollection));
            }
        }
        public ObservableCollection<Pedido> PedidosCollection
        {
            get
            {
                return pedidosCollection;
            }
            set
            {
                pedidosCollection = value;
                OnPropertyChanged(nameof(PedidosCollection));
            }
        }
        public ObservableCollection<Proveedor> ProveedoresCollection
        {
            get
            {
                return proveedoresCollection;
            }
            set
            {
                proveedoresCollection = value;
                OnPropertyChanged(nameof(ProveedoresCollection));
            }
        }

        public ObservableCollection<Ubicacion> UbicacionesCollection
        {
            get
            {
                return ubicacionesCollection;
            }
            set
            {
                ubicacionesCollection = value;
                OnPropertyChanged(nameof(UbicacionesCollection));
            }
        }

        /// <summary>
        /// The setter notifies only when the whole collection is replaced; adding or removing items
        /// is reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<PedidoLinea> DataGridDatos
        {
            get
            {
                return dataGridDatos;
            }
            set
            {
                dataGridDatos = value;
                OnPropertyChanged(nameof(DataGridDatos));
            }
        }
        /// <summary>
		/// Propiedad fecha albarán
		/// </summary>
		public System.DateTime SelectedDateFechaAlbaran
        {
            get
            {
                return selectedDateFechaAlbaran;
            }
            set
            {
                selectedDateFechaAlbaran = value;
                OnPropertyChanged(nameof(SelectedDateFechaAlbaran));
            }
        }

        #endregion

        #region CONSTRUCTOR
        /// <summary>
		/// Constructor
		/// </summary>
		public RecepcionCompraViewModel() : base(null)
        {
			almacenesOrigenCollection = new ObservableCollection<Almacen>();
			pedidosCollection = new ObservableCollection<Pedido>();
			proveedoresCollection = new ObservableCollection<Proveedor>();
			ubicacionesCollection = new ObservableCollection<Ubicacion>();
			dataGridDatos = new ObservableCollection<PedidoLinea>();
        }

        /// <summary>
		/// Constructor con parámetros
		/// </summary>
		public RecepcionCompraViewModel(PedidoLinea lineaPedidoSeleccionado): base(null)
        {
			// This constructor creates none of the five collections, so their properties return
			// null until a setter assigns one.
			pedidoLineaSeleccionado = lineaPedidoSeleccionado;
        }
        #endregion
    }
}
