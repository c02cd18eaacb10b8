// Stand-in for the SYDALOR ASMX service: manufacturing calls (orders with their materials and
// operations, grouped material needs, sending material to an order).
using System.Globalization;

namespace TorvaRen.SYDALOR.Api
{
    #region Request bodies (the app's RequestTransferenciaMaterialOF)
    public class PeticionTransferenciaOF
    {
        public List<ElementoTransferenciaOF> Transferencia { get; set; }
    }

    /// <summary>
    /// The app's TransferenciaMaterial: a stock move plus the order line it prepares.
    /// </summary>
    public class ElementoTransferenciaOF : ElementoTransferencia
    {
        public string NOrden { get; set; }
        public int IDOrden { get; set; }
        public int IDOrdenEstructura { get; set; }
    }
    #endregion

    public partial class Empresa
    {
        public OrdenFabricacion BuscarOrden(int idOrden)
        {
            return OrdenesFabricacion.FirstOrDefault(o => o.IDOrden == idOrden);
        }
    }

    public static partial class Metodos
    {
        /// <summary>
        /// Order as the app reads it (the app's OrdenFabricacion); with soloPreparados only the
        /// material lines with a prepared quantity.
        /// </summary>
        private static object VistaOrden(Empresa e, OrdenFabricacion o, bool soloPreparados = false)
        {
            return new
            {
                o.IDOrden,
                NOrden = o.NOrden ?? "",
                FechaCreacion = SinZona(o.FechaCreacion),
                IDArticulo = o.IDArticulo ?? "",
                DescArticulo = e.DescArticulo(o.IDArticulo),
                o.QFabricar,
                o.QIniciada,
                o.QFabricada,
                o.QRechazada,
                o.Estado,
                FechaInicio = SinZona(o.FechaInicio),
                FechaFin = SinZona(o.FechaFin),
                IDAlmacen = o.IDAlmacen ?? "",
                Materiales = o.Materiales
                    .Where(m => !soloPreparados || m.QPreparadaApp > 0)
                    .Select(m => VistaMaterial(e, o, m))
                    .ToList(),
                Operaciones = o.Operaciones
                    .Select(op => new { op.IDOrdenRuta, op.Secuencia, o.IDOrden, IDOperacion = op.IDOperacion ?? "", DescOperacion = op.DescOperacion ?? "" })
                    .ToList(),
            };
        }

        /// <summary>
        /// Material line as the app reads it (the app's OrdenFabricacionMateriales).
        /// </summary>
        private static object VistaMaterial(Empresa e, OrdenFabricacion o, OrdenFabricacionMaterial m)
        {
            Articulo art = e.BuscarArticulo(m.IDComponente);
            return new
            {
                m.IDOrdenEstructura,
                o.IDOrden,
                NOrden = o.NOrden ?? "",
                IDComponente = m.IDComponente ?? "",
                DescArticulo = art?.DescArticulo ?? "",
                IDAlmacen = m.IDAlmacen ?? "",
                m.Cantidad,
                m.Merma,
                m.QNecesaria,
                m.QConsumida,
                m.QDescontar,
                m.QPreparadaApp,
                GestionStockPorLotes = art?.GestionStockPorLotes ?? false,
                GestionStockPorNSerie = art?.GestionStockPorNSerie ?? false,
                UbicacionRecomendada = m.UbicacionRecomendada ?? "",
            };
        }

        /// <summary>
        /// Date without zone, so the app reads it as the same local date.
        /// </summary>
        private static DateTime SinZona(DateTime fecha)
        {
            return DateTime.SpecifyKind(fecha, DateTimeKind.Unspecified);
        }

        private static DateTime FechaRequerida(Peticion p, string clave)
        {
            if (!DateTime.TryParseExact(p.Q(clave), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fecha))
            {
                throw new FalloApi("La fecha " + clave + " no es válida (aaaa-mm-dd): «" + p.Q(clave) + "».");
            }
            return fecha;
        }

        private static int IDOrdenRequerido(string texto)
        {
            if (!int.TryParse(Texto.Limpio(texto), NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) || id <= 0)
            {
                throw new FalloApi("El identificador de orden «" + Texto.Limpio(texto) + "» no es válido.");
            }
            return id;
        }

