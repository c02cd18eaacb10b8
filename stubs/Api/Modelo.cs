// Stand-in for the SYDALOR ASMX service: the in-memory state (the ERP data behind the service),
// loaded fresh from datos.json each time a server is created. Datos and Empresa are partial so
// each module can add its own members in its own file.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TorvaRen.SYDALOR.Api
{
    /// <summary>
    /// Failure of a call: the dispatcher answers IsSuccess=false with this Message (status
    /// CodigoHttp, 200 unless a caller reads only the status).
    /// </summary>
    public class FalloApi : Exception
    {
        public int CodigoHttp { get; }

        public FalloApi(string mensaje, int codigoHttp = 200) : base(mensaje)
        {
            CodigoHttp = codigoHttp;
        }
    }

    /// <summary>
    /// Whole state: screens, user groups, users and companies.
    /// </summary>
    public partial class Datos
    {
        public List<Pantalla> Pantallas { get; set; } = new List<Pantalla>();
        public List<GrupoUsuario> Grupos { get; set; } = new List<GrupoUsuario>();
        public List<UsuarioSYDALOR> Usuarios { get; set; } = new List<UsuarioSYDALOR>();
        public List<Empresa> Empresas { get; set; } = new List<Empresa>();
        /// <summary>
        /// Next id handed out by NuevoId (registry lines, users...): one counter for everything.
        /// </summary>
        public int SiguienteId { get; set; } = 1000;

        public int NuevoId()
        {
            return SiguienteId++;
        }

        /// <summary>
        /// Local time to the second, without zone (written as "yyyy-MM-ddTHH:mm:ss").
        /// </summary>
        public static DateTime Ahora
        {
            get
            {
                DateTime ahora = DateTime.Now;
                return new DateTime(ahora.Ticks - ahora.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Unspecified);
            }
        }

        public static readonly JsonSerializerOptions OpcionesLectura = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
        };

        public static Datos Cargar(string ruta)
        {
            return JsonSerializer.Deserialize<Datos>(File.ReadAllText(ruta), OpcionesLectura);
        }

        public UsuarioSYDALOR BuscarUsuario(string usuario)
        {
            return Usuarios.FirstOrDefault(u => Texto.Igual(u.Usuario, usuario));
        }

        public GrupoUsuario BuscarGrupo(int idGrupo)
        {
            return Grupos.FirstOrDefault(g => g.IDGrupo == idGrupo);
        }

        public Empresa BuscarEmpresa(int idBaseDatos)
        {
            return Empresas.FirstOrDefault(e => e.IDBaseDatos == idBaseDatos);
        }
    }

    /// <summary>
    /// A screen the user may open: Tipo 1 = menu section (STK, COM...), 2 = screen (STK_INV...).
    /// </summary>
    public class Pantalla
    {
        public int IDPantalla { get; set; }
        public string ClaveKey { get; set; }
        public int Tipo { get; set; }
        public string DescEnSYDALOR { get; set; }
    }

    /// <summary>
    /// User group; Pantallas holds the ClaveKey of each screen of the group.
    /// </summary>
    public class GrupoUsuario
    {
        public int IDGrupo { get; set; }
        public string DescGrupo { get; set; }
        public List<string> Pantallas { get; set; } = new List<string>();
    }

    /// <summary>
    /// Terminal user; Empresas holds the IDBaseDatos of the companies the user may work in.
    /// </summary>
    public class UsuarioSYDALOR
    {
        public int IDUsuario { get; set; }
        public string Usuario { get; set; }
        public string Password { get; set; }
        public string NombreUsuario { get; set; }
        public int IDGrupo { get; set; }
        public string IDOperario { get; set; }
        public bool Activo { get; set; } = true;
        public DateTime? FechaCreacion { get; set; }
        public DateTime? UltimoLogin { get; set; }
        public List<int> Empresas { get; set; } = new List<int>();
    }

    /// <summary>
    /// One company (database) of the ERP with its global parameters and its own data.
    /// </summary>
    public partial class Empresa
    {
        public int IDBaseDatos { get; set; }
        public string NombreEmpresa { get; set; }
        /// <summary>
        /// Global parameters (IBGXM, IBPREMATR...): code → value as text.
        /// </summary>
        public Dictionary<string, string> Parametros { get; set; } = new Dictionary<string, string>();

        // Stocks
        public List<Almacen> Almacenes { get; set; } = new List<Almacen>();
        public List<Articulo> Articulos { get; set; } = new List<Articulo>();
        /// <summary>
        /// Stock of plain and lot items by warehouse/location/item/lot/pallet label.
        /// </summary>
        public List<FilaStock> Stock { get; set; } = new List<FilaStock>();
        /// <summary>
        /// Serial numbers in stock (the stock of serial items is these, one unit each).
        /// </summary>
        public List<NumeroSerie> NSeries { get; set; } = new List<NumeroSerie>();
        /// <summary>
        /// Pallet labels known to the ERP (their contents are the Stock rows that carry the code).
        /// </summary>
        public List<Matricula> Matriculas { get; set; } = new List<Matricula>();
        public List<RazonBloqueo> RazonesBloqueo { get; set; } = new List<RazonBloqueo>();
        public List<LineaInventario> LineasInventario { get; set; } = new List<LineaInventario>();
        public List<SolicitudTransferencia> SolicitudesTransferencia { get; set; } = new List<SolicitudTransferencia>();
        public List<LineaSolicitud> LineasSolicitud { get; set; } = new List<LineaSolicitud>();

        // Compras
        public List<Proveedor> Proveedores { get; set; } = new List<Proveedor>();
        public List<PedidoCompra> PedidosCompra { get; set; } = new List<PedidoCompra>();

        // Ventas
        public List<Cliente> Clientes { get; set; } = new List<Cliente>();
        public List<PedidoVenta> PedidosVenta { get; set; } = new List<PedidoVenta>();

        // Fabricación
        public List<OrdenFabricacion> OrdenesFabricacion { get; set; } = new List<OrdenFabricacion>();

        /// <summary>
        /// Value of a global parameter, "" when missing.
        /// </summary>
        public string Parametro(string id)
        {
            return Parametros.TryGetValue(id, out string valor) && valor != null ? valor : "";
        }

        public Almacen BuscarAlmacen(string idAlmacen)
        {
            return Almacenes.FirstOrDefault(a => Texto.Igual(a.IDAlmacen, idAlmacen));
        }

        public Ubicacion BuscarUbicacion(string idAlmacen, string idUbicacion)
        {
            return BuscarAlmacen(idAlmacen)?.Ubicaciones.FirstOrDefault(u => Texto.Igual(u.IDUbicacion, idUbicacion));
        }

        public Articulo BuscarArticulo(string idArticulo)
        {
            return Articulos.FirstOrDefault(a => Texto.Igual(a.IDArticulo, idArticulo));
        }

        /// <summary>
        /// Pallet label by code. The code may arrive with the reader prefix (IBPREMATR) or without
        /// it; the labels are stored without it.
        /// </summary>
        public Matricula BuscarMatricula(string codigo)
        {
            string limpio = Texto.Limpio(codigo);
            if (limpio == "")
            {
                return null;
            }
            Matricula m = Matriculas.FirstOrDefault(x => Texto.Igual(x.Codigo, limpio));
            string prefijo = Parametro("IBPREMATR");
            if (m == null && prefijo != "" && limpio.StartsWith(prefijo, StringComparison.OrdinalIgnoreCase))
            {
                string sinPrefijo = limpio.Substring(prefijo.Length);
                m = Matriculas.FirstOrDefault(x => Texto.Igual(x.Codigo, sinPrefijo));
            }
            return m;
        }

        public string DescAlmacen(string idAlmacen)
        {
            return BuscarAlmacen(idAlmacen)?.DescAlmacen ?? "";
        }

        public string DescArticulo(string idArticulo)
        {
            return BuscarArticulo(idArticulo)?.DescArticulo ?? "";
        }

        #region Movimientos de stock (shared by every module)
        /// <summary>
        /// Stock rows of an item in a warehouse; a null filter matches any value, "" matches only
        /// an empty value. Rows without label come first, then by location.
        /// </summary>
        public List<FilaStock> FilasStock(string idAlmacen, string idArticulo, string idUbicacion = null, string lote = null, string matricula = null)
        {
            return Stock
                .Where(f => f.Cantidad > 0
                    && (idAlmacen == null || Texto.Igual(f.IDAlmacen, idAlmacen))
                    && (idArticulo == null || Texto.Igual(f.IDArticulo, idArticulo))
                    && (idUbicacion == null || Texto.Igual(f.IDUbicacion, idUbicacion))
                    && (lote == null || Texto.Igual(f.Lote, lote))
                    && (matricula == null || Texto.Igual(f.Matricula, matricula)))
                .OrderBy(f => string.IsNullOrEmpty(f.Matricula) ? 0 : 1)
                .ThenBy(f => f.IDUbicacion ?? "")
                .ToList();
        }

        /// <summary>
        /// Takes a quantity of an item out of the matching rows (see FilasStock). Fails, without
        /// changing anything, when they hold less. Returns the pieces taken (with lot, expiry,
        /// location and label of their row).
        /// </summary>
        public List<FilaStock> Sacar(string idAlmacen, string idArticulo, double cantidad, string idUbicacion = null, string lote = null, string matricula = null)
        {
            List<FilaStock> filas = FilasStock(idAlmacen, idArticulo, idUbicacion, lote, matricula);
            double disponible = filas.Sum(f => f.Cantidad);
            if (disponible + 0.0000001 < cantidad)
            {
                string donde = idAlmacen
                    + (string.IsNullOrEmpty(idUbicacion) ? "" : " / " + idUbicacion)
                    + (string.IsNullOrEmpty(lote) ? "" : ", lote " + lote)
                    + (string.IsNullOrEmpty(matricula) ? "" : ", matrícula " + matricula);
                throw new FalloApi("Stock insuficiente de " + idArticulo + " en " + donde + ": hay "
                    + Texto.Numero(disponible) + " y se piden " + Texto.Numero(cantidad) + ".");
            }
            List<FilaStock> sacado = new List<FilaStock>();
            double resto = cantidad;
            foreach (FilaStock f in filas)
            {
                if (resto <= 0)
                {
                    break;
                }
                double parte = Math.Min(f.Cantidad, resto);
                f.Cantidad -= parte;
                resto -= parte;
                FilaStock pieza = f.Copia();
                pieza.Cantidad = parte;
                sacado.Add(pieza);
            }
            Stock.RemoveAll(f => f.Cantidad <= 0.0000001);
            return sacado;
        }

        /// <summary>
        /// Adds a quantity to the row with this key (warehouse, location, item, lot, label),
        /// creating it when missing.
        /// </summary>
        public FilaStock Poner(string idAlmacen, string idUbicacion, string idArticulo, string lote, string matricula, DateTime? fechaCaducidad, double cantidad)
        {
            FilaStock fila = Stock.FirstOrDefault(f => Texto.Igual(f.IDAlmacen, idAlmacen)
                && Texto.Igual(f.IDUbicacion, idUbicacion)
                && Texto.Igual(f.IDArticulo, idArticulo)
                && Texto.Igual(f.Lote, lote)
                && Texto.Igual(f.Matricula, matricula));
            if (fila == null)
            {
                fila = new FilaStock
                {
                    IDAlmacen = idAlmacen,
                    IDUbicacion = idUbicacion ?? "",
                    IDArticulo = idArticulo,
                    Lote = lote ?? "",
                    Matricula = matricula ?? "",
                    FechaCaducidad = fechaCaducidad,
                };
                Stock.Add(fila);
            }
            if (fila.FechaCaducidad == null)
            {
                fila.FechaCaducidad = fechaCaducidad;
            }
            fila.Cantidad += cantidad;
            return fila;
        }

        public NumeroSerie BuscarNSerie(string idArticulo, string nSerie)
        {
            return NSeries.FirstOrDefault(s => Texto.Igual(s.IDArticulo, idArticulo) && Texto.Igual(s.NSerie, nSerie));
        }
        #endregion
    }

    public class Almacen
    {
        public string IDAlmacen { get; set; }
        public string DescAlmacen { get; set; }
        public List<Ubicacion> Ubicaciones { get; set; } = new List<Ubicacion>();
    }

    public class Ubicacion
    {
        public string IDUbicacion { get; set; }
        public string DescUbicacion { get; set; }
    }

    public class Articulo
    {
        public string IDArticulo { get; set; }
        public string DescArticulo { get; set; }
        public bool GestionStockPorLotes { get; set; }
        public bool GestionStockPorNSerie { get; set; }
        public string DescEstadoArticulo { get; set; } = "";
    }

    /// <summary>
    /// Quantity of an item in a warehouse location, by lot and pallet label ("" = none).
    /// </summary>
    public class FilaStock
    {
        public string IDAlmacen { get; set; }
        public string IDUbicacion { get; set; } = "";
        public string IDArticulo { get; set; }
        public string Lote { get; set; } = "";
        public string Matricula { get; set; } = "";
        public DateTime? FechaCaducidad { get; set; }
        public double Cantidad { get; set; }

        public FilaStock Copia()
        {
            return (FilaStock)MemberwiseClone();
        }
    }

    /// <summary>
    /// One serial-numbered unit in stock.
    /// </summary>
    public class NumeroSerie
    {
        public string IDAlmacen { get; set; }
        public string IDUbicacion { get; set; } = "";
        public string IDArticulo { get; set; }
        public string NSerie { get; set; }
    }

    /// <summary>
    /// Pallet label (matrícula), stored without the reader prefix; blocked with a reason code.
    /// </summary>
    public class Matricula
    {
        public string Codigo { get; set; }
        public bool Bloqueada { get; set; }
        public string CodBloqueo { get; set; } = "";
    }

    public class RazonBloqueo
    {
        public string CodigoBloqueo { get; set; }
        public string Descripcion { get; set; }
    }

    /// <summary>
    /// Pending inventory count line, shaped as the app's Inventario.
    /// </summary>
    public class LineaInventario
    {
        public int IDRegistro { get; set; }
        public string IdentDispositivo { get; set; }
        public int IDUsuario { get; set; }
        public int IDEmpresa { get; set; }
        public DateTime? FechaCreacionAudi { get; set; }
        public DateTime? FechaInventario { get; set; }
        public string IDArticulo { get; set; }
        public string IDAlmacen { get; set; }
        public double Cantidad { get; set; }
        public string Lote { get; set; }
        public DateTime? FechaCaducidad { get; set; }
        public string IDUbicacion { get; set; }
        public bool Inventariado { get; set; }
        public bool GestionStockPorLotes { get; set; }
        public bool GestionStockPorNSerie { get; set; }
        public string Matricula { get; set; }
        public string TipoInventario { get; set; }
    }

    /// <summary>
    /// Transfer request between warehouses/shops; IdSolicitud is a GUID text.
    /// </summary>
    public class SolicitudTransferencia
    {
        public string IdSolicitud { get; set; }
        public string NSolicitud { get; set; }
        public string IDAlmacenOrigen { get; set; }
        public string IDAlmacenDestino { get; set; }
        public bool Cerrada { get; set; }
        public List<LineaSolicitudPedida> Lineas { get; set; } = new List<LineaSolicitudPedida>();
    }

    /// <summary>
    /// Requested quantity of an item in a transfer request.
    /// </summary>
    public class LineaSolicitudPedida
    {
        public string IDArticulo { get; set; }
        public double Cantidad { get; set; }
    }

    /// <summary>
    /// Line inserted by a terminal against a transfer request (the app's
    /// SolicitudTransferenciaAlmacenada: Cantidad and FechaCreacionAudi travel as text).
    /// </summary>
    public class LineaSolicitud
    {
        public int IDRegistro { get; set; }
        public string NSolicitud { get; set; }
        public string IDSolicitud { get; set; }
        public string IDArticulo { get; set; }
        public string DescArticulo { get; set; }
        public string Cantidad { get; set; }
        public int IDUsuario { get; set; }
        public int IDEmpresa { get; set; }
        public string FechaCreacionAudi { get; set; }
        public bool Procesada { get; set; }
        public string IdentDispositivo { get; set; }
    }

    #region Compras
    public class Proveedor
    {
        public string IDProveedor { get; set; }
        public string DescProveedor { get; set; }
    }

    /// <summary>
    /// Purchase order to a supplier, received into one warehouse. DiasPedido: order date as days
    /// from today.
    /// </summary>
    public class PedidoCompra
    {
        public int IDPedido { get; set; }
        public string NPedido { get; set; }
        public string IDProveedor { get; set; }
        public string IDAlmacen { get; set; }
        public int DiasPedido { get; set; }
        public List<PedidoCompraLinea> Lineas { get; set; } = new List<PedidoCompraLinea>();

        public DateTime FechaPedido => DateTime.Today.AddDays(DiasPedido);
    }

    /// <summary>
    /// Purchase order line: ordered and received quantities (lot/serial flags are the item's).
    /// </summary>
    public class PedidoCompraLinea
    {
        public int IDLineaPedido { get; set; }
        public string IDArticulo { get; set; }
        public double QPedida { get; set; }
        public double QRecibida { get; set; }

        public double QPendiente => QPedida - QRecibida;
    }
    #endregion

    #region Ventas
    public class Cliente
    {
        public string IDCliente { get; set; }
        public string DescCliente { get; set; }
    }

    /// <summary>
    /// Sales order. DiasPedido / DiasEntrega: order and delivery dates as days from today.
    /// </summary>
    public class PedidoVenta
    {
        public int IDPedido { get; set; }
        public string NPedido { get; set; }
        public string PedidoCliente { get; set; }
        public string IDCliente { get; set; }
        public int DiasPedido { get; set; }
        public int DiasEntrega { get; set; }
        public List<PedidoVentaLinea> Lineas { get; set; } = new List<PedidoVentaLinea>();

        public DateTime FechaPedido => DateTime.Today.AddDays(DiasPedido);
        public DateTime FechaEntrega => DateTime.Today.AddDays(DiasEntrega);
        public double ImpTotal => Lineas.Sum(l => l.QPedida * l.Precio);
    }

    /// <summary>
    /// Sales order line: ordered and served quantities, shipped from IDAlmacen.
    /// </summary>
    public class PedidoVentaLinea
    {
        public int IDLineaPedido { get; set; }
        public string IDArticulo { get; set; }
        public double QPedida { get; set; }
        public double QServida { get; set; }
        public string IDAlmacen { get; set; }
        public double Precio { get; set; }

        public double QPendiente => QPedida - QServida;
    }
    #endregion

    #region Fabricación
    /// <summary>
    /// Manufacturing order. Dates are stored as days from today (DiasCreacion, DiasInicio,
    /// DiasFin) so the orders stay around today; IDAlmacen is the production warehouse.
    /// </summary>
    public class OrdenFabricacion
    {
        public int IDOrden { get; set; }
        public string NOrden { get; set; }
        public string IDArticulo { get; set; }
        public double QFabricar { get; set; }
        public double QIniciada { get; set; }
        public double QFabricada { get; set; }
        public double QRechazada { get; set; }
        public int Estado { get; set; }
        public int DiasCreacion { get; set; }
        public int DiasInicio { get; set; }
        public int DiasFin { get; set; }
        public string IDAlmacen { get; set; }
        public List<OrdenFabricacionMaterial> Materiales { get; set; } = new List<OrdenFabricacionMaterial>();
        public List<OrdenFabricacionOperacion> Operaciones { get; set; } = new List<OrdenFabricacionOperacion>();

        public DateTime FechaCreacion => DateTime.Today.AddDays(DiasCreacion);
        public DateTime FechaInicio => DateTime.Today.AddDays(DiasInicio);
        public DateTime FechaFin => DateTime.Today.AddDays(DiasFin);
    }

    /// <summary>
    /// Material line of an order: needed and prepared quantities (QPreparadaApp = sent to the
    /// order from the terminals); lot/serial flags are the component's.
    /// </summary>
    public class OrdenFabricacionMaterial
    {
        public int IDOrdenEstructura { get; set; }
        public string IDComponente { get; set; }
        public string IDAlmacen { get; set; }
        public double Cantidad { get; set; }
        public double Merma { get; set; }
        public double QNecesaria { get; set; }
        public double QConsumida { get; set; }
        public double QDescontar { get; set; }
        public double QPreparadaApp { get; set; }
        public string UbicacionRecomendada { get; set; } = "";

        public double QPendientePreparar => QNecesaria - QPreparadaApp;
    }

    public class OrdenFabricacionOperacion
    {
        public int IDOrdenRuta { get; set; }
        public int Secuencia { get; set; }
        public string IDOperacion { get; set; }
        public string DescOperacion { get; set; }
    }
    #endregion

    /// <summary>
    /// Text helpers: codes compare trimmed and case-insensitively, null counts as "".
    /// </summary>
    public static class Texto
    {
        public static string Limpio(string s)
        {
            return (s ?? "").Trim();
        }

        public static bool Igual(string a, string b)
        {
            return string.Equals(Limpio(a), Limpio(b), StringComparison.OrdinalIgnoreCase);
        }

        public static bool Vacio(string s)
        {
            return Limpio(s) == "";
        }

        /// <summary>
        /// Number for messages: no thousands separator, at most 3 decimals.
        /// </summary>
        public static string Numero(double n)
        {
            return n.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
