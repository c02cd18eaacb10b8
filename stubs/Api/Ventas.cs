// Stand-in for the SYDALOR ASMX service: sales calls (sales orders and their lines with the
// stock available to serve them, and the shipment lines each terminal records and submits).

namespace TorvaRen.SYDALOR.Api
{
    /// <summary>
    /// Shipment line recorded by a terminal against a sales order line (the app's
    /// PedidoVentaExpedicion), kept until the terminal submits it.
    /// </summary>
    public class LineaExpedicion
    {
        public int IDRegistro { get; set; }
        public string IdentDispositivo { get; set; }
        public int IDUsuario { get; set; }
        public int IDEmpresa { get; set; }
        public DateTime? FechaCreacionAudi { get; set; }
        public int IDPedido { get; set; }
        public int IDLineaPedido { get; set; }
        public string IDArticulo { get; set; }
        public string IDAlmacen { get; set; }
        public double Cantidad { get; set; }
        public string Lote { get; set; }
        public DateTime? FechaCaducidad { get; set; }
        public string IDUbicacion { get; set; }
        public string Matricula { get; set; }
        public string MatriculaPicking { get; set; }
        public bool Terminado { get; set; }
        public bool Procesado { get; set; }
        public bool GestionStockPorLotes { get; set; }
        public bool GestionStockPorNSerie { get; set; }
    }

    /// <summary>
    /// Body of SetInsertarLineaExpedicionVenta (the app's RequestExpedicionLineaVenta).
    /// </summary>
    public class PeticionExpedicion
    {
        public List<LineaExpedicion> LineaExpedicion { get; set; }
    }

    public partial class Empresa
    {
        /// <summary>
        /// Shipment lines of every terminal (submitted ones stay, marked Terminado).
        /// </summary>
        public List<LineaExpedicion> LineasExpedicion { get; set; } = new List<LineaExpedicion>();

        public PedidoVenta PedidoVentaRequerido(int idPedido)
        {
            return PedidosVenta.FirstOrDefault(x => x.IDPedido == idPedido)
                ?? throw new FalloApi("El pedido de venta " + idPedido + " no existe.");
        }

        /// <summary>
        /// Units of an item at a place (null or "" = any location / lot / label), serial units
        /// included, less what unsubmitted shipment lines already take from that same place.
        /// </summary>
        public double DisponibleExpedir(string idAlmacen, string idArticulo, string idUbicacion, string lote, string matricula)
        {
            double stock = StockVisible(idAlmacen, idArticulo, Filtro(idUbicacion), Filtro(lote), Filtro(matricula)).Sum(f => f.StockFisico);
            double reservado = LineasExpedicion
                .Where(l => !l.Terminado
                    && Texto.Igual(l.IDAlmacen, idAlmacen) && Texto.Igual(l.IDArticulo, idArticulo)
                    && Texto.Igual(l.IDUbicacion, idUbicacion) && Texto.Igual(l.Lote, lote) && Texto.Igual(l.Matricula, matricula))
                .Sum(l => l.Cantidad);
            return stock - reservado;
        }

        private static string Filtro(string valor)
        {
            return Texto.Vacio(valor) ? null : Texto.Limpio(valor);
        }

        /// <summary>
        /// Takes a shipped quantity out of stock: serial items lose that many serial units of the
        /// place, the rest go through Sacar.
        /// </summary>
        public void SacarExpedicion(LineaExpedicion l)
        {
            Articulo art = BuscarArticulo(l.IDArticulo);
            if (art != null && art.GestionStockPorNSerie)
            {
                List<NumeroSerie> series = NSeries.Where(s => Texto.Igual(s.IDAlmacen, l.IDAlmacen) && Texto.Igual(s.IDArticulo, l.IDArticulo)
                    && (Texto.Vacio(l.IDUbicacion) || Texto.Igual(s.IDUbicacion, l.IDUbicacion))).ToList();
                int unidades = (int)Math.Ceiling(l.Cantidad);
                if (series.Count < unidades)
                {
                    throw new FalloApi("Stock insuficiente de " + l.IDArticulo + " en " + l.IDAlmacen + ": hay " + series.Count + " y se piden " + Texto.Numero(l.Cantidad) + ".");
                }
                foreach (NumeroSerie s in series.Take(unidades))
                {
                    NSeries.Remove(s);
                }
                return;
            }
            Sacar(l.IDAlmacen, l.IDArticulo, l.Cantidad, Filtro(l.IDUbicacion), Filtro(l.Lote), Filtro(l.Matricula));
        }
    }

