/*
 * Holds the app's fixed settings as constants: the service base address and file path, an access
 * key, the notification hub values, the remote method names grouped by module, the codes of global
 * parameters and two shared dialog titles. Two instance methods read the first stored
 * Models.Configuracion row through a new DataService and return its service URL or its version.
 * Values saved on the device therefore take precedence over cnURLBaseApi. A missing row or an
 * empty field falls back to the constant, or to an empty string for the version, and nothing is
 * cached, so each call queries the store again.
 */
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Services;

namespace TorvaRen.SYDALOR.Helpers
{
    /// <summary>
    /// Mixes constants, which are read through the type name, with two methods that need an
    /// instance; the class has no fields, so any instance behaves the same.
    /// </summary>
    public class Configuracion
    {
        /*
         *  CONSTANTES PARA LA CONEXION A LA API
         */

        public const string cnAPIKey = "<API_KEY>";
        /// <summary>
        /// Default service address, returned by URLServicioAPI only when no stored configuration
        /// supplies a non-empty UrlAPI.
        /// </summary>
        public const string cnURLBaseApi = "http://10.0.2.2:44392";

        /// <summary>
        /// Service file path with a slash at each end; the endpoint constants below are bare method
        /// names with no slashes of their own.
        /// </summary>
        public const string cnURLFicheroApi = "/API.asmx/";

        //TAG PARA LOS REGISTROS A NIVEL DE ANALISIS
        public const string TAG = "ZENBETIA-SYDALOR";

        /// <summary>
        /// Paired with NotificationHubName; both are const, so their values are compiled into the
        /// calling code and pointing the app at another hub means rebuilding it.
        /// </summary>
        public const string ListenConnectionString = "Endpoint=sb://notificaciones.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>";
        public const string NotificationHubName = "<NOTIFICATION_HUB_NAME>";

        #region ENDPOINTS USADOS EN TorvaRen.SYDALOR
        /// <summary>
        /// Values are remote method names and do not always match the constant names; for example,
        /// cnAPI_StockInsertarLineaSolicitud holds InsertComprobarLineaSolicitud, so search by
        /// value when tracing a server method.
        /// </summary>
        public const string cnAPI_Login = "GetAcceso";
        public const string cnAPI_VersionAPI = "GetVersionAPI";

        //MODULO STOCKS
        public const string cnAPI_StockInfoAlmacenes = "GetAlmacenes";
        public const string cnAPI_StockInfoUbicacionesAlmacen = "GetUbicacionesAlmacen";
        public const string cnAPI_StockInfoArticulo = "GetInfoArticulo";
        public const string cnAPI_StockInfoStockUbicacion = "GetInfoStockUbicacion";
        public const string cnAPI_StockInfoMatriculaPicking = "GetMatriculaPicking";
        public const string cnAPI_StockInfoLineasPendientesInventario = "GetLineasInventario";
        public const string cnAPI_StockExisteNSerieAlmacen = "GetExisteNSerieAlmacen";
        public const string cnAPI_StockRealizarTransferencia = "SetRealizarTransferencia";
        public const string cnAPI_StockRealizarTransferenciaMatricula = "SetRealizarTransferenciaMatricula";
        public const string cnAPI_StockInsertarLineaInventario = "SetInsertarLineaInventario";        
        public const string cnAPI_StockActualizarLineaInventario = "UpdateInsertarLineaInventario";
        public const string cnAPI_StockEliminarLineaInventario = "SetEliminarLineaInventario";
        public const string cnAPI_StockBloquearMatricula = "SetBloqueoMatricula";
        public const string cnAPI_StockDesBloquearMatricula = "SetDesBloqueoMatricula";
        public const string cnAPI_StockVerMatricula = "GetInfoStockMatricula";
        public const string cnAPI_StockVerMatriculaTodas = "GetInfoStockMatricula";
        public const string cnAPI_StockCrearUbicacionAlmacen = "SetCrearUbicacionAlmacen";        
        public const string cnAPI_StockRealizarAjuste = "SetRealizarAjuste";
        public const string cnAPI_StockRealizarAjusteMatricula = "SetRealizarAjusteMatricula";
        public const string cnAPI_StockBusquedaMatriculaInventarioCiego = "GetInfoMatriculaInventarioCiego";
        public const string cnAPI_StockRazonesBloquearMatricula = "GetRazonesBloqueoMatricula";
        public const string cnAPI_StockSolicitudTransferencia = "GetSolicitudesTransferencias";
        public const string cnAPI_StockComprobarLineaSolicitud = "GetComprobarLineaSolicitud";
        public const string cnAPI_StockObtenerLineasInsertadasSolicitud = "GetLineaInsertadasSolicitud";
        public const string cnAPI_StockInsertarLineaSolicitud = "InsertComprobarLineaSolicitud";
        public const string cnAPI_StockEliminarLineaSolicitud = "DeleteLineaSolicitud";


