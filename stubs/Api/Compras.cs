// Stand-in for the SYDALOR ASMX service: purchase goods receipt calls (suppliers and purchase
// orders pending reception, per-terminal receipt lines, submitting and deleting them).
namespace TorvaRen.SYDALOR.Api
{
    /// <summary>
    /// Receipt line recorded by a terminal against a purchase order line (the app's
    /// PedidoCompraRecepcion). Terminado/Procesado turn true when the line is submitted.
    /// </summary>
    public class LineaRecepcionCompra
    {
        public int IDRegistro { get; set; }
        public string IdentDispositivo { get; set; } = "";
        public int IDUsuario { get; set; }
        public int IDEmpresa { get; set; }
        public DateTime? FechaCreacionAudi { get; set; }
        public int IDPedido { get; set; }
        public string NPedido { get; set; } = "";
        public int IDLineaPedido { get; set; }
        public string IDArticulo { get; set; } = "";
        public string DescArticulo { get; set; } = "";
        public string IDAlmacen { get; set; } = "";
        public double Cantidad { get; set; }
        public string Lote { get; set; } = "";
        public DateTime? FechaCaducidad { get; set; }
        public string IDUbicacion { get; set; } = "";
        public string NAlbaran { get; set; } = "";
        public DateTime? FechaAlbaran { get; set; }
        public string Matricula { get; set; } = "";
        public bool Terminado { get; set; }
        public bool Procesado { get; set; }
        public bool GestionStockPorLotes { get; set; }
        public bool GestionStockPorNSerie { get; set; }
    }

    /// <summary>
    /// Body of SetInsertarLineaRecepcionCompra (the app's RequestRecepcionLineaCompra).
    /// </summary>
    public class PeticionRecepcionCompra
    {
        public List<LineaRecepcionCompra> LineaRecepcion { get; set; }
    }

    public partial class Empresa
    {
        /// <summary>
        /// Receipt lines of every terminal (submitted ones stay, with Terminado=true).
        /// </summary>
        public List<LineaRecepcionCompra> LineasRecepcionCompra { get; set; } = new List<LineaRecepcionCompra>();

        /// <summary>
        /// Still to receive on an order line as a terminal sees it: ordered − received − that
        /// terminal's unsubmitted receipt lines.
        /// </summary>
        public double PendienteRecepcion(PedidoCompra pc, PedidoCompraLinea l, string terminal)
        {
            return l.QPendiente - LineasRecepcionCompra
                .Where(r => !r.Terminado && r.IDPedido == pc.IDPedido && r.IDLineaPedido == l.IDLineaPedido && Texto.Igual(r.IdentDispositivo, terminal))
                .Sum(r => r.Cantidad);
        }
    }

    public static partial class Metodos
    {
        private static object LineaPendiente(Empresa e, PedidoCompra pc, PedidoCompraLinea l, double pendiente)
        {
            Articulo art = e.BuscarArticulo(l.IDArticulo);
            return new
            {
                pc.IDPedido,
                pc.NPedido,
                l.IDLineaPedido,
                l.IDArticulo,
                DescArticulo = art?.DescArticulo ?? "",
                QPedida = pendiente,
                GestionStockPorLotes = art?.GestionStockPorLotes ?? false,
                GestionStockPorNSerie = art?.GestionStockPorNSerie ?? false,
            };
        }

        private static IEnumerable<LineaRecepcionCompra> LineasTerminal(Peticion p, Empresa e)
        {
            return e.LineasRecepcionCompra.Where(r => !r.Terminado && Texto.Igual(r.IdentDispositivo, p.Terminal));
        }

        /// <summary>
        /// Suppliers with a purchase order still to receive in the warehouse.
        /// </summary>
        public static object GetProveedoresConPedidosCompraPendientes(Peticion p)
        {
            Empresa e = p.Empresa;
            Almacen a = e.AlmacenRequerido(p.Q("IDAlmacen"));
            return new
            {
                IsSuccess = true,
                Message = "",
                Proveedores = e.Proveedores
                    .Where(pr => e.PedidosCompra.Any(pc => Texto.Igual(pc.IDProveedor, pr.IDProveedor)
                        && Texto.Igual(pc.IDAlmacen, a.IDAlmacen) && pc.Lineas.Any(l => l.QPendiente > 0)))
                    .Select(pr => new { pr.IDProveedor, pr.DescProveedor })
                    .ToList(),
            };
        }