    public static partial class Metodos
    {
        private static object VistaPedidoVenta(Empresa e, PedidoVenta pv)
        {
            return new
            {
                pv.IDPedido,
                NPedido = pv.NPedido ?? "",
                PedidoCliente = pv.PedidoCliente ?? "",
                FechaPedido = DateTime.SpecifyKind(pv.FechaPedido, DateTimeKind.Unspecified),
                FechaEntrega = DateTime.SpecifyKind(pv.FechaEntrega, DateTimeKind.Unspecified),
                IDCliente = pv.IDCliente ?? "",
                DescCliente = e.Clientes.FirstOrDefault(c => Texto.Igual(c.IDCliente, pv.IDCliente))?.DescCliente ?? "",
                pv.ImpTotal,
                NumLineas = pv.Lineas.Count,
                NumLineasPdtesServir = pv.Lineas.Count(l => l.QPendiente > 0),
            };
        }

        private static object VistaLineaVenta(Empresa e, PedidoVenta pv, PedidoVentaLinea l)
        {
            Articulo art = e.BuscarArticulo(l.IDArticulo);
            List<ArticuloStock> disponibles = e.StockVisible(l.IDAlmacen, l.IDArticulo);
            // Earliest expiry first (rows without expiry last), among the rows with a location.
            string recomendada = disponibles
                .Where(s => !Texto.Vacio(s.Ubicacion))
                .OrderBy(s => s.FechaCaducidad ?? DateTime.MaxValue)
                .FirstOrDefault()?.Ubicacion ?? "";
            return new
            {
                l.IDLineaPedido,
                pv.IDPedido,
                l.IDArticulo,
                DescArticulo = art?.DescArticulo ?? "",
                l.QPedida,
                l.QServida,
                IDAlmacen = l.IDAlmacen ?? "",
                DescAlmacen = e.DescAlmacen(l.IDAlmacen),
                Estado = l.QPendiente > 0 ? 0 : 1,
                GestionStockPorLotes = art?.GestionStockPorLotes ?? false,
                GestionStockPorNSerie = art?.GestionStockPorNSerie ?? false,
                UbicacionesDisponibles = disponibles,
                UbicacionRecomendada = recomendada,
            };
        }

        private static object VistaLineaExpedicion(Empresa e, LineaExpedicion l)
        {
            return new
            {
                l.IDRegistro,
                l.IdentDispositivo,
                l.IDUsuario,
                l.IDEmpresa,
                l.FechaCreacionAudi,
                l.IDPedido,
                NPedido = e.PedidosVenta.FirstOrDefault(x => x.IDPedido == l.IDPedido)?.NPedido ?? "",
                l.IDLineaPedido,
                l.IDArticulo,
                DescArticulo = e.DescArticulo(l.IDArticulo),
                l.IDAlmacen,
                l.Cantidad,
                Lote = l.Lote ?? "",
                l.FechaCaducidad,
                IDUbicacion = l.IDUbicacion ?? "",
                Matricula = l.Matricula ?? "",
                MatriculaPicking = l.MatriculaPicking ?? "",
                l.Terminado,
                l.Procesado,
                l.GestionStockPorLotes,
                l.GestionStockPorNSerie,
            };
        }

        /// <summary>
        /// Sales orders; SoloConLineasPendientes=1 keeps those with a line still to serve.
        /// </summary>
        public static object GetPedidosVenta(Peticion p)
        {
            Empresa e = p.Empresa;
            IEnumerable<PedidoVenta> pedidos = e.PedidosVenta;
            if (p.Q("SoloConLineasPendientes") == "1")
            {
                pedidos = pedidos.Where(pv => pv.Lineas.Any(l => l.QPendiente > 0));
            }
            return new { IsSuccess = true, Message = "", Pedidos = pedidos.Select(pv => VistaPedidoVenta(e, pv)).ToList() };
        }

        /// <summary>
        /// Lines of a sales order still to serve, or all of them with SoloConLineasPendientes=0,
        /// each with the stock rows of its item in its warehouse and a recommended location.
        /// </summary>
        public static object GetPedidoVentaLineas(Peticion p)
        {
            Empresa e = p.Empresa;
            PedidoVenta pv = e.PedidoVentaRequerido(int.TryParse(p.Q("IDPedido"), out int id) ? id : 0);
            bool todas = p.Q("SoloConLineasPendientes") == "0";
            return new
            {
                IsSuccess = true,
                Message = "",
                Lineas = pv.Lineas.Where(l => todas || l.QPendiente > 0).Select(l => VistaLineaVenta(e, pv, l)).ToList(),
            };
        }

