/*
 * Request bodies for the service: each class wraps one public list field of model rows, so a batch
 * of lines, transfers, adjustments, locations or users goes out in one call. Request has no
 * members and serves only as a shared base for the warehouse transfer, adjustment and material
 * transfer wrappers.
 */
using TorvaRen.SYDALOR.Models.Administracion;
using TorvaRen.SYDALOR.Models.Fabricacion;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Models.Ventas;
using System.Collections.Generic;

namespace TorvaRen.SYDALOR.Helpers
{
    public class Request
    {
    }

    public class RequestRecepcionLineaCompra
    {
        public List<Models.Compras.PedidoCompraRecepcion> LineaRecepcion;
    }
    public class RequestInventario
    {
        public List<Inventario> LineaInventario;
    }
    public class RequestTransferenciaAlmacen : Request
    {
        public List<TransferenciaAlmacen> Transferencia;
    }
    public class RequestUbicacion
    {
        public List<Ubicacion> Ubicacion;
    }
    public class RequestAjusteAlmacen : Request
    {
        public List<Ajuste> Ajuste;
    }
    public class RequestExpedicionLineaVenta
    {
        public List<PedidoVentaExpedicion> LineaExpedicion;
    }
    public class RequestUsuarioSYDALOR
    {
        public List<UsuariosSYDALOR> Usuario;
    }    
    public class RequestTransferenciaMaterialOF : Request
    {
        public List<TransferenciaMaterial> Transferencia;
    }
}