        /// <summary>
        /// Orders whose start date (date part) lies in FechaInicioDesde..FechaInicioHasta, with
        /// their materials and operations; with IDOrden only that order (not found: IsSuccess=false).
        /// </summary>
        public static object GetOrdenesFabricacion(Peticion p)
        {
            Empresa e = p.Empresa;
            DateTime desde = FechaRequerida(p, "FechaInicioDesde");
            DateTime hasta = FechaRequerida(p, "FechaInicioHasta");
            IEnumerable<OrdenFabricacion> ordenes = e.OrdenesFabricacion
                .Where(o => o.FechaInicio.Date >= desde && o.FechaInicio.Date <= hasta);
            if (p.Q("IDOrden") != "")
            {
                int id = IDOrdenRequerido(p.Q("IDOrden"));
                ordenes = ordenes.Where(o => o.IDOrden == id);
                if (!ordenes.Any())
                {
                    throw new FalloApi("La orden de fabricación " + id + " no existe o no empieza entre el "
                        + desde.ToString("dd/MM/yyyy") + " y el " + hasta.ToString("dd/MM/yyyy") + ".");
                }
            }
            return new { IsSuccess = true, Message = "", Ordenes = ordenes.Select(o => VistaOrden(e, o)).ToList() };
        }

        /// <summary>
        /// Orders with prepared material (some line with QPreparadaApp > 0); with IDOrden that
        /// order with its prepared lines (not found: IsSuccess=false).
        /// </summary>
        public static object GetOrdenesFabricacionDevolucion(Peticion p)
        {
            Empresa e = p.Empresa;
            IEnumerable<OrdenFabricacion> ordenes = e.OrdenesFabricacion.Where(o => o.Materiales.Any(m => m.QPreparadaApp > 0));
            if (p.Q("IDOrden") != "")
            {
                int id = IDOrdenRequerido(p.Q("IDOrden"));
                ordenes = ordenes.Where(o => o.IDOrden == id);
                if (!ordenes.Any())
                {
                    throw new FalloApi("La orden de fabricación " + id + " no existe o no tiene material preparado.");
                }
            }
            return new { IsSuccess = true, Message = "", Ordenes = ordenes.Select(o => VistaOrden(e, o, true)).ToList() };
        }

        /// <summary>
        /// Material needs of the orders in IDOrdenes (comma-separated), one line per component and
        /// warehouse with the quantities summed over the orders.
        /// </summary>
        public static object GetOrdenesFabricacionMateriales(Peticion p)
        {
            Empresa e = p.Empresa;
            List<OrdenFabricacion> ordenes = new List<OrdenFabricacion>();
            foreach (string parte in p.Q("IDOrdenes").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                int id = IDOrdenRequerido(parte);
                ordenes.Add(e.BuscarOrden(id) ?? throw new FalloApi("La orden de fabricación " + id + " no existe."));
            }
            if (ordenes.Count == 0)
            {
                throw new FalloApi("No se han indicado órdenes de fabricación.");
            }
            var materiales = ordenes
                .SelectMany(o => o.Materiales)
                .GroupBy(m => (Texto.Limpio(m.IDComponente).ToUpperInvariant(), Texto.Limpio(m.IDAlmacen).ToUpperInvariant()))
                .Select(g =>
                {
                    OrdenFabricacionMaterial primera = g.First();
                    Articulo art = e.BuscarArticulo(primera.IDComponente);
                    return new
                    {
                        IDOrdenEstructura = 0,
                        IDOrden = 0,
                        NOrden = "",
                        IDComponente = primera.IDComponente ?? "",
                        DescArticulo = art?.DescArticulo ?? "",
                        IDAlmacen = primera.IDAlmacen ?? "",
                        Cantidad = g.Sum(m => m.Cantidad),
                        Merma = g.Sum(m => m.Merma),
                        QNecesaria = g.Sum(m => m.QNecesaria),
                        QConsumida = g.Sum(m => m.QConsumida),
                        QDescontar = g.Sum(m => m.QDescontar),
                        QPreparadaApp = g.Sum(m => m.QPreparadaApp),
                        GestionStockPorLotes = art?.GestionStockPorLotes ?? false,
                        GestionStockPorNSerie = art?.GestionStockPorNSerie ?? false,
                        UbicacionRecomendada = primera.UbicacionRecomendada ?? "",
                    };
                })
                .ToList();
            return new { IsSuccess = true, Message = "", Materiales = materiales };
        }