        //MODULO COMPRAS
        public const string cnAPI_ComprasGetPedidos = "GetPedidosCompraRecepcion";
        
        public const string cnAPI_ComprasGetPedidosProveedor = "GetPedidosCompraRecepcionProveedor";
        
        public const string cnAPI_ComprasGetInfoLineasPedidos = "GetLineaPedidosCompraArticulo";
        public const string cnAPI_ComprasInsertarLineaRecepcion = "SetInsertarLineaRecepcionCompra";
        public const string cnAPI_ComprasGetLineasRecepcionadasTerminal = "GetLineasRecepcionadasCompraTerminal";
        public const string cnAPI_ComprasRealizarTramitacionLineasRecepcionTerminal = "SetMarcarTramitadasLineasTerminal";
        public const string cnAPI_ComprasEliminarLineasLineasRecepcionTerminal = "SetEliminarLineasRecepcionTerminal";
        public const string cnAPI_ComprasGetArticulosPendientesPedidos = "GetArticulosPendientesRecepcionarPedidosCompra";

        public const string cnAPI_ComprasGetProveedoresConPedido = "GetProveedoresConPedidosCompraPendientes";

        // MODULO VENTAS
        public const string cnAPI_VentasGetPedidos = "GetPedidosVenta";
        public const string cnAPI_VentasGetLineasPedidos = "GetPedidoVentaLineas";
        public const string cnAPI_VentasGetLineasExpedidasTerminal = "GetLineasExpedidasVentaTerminal";
        public const string cnAPI_VentasEliminarLineasLineaExpedicionTerminal = "SetEliminarLineasExpedicionTerminal";
        public const string cnAPI_VentasRealizarTramitacionLineasExpedicionTerminal = "SetMarcarTramitadasLineasExpedicionTerminal";
        public const string cnAPI_VentasInsertarLineaExpedicion = "SetInsertarLineaExpedicionVenta";
        public const string cnAPI_VentasGetInfoLineasPedidos = "GetPedidoVentaLineaArticulo";

        // MODULO FABRICACION
        public const string cnAPI_FabricacionGetOrdenesFabricacion = "GetOrdenesFabricacion";
        /// <summary>
        /// Named with the Stock prefix but listed under manufacturing; the values carry the same OF
        /// suffix as RequestTransferenciaMaterialOF, whose rows are TransferenciaMaterial.
        /// </summary>
        public const string cnAPI_StockRealizarTransferenciaMaterialOF = "SetRealizarTransferenciaMaterialOF";
        public const string cnAPI_StockRealizarTransferenciaMaterialMatriculaOF = "SetRealizarTransferenciaMaterialMatriculaOF";
        public const string cnAPI_FabricacionGetOrdenesFabricacionMateriales = "GetOrdenesFabricacionMateriales";

        public const string cnAPI_FabricacionGetOrdenesFabricacionLineaMaterial = "GetOrdenesFabricacionLineaMaterial";
        public const string cnAPI_FabricacionGetOrdenesFabricacionDevolucion = "GetOrdenesFabricacionDevolucion";