        /// <summary>
        /// Purchase orders of a supplier with lines still to receive (any warehouse).
        /// </summary>
        public static object GetPedidosCompraRecepcionProveedor(Peticion p)
        {
            Empresa e = p.Empresa;
            return new
            {
                IsSuccess = true,
                Message = "",
                Pedidos = e.PedidosCompra
                    .Where(pc => Texto.Igual(pc.IDProveedor, p.Q("IDProveedor")) && pc.Lineas.Any(l => l.QPendiente > 0))
                    .Select(pc => new { pc.IDPedido, pc.NPedido })
                    .ToList(),
            };
        }

        /// <summary>
        /// Lines of an order still to receive for this terminal; QPedida is the pending quantity.
        /// </summary>
        public static object GetArticulosPendientesRecepcionarPedidosCompra(Peticion p)
        {
            Empresa e = p.Empresa;
            PedidoCompra pc = int.TryParse(p.Q("IDPedido"), out int id) ? e.PedidosCompra.FirstOrDefault(x => x.IDPedido == id) : null;
            if (pc == null)
            {
                throw new FalloApi("El pedido de compra " + p.Q("IDPedido") + " no existe.");
            }
            List<object> lineas = new List<object>();
            foreach (PedidoCompraLinea l in pc.Lineas)
            {
                double pendiente = e.PendienteRecepcion(pc, l, p.Terminal);
                if (pendiente > 0.0000001)
                {
                    lineas.Add(LineaPendiente(e, pc, l, pendiente));
                }
            }
            return new { IsSuccess = true, Message = "", InfoLinea = lineas };
        }

        /// <summary>
        /// One order line (by order number, line and item) with its pending quantity for this
        /// terminal.
        /// </summary>
        public static object GetLineaPedidosCompraArticulo(Peticion p)
        {
            Empresa e = p.Empresa;
            PedidoCompra pc = e.PedidosCompra.FirstOrDefault(x => Texto.Igual(x.NPedido, p.Q("NPedido")));
            PedidoCompraLinea l = pc?.Lineas.FirstOrDefault(x => x.IDLineaPedido.ToString() == p.Q("IDLineaPedido") && Texto.Igual(x.IDArticulo, p.Q("IDArticulo")));
            if (l == null)
            {
                throw new FalloApi("No existe la línea " + p.Q("IDLineaPedido") + " del artículo " + p.Q("IDArticulo") + " en el pedido " + p.Q("NPedido") + ".");
            }
            return new { IsSuccess = true, Message = "", InfoLinea = new[] { LineaPendiente(e, pc, l, e.PendienteRecepcion(pc, l, p.Terminal)) } };
        }

        /// <summary>
        /// Records receipt lines for this terminal (not yet in stock: see
        /// SetMarcarTramitadasLineasTerminal). Receiving more than pending is allowed.
        /// </summary>
        public static object SetInsertarLineaRecepcionCompra(Peticion p)
        {
            Empresa e = p.Empresa;
            List<LineaRecepcionCompra> lineas = p.Cuerpo<PeticionRecepcionCompra>().LineaRecepcion ?? new List<LineaRecepcionCompra>();
            if (lineas.Count == 0)
            {
                throw new FalloApi("No se ha indicado ninguna línea de recepción.");
            }
            foreach (LineaRecepcionCompra r in lineas)
            {
                PedidoCompra pc = e.PedidosCompra.FirstOrDefault(x => x.IDPedido == r.IDPedido)
                    ?? throw new FalloApi("El pedido de compra " + r.IDPedido + " no existe.");
                PedidoCompraLinea l = pc.Lineas.FirstOrDefault(x => x.IDLineaPedido == r.IDLineaPedido)
                    ?? throw new FalloApi("La línea " + r.IDLineaPedido + " no existe en el pedido " + pc.NPedido + ".");
                if (!Texto.Igual(l.IDArticulo, r.IDArticulo))
                {
                    throw new FalloApi("El artículo " + r.IDArticulo + " no es el de la línea " + l.IDLineaPedido + " del pedido " + pc.NPedido + ".");
                }
                Almacen a = e.AlmacenRequerido(r.IDAlmacen);
                if (r.Cantidad <= 0)
                {
                    throw new FalloApi("La cantidad debe ser mayor que 0.");
                }
                if (e.ArticuloRequerido(l.IDArticulo).GestionStockPorLotes)
                {
                    if (Texto.Vacio(r.Lote))
                    {
                        throw new FalloApi("El lote no puede estar vacío.");
                    }
                    e.UbicacionRequerida(a, r.IDUbicacion);
                }
                else if (!Texto.Vacio(r.IDUbicacion))
                {
                    e.UbicacionRequerida(a, r.IDUbicacion);
                }
                if (!Texto.Vacio(r.Matricula))
                {
                    Matricula m = e.MatriculaRequerida(r.Matricula);
                    if (m.Bloqueada)
                    {
                        throw new FalloApi("La matrícula " + m.Codigo + " está bloqueada.");
                    }
                }
            }
            foreach (LineaRecepcionCompra r in lineas)
            {
                PedidoCompra pc = e.PedidosCompra.First(x => x.IDPedido == r.IDPedido);
                Articulo art = e.BuscarArticulo(r.IDArticulo);
                e.LineasRecepcionCompra.Add(new LineaRecepcionCompra
                {
                    IDRegistro = p.Datos.NuevoId(),
                    IdentDispositivo = p.Terminal,
                    IDUsuario = p.Usuario.IDUsuario,
                    IDEmpresa = e.IDBaseDatos,
                    FechaCreacionAudi = Datos.Ahora,
                    IDPedido = pc.IDPedido,
                    NPedido = pc.NPedido,
                    IDLineaPedido = r.IDLineaPedido,
                    IDArticulo = art.IDArticulo,
                    DescArticulo = art.DescArticulo,
                    IDAlmacen = e.BuscarAlmacen(r.IDAlmacen).IDAlmacen,
                    Cantidad = r.Cantidad,
                    Lote = art.GestionStockPorLotes ? Texto.Limpio(r.Lote) : "",
                    FechaCaducidad = art.GestionStockPorLotes ? r.FechaCaducidad : null,
                    IDUbicacion = Texto.Limpio(r.IDUbicacion),
                    NAlbaran = Texto.Limpio(r.NAlbaran),
                    FechaAlbaran = r.FechaAlbaran,
                    Matricula = Texto.Vacio(r.Matricula) ? "" : e.BuscarMatricula(r.Matricula).Codigo,
                    GestionStockPorLotes = art.GestionStockPorLotes,
                    GestionStockPorNSerie = art.GestionStockPorNSerie,
                });
            }
            return new { IsSuccess = true, Message = lineas.Count + " línea(s) de recepción registrada(s).", Registros = new object[0] };
        }