        /// <summary>
        /// Records shipment lines for this terminal; refused when the order line does not fit or
        /// the place holds less than asked (counting other unsubmitted lines from it).
        /// </summary>
        public static object SetInsertarLineaExpedicionVenta(Peticion p)
        {
            Empresa e = p.Empresa;
            List<LineaExpedicion> lineas = p.Cuerpo<PeticionExpedicion>().LineaExpedicion ?? new List<LineaExpedicion>();
            if (lineas.Count == 0)
            {
                throw new FalloApi("No se ha indicado ninguna línea.");
            }
            List<LineaExpedicion> nuevas = new List<LineaExpedicion>();
            foreach (LineaExpedicion l in lineas)
            {
                PedidoVenta pv = e.PedidoVentaRequerido(l.IDPedido);
                PedidoVentaLinea linea = pv.Lineas.FirstOrDefault(x => x.IDLineaPedido == l.IDLineaPedido)
                    ?? throw new FalloApi("La línea " + l.IDLineaPedido + " no es del pedido " + pv.NPedido + ".");
                Articulo art = e.ArticuloRequerido(l.IDArticulo);
                if (!Texto.Igual(art.IDArticulo, linea.IDArticulo))
                {
                    throw new FalloApi("El artículo " + art.IDArticulo + " no es el de la línea del pedido " + pv.NPedido + " (" + linea.IDArticulo + ").");
                }
                if (l.Cantidad <= 0)
                {
                    throw new FalloApi("La cantidad debe ser mayor que 0.");
                }
                Almacen alm = e.AlmacenRequerido(Texto.Vacio(l.IDAlmacen) ? linea.IDAlmacen : l.IDAlmacen);
                if (art.GestionStockPorLotes)
                {
                    e.UbicacionRequerida(alm, l.IDUbicacion);
                    if (Texto.Vacio(l.Lote))
                    {
                        throw new FalloApi("El lote no puede estar vacío.");
                    }
                }
                else if (!Texto.Vacio(l.IDUbicacion))
                {
                    e.UbicacionRequerida(alm, l.IDUbicacion);
                }
                string matricula = Texto.Vacio(l.Matricula) ? "" : e.MatriculaRequerida(l.Matricula).Codigo;
                string picking = Texto.Vacio(l.MatriculaPicking) ? "" : e.MatriculaRequerida(l.MatriculaPicking).Codigo;
                LineaExpedicion nueva = new LineaExpedicion
                {
                    IDRegistro = p.Datos.NuevoId(),
                    IdentDispositivo = p.Terminal,
                    IDUsuario = p.Usuario.IDUsuario,
                    IDEmpresa = e.IDBaseDatos,
                    FechaCreacionAudi = Datos.Ahora,
                    IDPedido = pv.IDPedido,
                    IDLineaPedido = linea.IDLineaPedido,
                    IDArticulo = art.IDArticulo,
                    IDAlmacen = alm.IDAlmacen,
                    Cantidad = l.Cantidad,
                    Lote = Texto.Limpio(l.Lote),
                    FechaCaducidad = l.FechaCaducidad,
                    IDUbicacion = Texto.Limpio(l.IDUbicacion),
                    Matricula = matricula,
                    MatriculaPicking = picking,
                    GestionStockPorLotes = art.GestionStockPorLotes,
                    GestionStockPorNSerie = art.GestionStockPorNSerie,
                };
                double disponible = e.DisponibleExpedir(nueva.IDAlmacen, nueva.IDArticulo, nueva.IDUbicacion, nueva.Lote, nueva.Matricula)
                    - nuevas.Where(x => Texto.Igual(x.IDAlmacen, nueva.IDAlmacen) && Texto.Igual(x.IDArticulo, nueva.IDArticulo)
                        && Texto.Igual(x.IDUbicacion, nueva.IDUbicacion) && Texto.Igual(x.Lote, nueva.Lote) && Texto.Igual(x.Matricula, nueva.Matricula))
                        .Sum(x => x.Cantidad);
                if (disponible + 0.0000001 < nueva.Cantidad)
                {
                    string donde = nueva.IDAlmacen
                        + (nueva.IDUbicacion == "" ? "" : " / " + nueva.IDUbicacion)
                        + (nueva.Lote == "" ? "" : ", lote " + nueva.Lote)
                        + (nueva.Matricula == "" ? "" : ", matrícula " + nueva.Matricula);
                    throw new FalloApi("Stock insuficiente de " + nueva.IDArticulo + " en " + donde + ": hay "
                        + Texto.Numero(Math.Max(disponible, 0)) + " disponibles y se piden " + Texto.Numero(nueva.Cantidad) + ".");
                }
                nuevas.Add(nueva);
            }
            e.LineasExpedicion.AddRange(nuevas);
            return new { IsSuccess = true, Message = nuevas.Count == 1 ? "Línea de expedición registrada." : nuevas.Count + " líneas de expedición registradas.", Registros = nuevas.Select(l => VistaLineaExpedicion(e, l)).ToList() };
        }