        // MODULO MAESTRO
        public const string cnAPI_MaestroParametrosGlobales = "GetParametrosGlobales";

        #region MODULO ADMINISTRACION
        public const string cnAPI_AdminGrupoUsuarios = "GetGruposAplicacion";
        public const string cnAPI_AdminCrearNuevoUsuarioSYDALOR = "SetCreacionUsuario";
        public const string cnAPI_AdminListadoUsuarios = "GetUsuariosLectoras";
        #endregion
        #endregion

        #region Parametros globales
        /// <summary>
        /// Activa la lectura por camara del dispositivo
        /// </summary>
        public const string cnPARAM_LecturaPorCamaraDispositivo = "IBLECTCAM";  //Parametro global
        /// <summary>
        /// Each code below is the key of a global parameter read through
        /// Utils.GetValorParametroGlobal; OrdenFabricacionMateriales treats
        /// cnPARAM_OrdenesFabFuncionPreparaMateriales as on only when its value is exactly the text
        /// 1.
        /// </summary>
        public const string cnPARAM_AlmacenBloqueoMatricula = "IBABD";  //Parametro global
        public const string cnPARAM_GestionPorMatriculas = "IBGXM";  //Parametro global
        public const string cnPARAM_PrefijoCodigoMatriculaLector = "IBPREMATR";  //Parametro global
        public const string cnPARAM_LotePorDefectoRecepcionCompra = "IBLDFRC";  //Parametro global
        public const string cnPARAM_VisibleUbicacionRecomendada = "IBVUBIRECOM";  //Parametro global
        public const string cnPARAM_OrdenesFabFiltroDiasDesdeHoy = "IBOFDIMOST";  //Parametro global
        public const string cnPARAM_OrdenesFabFiltroDiasAtrasDesdeHoy = "IBOFDIMOSTA";  //Parametro global
        public const string cnPARAM_OrdenesFabFuncionPreparaMateriales = "IBOFPREMAT";  //Parametro global
        public const string cnPARAM_OrdenesFabAgrupacionMaterialesEnPrepara = "IBOFAGRUMT";  //Parametro global
        public const string cnPARAM_GestionPorBultos = "IBGXB";  //Parametro global
        #endregion

        #region TEXTOS GENERICOS A EMPLEAR DENTRO DE LA APP
        /// <summary>
        /// Shared dialog titles, so screens can show the same wording for errors and for
        /// information.
        /// </summary>
        public const string cnTexto_MensajeError = "Opps!! Error";
        public const string cnTexto_MensajeInformacion = "Información";
        #endregion           
        
        /// <summary>
        /// Returns UrlAPI from the stored configuration when a row exists and the field is
        /// non-empty, otherwise cnURLBaseApi; a stored row whose UrlAPI is empty or null also gives
        /// the constant.
        /// </summary>
        public string URLServicioAPI()
        {
            // A new DataService is created on each call; this class keeps nothing between calls.
            DataService ds = new Services.DataService();
            var configuracion = ds.First<Models.Configuracion>();

            // Both conditions are needed: a null row means nothing is stored, and an empty UrlAPI
            // must not replace the default address.
            if (configuracion != null && !string.IsNullOrEmpty(configuracion.UrlAPI))
            {
                return configuracion.UrlAPI;
            }
            else
            {
                return cnURLBaseApi;
            }
        }

        /// <summary>
        /// Same lookup as URLServicioAPI but for VersionAPI; the result is never null, because a
        /// missing row or an empty field gives string.Empty.
        /// </summary>
        public string VersionServicioAPI()
        {
            DataService ds = new Services.DataService();
            var configuracion = ds.First<Models.Configuracion>();

            if (configuracion != null && !string.IsNullOrEmpty(configuracion.VersionAPI))
            {
                return configuracion.VersionAPI;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
