/*
 * Reply shapes for the service calls. Every other class derives from Response, so each reply
 * carries IsSuccess and Message, and most add one or two lists named after the rows they return.
 * Classes with no extra members, such as ResponseAjuste and ResponseTransferencia, report only the
 * outcome. The list properties have no initializers, so they stay null unless the deserialized
 * reply fills them.
 */
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Models.Administracion;
using TorvaRen.SYDALOR.Models.Compras;
using TorvaRen.SYDALOR.Models.Fabricacion;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Models.Ventas;
using System.Collections.Generic;

namespace TorvaRen.SYDALOR.Helpers
{
    /// <summary>
    /// Outcome fields shared by all replies; until they are set, IsSuccess is false and Message is
    /// null.
    /// </summary>
    public class Response
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
    public class ResponsePedido : Response
    {
        public List<Pedido> Pedidos { get; set; }
    }

    public class ResponsePedidoVenta : Response
    {
        public List<PedidoVenta> Pedidos { get; set; }
    }

    public class ResponseLineasPedidoVenta : Response
    {
        public List<PedidoVentaLinea> Lineas { get; set; }
    }

    public class ResponsePedidoLinea : Response
    {
        public List<PedidoLinea> InfoLinea { get; set; }
    }
    public class ResponseRecepcionPedidoCompra : Response
    {
        public List<Models.Compras.PedidoCompraRecepcion> Registros { get; set; }
    }
    public class ResponseMatriculaPicking : Response
    {
        public List<MatriculaPicking> RegistroMatriculas { get; set; }
    }
    public class ResponseInventario : Response
    {
        public List<Inventario> Registros { get; set; }
    }
    public class ResponseMatriculaInventarioCiego : Response
    {
        public List<MatriculaInventarioCiego> Registros { get; set; }
    }
    public class ResponseRazonesBloqueoMatricula : Response
    {
        public List<RazonesBloqueoMatricula> RazonesBloqueo { get; set; }
    }
    /// <summary>
    /// Carries both warehouses and locations in one type; either list stays null when a reply omits
    /// it.
    /// </summary>
    public class ResponseAlmacen : Response
    {
        public List<Almacen> Almacenes { get; set; }

        public List<Ubicacion> Ubicaciones { get; set; }
    }
    public class ResponseAjuste : Response
    {

    }
    /// <summary>
    /// Article data and its stock rows come back together, so one reply gives the article in
    /// InfoArticulo and its stock by warehouse, location and lot in StockArticulo.
    /// </summary>
    public class ResponseArticulo : Response
    {
        public List<Articulo> InfoArticulo { get; set; }

        public List<ArticuloStock> StockArticulo { get; set; }
    }
    public class ResponseProveedor : Response
    {
        public List<Proveedor> Proveedores { get; set; }
    }
    public class ResponseExpedicionPedidoVenta : Response
    {
        public List<Models.Ventas.PedidoVentaExpedicion> Registros { get; set; }
    }
    public class ResponseGruposUsuario : Response
    {
        public List<GruposUsuario> Registros { get; set; }
    }
    public class ResponseOrdenFabricacion : Response
    {
        public List<OrdenFabricacion> Ordenes { get; set; }
    }
    public class ResponseOrdenFabricacionMateriales : Response
    {
        public List<OrdenFabricacionMateriales> Materiales { get; set; }
    }
    public class ResponseParametro : Response
    {
        public List<Models.ParametrosGlobales> Parametros { get; set; }
    }
    /// <summary>
    /// Login answer: the user (first row), the user's companies and the screens the user may open.
    /// </summary>
    public class ResponseUsuario : Response
    {
        public List<User> Usuarios { get; set; }

        public List<UserEmpresas> EmpresasUsuario { get; set; }

        public List<UserPantallas> PantallasUsuario { get; set; }
    }
    public class ResponseUsuarioSYDALOR : Response
    {
        public List<UsuariosSYDALOR> Registros { get; set; }
    }
    /// <summary>
    /// Transfers return only the success flag and message.
    /// </summary>
    public class ResponseTransferencia : Response
    {

    }
    public class ResponseSolicitudesTransferencia : Response
    {
        public List<Solicitud> SolicitudesTransferencia { get; set; }
    }
    /// <summary>
    /// Uses the same property name, SolicitudesTransferencia, as the class above but holds stored
    /// request lines, so the two reply types cannot stand in for each other when deserializing.
    /// </summary>
    public class ResponseSolicitudesTransferenciaAlmacenada : Response
    {
        public List<SolicitudTransferenciaAlmacenada> SolicitudesTransferencia { get; set; }
    }
}