        /// <summary>
        /// This terminal's shipment lines not yet submitted, of one order or of all (IDPedido=-1).
        /// </summary>
        public static object GetLineasExpedidasVentaTerminal(Peticion p)
        {
            Empresa e = p.Empresa;
            int idPedido = int.TryParse(p.Q("IDPedido"), out int id) ? id : -1;
            List<object> registros = e.LineasExpedicion
                .Where(l => !l.Terminado && Texto.Igual(l.IdentDispositivo, p.Terminal) && (idPedido == -1 || l.IDPedido == idPedido))
                .Select(l => VistaLineaExpedicion(e, l))
                .ToList();
            return new { IsSuccess = true, Message = "", Registros = registros };
        }

        /// <summary>
        /// Deletes one unsubmitted shipment line of this terminal.
        /// </summary>
        public static object SetEliminarLineasExpedicionTerminal(Peticion p)
        {
            Empresa e = p.Empresa;
            int idRegistro = int.TryParse(p.Q("IDRegistro"), out int id) ? id : 0;
            LineaExpedicion l = e.LineasExpedicion.FirstOrDefault(x => x.IDRegistro == idRegistro && !x.Terminado && Texto.Igual(x.IdentDispositivo, p.Terminal))
                ?? throw new FalloApi("La línea de expedición " + p.Q("IDRegistro") + " no existe o ya está tramitada.");
            e.LineasExpedicion.Remove(l);
            return new { IsSuccess = true, Message = "Línea de expedición eliminada.", Registros = new object[0] };
        }

        /// <summary>
        /// Submits every unsubmitted shipment line of this terminal: its quantity leaves stock
        /// and is added to the served quantity of its order line. All or nothing.
        /// </summary>
        public static object SetMarcarTramitadasLineasExpedicionTerminal(Peticion p)
        {
            Empresa e = p.Empresa;
            List<LineaExpedicion> lineas = e.LineasExpedicion.Where(l => !l.Terminado && Texto.Igual(l.IdentDispositivo, p.Terminal)).ToList();
            if (lineas.Count == 0)
            {
                throw new FalloApi("No hay líneas de expedición pendientes de tramitar.");
            }
            List<FilaStock> stockAntes = e.Stock.Select(f => f.Copia()).ToList();
            List<NumeroSerie> seriesAntes = e.NSeries.ToList();
            try
            {
                foreach (LineaExpedicion l in lineas)
                {
                    e.SacarExpedicion(l);
                }
            }
            catch (FalloApi)
            {
                e.Stock = stockAntes;
                e.NSeries = seriesAntes;
                throw;
            }
            foreach (LineaExpedicion l in lineas)
            {
                PedidoVentaLinea linea = e.PedidosVenta.FirstOrDefault(x => x.IDPedido == l.IDPedido)?.Lineas.FirstOrDefault(x => x.IDLineaPedido == l.IDLineaPedido);
                if (linea != null)
                {
                    linea.QServida += l.Cantidad;
                }
                l.Terminado = true;
                l.Procesado = true;
            }
            int pedidos = lineas.Select(l => l.IDPedido).Distinct().Count();
            return new
            {
                IsSuccess = true,
                Message = "Tramitadas " + lineas.Count + (lineas.Count == 1 ? " línea" : " líneas") + " de expedición de " + pedidos + (pedidos == 1 ? " pedido." : " pedidos."),
                Registros = new object[0],
            };
        }
    }
}