        /// <summary>
        /// This terminal's receipt lines: not yet submitted (Terminado=0, as the app asks) or
        /// submitted (Terminado=1).
        /// </summary>
        public static object GetLineasRecepcionadasCompraTerminal(Peticion p)
        {
            Empresa e = p.Empresa;
            bool terminado = p.Q("Terminado") == "1";
            return new
            {
                IsSuccess = true,
                Message = "",
                Registros = e.LineasRecepcionCompra
                    .Where(r => r.Terminado == terminado && Texto.Igual(r.IdentDispositivo, p.Terminal))
                    .ToList(),
            };
        }

        /// <summary>
        /// Submits this terminal's receipt lines: each adds its quantity to stock and to the
        /// order line's received quantity.
        /// </summary>
        public static object SetMarcarTramitadasLineasTerminal(Peticion p)
        {
            Empresa e = p.Empresa;
            List<LineaRecepcionCompra> lineas = LineasTerminal(p, e).ToList();
            if (lineas.Count == 0)
            {
                throw new FalloApi("No hay líneas recepcionadas pendientes de tramitar.");
            }
            foreach (LineaRecepcionCompra r in lineas)
            {
                string ubicacion = Texto.Vacio(r.IDUbicacion) ? e.UbicacionPorDefecto(r.IDAlmacen, r.IDArticulo) : r.IDUbicacion;
                e.Poner(r.IDAlmacen, ubicacion, r.IDArticulo, r.Lote, r.Matricula, r.FechaCaducidad, r.Cantidad);
                e.PedidosCompra.First(x => x.IDPedido == r.IDPedido).Lineas.First(x => x.IDLineaPedido == r.IDLineaPedido).QRecibida += r.Cantidad;
                r.Terminado = true;
                r.Procesado = true;
            }
            return new { IsSuccess = true, Message = lineas.Count + " línea(s) tramitada(s).", Registros = new object[0] };
        }

        /// <summary>
        /// Deletes one unsubmitted receipt line of this terminal by IDRegistro, or all of them
        /// with IDRegistro=0.
        /// </summary>
        public static object SetEliminarLineasRecepcionTerminal(Peticion p)
        {
            Empresa e = p.Empresa;
            if (!int.TryParse(p.Q("IDRegistro"), out int id))
            {
                throw new FalloApi("Indique la línea de recepción a eliminar.");
            }
            List<LineaRecepcionCompra> borrar = LineasTerminal(p, e).Where(r => id == 0 || r.IDRegistro == id).ToList();
            if (id != 0 && borrar.Count == 0)
            {
                throw new FalloApi("No existe la línea de recepción " + id + " sin tramitar en este terminal.");
            }
            e.LineasRecepcionCompra.RemoveAll(r => borrar.Contains(r));
            return new { IsSuccess = true, Message = borrar.Count + " línea(s) de recepción eliminada(s).", Registros = new object[0] };
        }
    }
}