        /// <summary>
        /// The material line(s) of order IDOrden for IDComponente in IDAlmacen; IsSuccess=false
        /// when the order has no such line.
        /// </summary>
        public static object GetOrdenesFabricacionLineaMaterial(Peticion p)
        {
            Empresa e = p.Empresa;
            int id = IDOrdenRequerido(p.Q("IDOrden"));
            OrdenFabricacion o = e.BuscarOrden(id) ?? throw new FalloApi("La orden de fabricación " + id + " no existe.");
            List<object> lineas = o.Materiales
                .Where(m => Texto.Igual(m.IDComponente, p.Q("IDComponente")) && Texto.Igual(m.IDAlmacen, p.Q("IDAlmacen")))
                .Select(m => VistaMaterial(e, o, m))
                .ToList();
            if (lineas.Count == 0)
            {
                throw new FalloApi("La orden " + o.NOrden + " no necesita " + p.Q("IDComponente") + " en el almacén " + p.Q("IDAlmacen") + ".");
            }
            return new { IsSuccess = true, Message = "", Materiales = lineas };
        }

        /// <summary>
        /// Sends material to orders: each element moves its quantity from the origin to the
        /// order's warehouse and adds it to the line's prepared quantity. All or nothing.
        /// </summary>
        public static object SetRealizarTransferenciaMaterialOF(Peticion p)
        {
            return TransferirMaterialOF(p, false);
        }

        /// <summary>
        /// As SetRealizarTransferenciaMaterialOF; a lot element with a pallet label takes its
        /// quantity from that label (location and lot of the label's row).
        /// </summary>
        public static object SetRealizarTransferenciaMaterialMatriculaOF(Peticion p)
        {
            return TransferirMaterialOF(p, true);
        }

        private static object TransferirMaterialOF(Peticion p, bool porMatricula)
        {
            Empresa e = p.Empresa;
            List<ElementoTransferenciaOF> lista = p.Cuerpo<PeticionTransferenciaOF>().Transferencia ?? new List<ElementoTransferenciaOF>();
            if (lista.Count == 0)
            {
                throw new FalloApi("No se ha indicado ningún movimiento de material.");
            }

            // Checks first: the order line, the item and the quantity against what is pending.
            List<(ElementoTransferenciaOF t, OrdenFabricacion o, OrdenFabricacionMaterial m)> movimientos = new List<(ElementoTransferenciaOF, OrdenFabricacion, OrdenFabricacionMaterial)>();
            foreach (ElementoTransferenciaOF t in lista)
            {
                OrdenFabricacion o = e.BuscarOrden(t.IDOrden) ?? throw new FalloApi("La orden de fabricación " + t.IDOrden + " no existe.");
                OrdenFabricacionMaterial m = o.Materiales.FirstOrDefault(x => x.IDOrdenEstructura == t.IDOrdenEstructura)
                    ?? throw new FalloApi("La línea " + t.IDOrdenEstructura + " no es de la orden " + o.NOrden + ".");
                if (!Texto.Igual(m.IDComponente, t.IDArticulo))
                {
                    throw new FalloApi("La línea " + m.IDOrdenEstructura + " de la orden " + o.NOrden + " es de " + m.IDComponente + ", no de " + Texto.Limpio(t.IDArticulo) + ".");
                }
                if (t.Cantidad <= 0)
                {
                    throw new FalloApi("La cantidad a enviar a la orden " + o.NOrden + " debe ser mayor que 0.");
                }
                double pendiente = m.QPendientePreparar - movimientos.Where(x => x.m == m).Sum(x => x.t.Cantidad);
                if (Math.Round(t.Cantidad, 2) > Math.Round(pendiente, 2))
                {
                    throw new FalloApi("A la orden " + o.NOrden + " le quedan " + Texto.Numero(Math.Max(pendiente, 0)) + " de " + m.IDComponente
                        + " por preparar; no se pueden enviar " + Texto.Numero(t.Cantidad) + ".");
                }
                if (Texto.Vacio(t.IDAlmacenDestino))
                {
                    t.IDAlmacenDestino = m.IDAlmacen;
                }
                movimientos.Add((t, o, m));
            }

            // Moves, undone together when one fails.
            List<FilaStock> copia = e.Stock.Select(f => f.Copia()).ToList();
            List<string> hechos = new List<string>();
            try
            {
                foreach (var (t, o, m) in movimientos)
                {
                    hechos.Add(o.NOrden + ": " + MoverMaterialOF(e, t, m, porMatricula));
                }
            }
            catch (FalloApi)
            {
                e.Stock = copia;
                throw;
            }
            foreach (var (t, o, m) in movimientos)
            {
                m.QPreparadaApp += t.Cantidad;
            }
            return new { IsSuccess = true, Message = "Material enviado. " + string.Join(" ", hechos) };
        }

        /// <summary>
        /// One move to the order's warehouse. Without an origin warehouse (lot items without
        /// pallet) the origin is the line's own warehouse; a plain item without destination
        /// location goes to the line's recommended location.
        /// </summary>
        private static string MoverMaterialOF(Empresa e, ElementoTransferenciaOF t, OrdenFabricacionMaterial m, bool porMatricula)
        {
            Articulo art = e.ArticuloRequerido(t.IDArticulo);
            if (!(porMatricula && art.GestionStockPorLotes && !Texto.Vacio(t.Matricula)))
            {
                if (Texto.Vacio(t.IDAlmacenOrigen))
                {
                    t.IDAlmacenOrigen = art.GestionStockPorLotes ? m.IDAlmacen : throw new FalloApi("El almacén de origen no puede estar vacío.");
                }
                if (!art.GestionStockPorLotes && Texto.Vacio(t.IDUbicacionDestino) && e.BuscarUbicacion(t.IDAlmacenDestino, m.UbicacionRecomendada) != null)
                {
                    t.IDUbicacionDestino = m.UbicacionRecomendada;
                }
                return Transferir(e, t);
            }

            Matricula mat = e.MatriculaRequerida(t.Matricula);
            if (mat.Bloqueada)
            {
                throw new FalloApi("La matrícula " + mat.Codigo + " está bloqueada.");
            }
            if (Texto.Vacio(t.Lote))
            {
                throw new FalloApi("El lote no puede estar vacío.");
            }
            string almacenOrigen = Texto.Vacio(t.IDAlmacenOrigen) ? null : e.AlmacenRequerido(t.IDAlmacenOrigen).IDAlmacen;
            string ubiOrigen = Texto.Vacio(t.IDUbicacionOrigen) ? null : Texto.Limpio(t.IDUbicacionOrigen);
            Almacen destino = e.AlmacenRequerido(t.IDAlmacenDestino);
            string ubiDestino = e.UbicacionRequerida(destino, t.IDUbicacionDestino).IDUbicacion;
            if (e.FilasStock(almacenOrigen, art.IDArticulo, ubiOrigen, Texto.Limpio(t.Lote), mat.Codigo).Count == 0)
            {
                throw new FalloApi("La matrícula " + mat.Codigo + " no tiene " + art.IDArticulo + " del lote " + Texto.Limpio(t.Lote) + ".");
            }
            string desde = "";
            foreach (FilaStock pieza in e.Sacar(almacenOrigen, art.IDArticulo, t.Cantidad, ubiOrigen, Texto.Limpio(t.Lote), mat.Codigo))
            {
                desde = pieza.IDAlmacen + " / " + pieza.IDUbicacion;
                e.Poner(destino.IDAlmacen, ubiDestino, art.IDArticulo, pieza.Lote, "", pieza.FechaCaducidad, pieza.Cantidad);
            }
            return "Transferidos " + Texto.Numero(t.Cantidad) + " x " + art.IDArticulo + " lote " + Texto.Limpio(t.Lote)
                + " de la matrícula " + mat.Codigo + " (" + desde + ") a " + destino.IDAlmacen + " / " + ubiDestino + ".";
        }
    }
}
