// Stand-in for the SYDALOR ASMX service: stock calls (warehouses, locations, items, stock
// queries, pallet labels, transfers, adjustments, inventory counts, transfer requests).
using System.Globalization;

namespace TorvaRen.SYDALOR.Api
{
    /// <summary>
    /// One stock row as the app reads it (the app's ArticuloStock). Serial units show as one row
    /// each, with the serial number in Lote.
    /// </summary>
    public class ArticuloStock
    {
        public string IDArticulo { get; set; }
        public string DescArticulo { get; set; }
        public string IDAlmacen { get; set; }
        public string DescAlmacen { get; set; }
        public string Lote { get; set; }
        public string DescUbicacion { get; set; }
        public string Ubicacion { get; set; }
        public DateTime? FechaCaducidad { get; set; }
        public double StockFisico { get; set; }
        public string Matricula { get; set; }
        public bool GestionStockPorLotes { get; set; }
        public bool GestionStockPorNSerie { get; set; }
    }

    #region Request bodies (the app's Request wrappers)
    public class PeticionTransferencia
    {
        public List<ElementoTransferencia> Transferencia { get; set; }
    }

    public class ElementoTransferencia
    {
        public string IDAlmacenOrigen { get; set; }
        public string IDAlmacenDestino { get; set; }
        public string IDArticulo { get; set; }
        public double Cantidad { get; set; }
        public bool GestionStockPorLotes { get; set; }
        public bool GestionStockPorNSerie { get; set; }
        public string Lote { get; set; }
        public List<string> NSeries { get; set; }
        public string IDUbicacionOrigen { get; set; }
        public string IDUbicacionDestino { get; set; }
        public string Matricula { get; set; }
    }

    public class PeticionAjuste
    {
        public List<ElementoAjuste> Ajuste { get; set; }
    }

    public class ElementoAjuste
    {
        public string IDAlmacen { get; set; }
        public string IDArticulo { get; set; }
        public double Cantidad { get; set; }
        public bool GestionStockPorLotes { get; set; }
        public bool GestionStockPorNSerie { get; set; }
        public string Lote { get; set; }
        public DateTime? FechaCaducidad { get; set; }
        public List<string> NSeries { get; set; }
        public List<ElementoAjusteLote> Lotes { get; set; }
        public string IDUbicacion { get; set; }
        public string Matricula { get; set; }
    }

    public class ElementoAjusteLote
    {
        public string IDAlmacen { get; set; }
        public string IDArticulo { get; set; }
        public double Cantidad { get; set; }
        public string Lote { get; set; }
        public string IDUbicacion { get; set; }
        public DateTime? FechaCaducidad { get; set; }
    }

    public class PeticionInventario
    {
        public List<LineaInventario> LineaInventario { get; set; }
    }

    public class PeticionUbicacion
    {
        public List<UbicacionNueva> Ubicacion { get; set; }
    }

    public class UbicacionNueva
    {
        public string IDUbicacion { get; set; }
        public string IDAlmacen { get; set; }
        public string DescUbicacion { get; set; }
    }
    #endregion

    public partial class Empresa
    {
        /// <summary>
        /// Stock as the app sees it (stock rows with quantity, plus one row per serial unit),
        /// filtered like FilasStock (null = any), sorted by warehouse, location, item, lot.
        /// </summary>
        public List<ArticuloStock> StockVisible(string idAlmacen = null, string idArticulo = null, string idUbicacion = null, string lote = null, string matricula = null)
        {
            List<ArticuloStock> filas = new List<ArticuloStock>();
            foreach (FilaStock f in FilasStock(idAlmacen, idArticulo, idUbicacion, lote, matricula))
            {
                filas.Add(VistaStock(f.IDAlmacen, f.IDUbicacion, f.IDArticulo, f.Lote, f.Matricula, f.FechaCaducidad, f.Cantidad));
            }
            if (string.IsNullOrEmpty(matricula))
            {
                foreach (NumeroSerie s in NSeries.Where(s => (idAlmacen == null || Texto.Igual(s.IDAlmacen, idAlmacen))
                    && (idArticulo == null || Texto.Igual(s.IDArticulo, idArticulo))
                    && (idUbicacion == null || Texto.Igual(s.IDUbicacion, idUbicacion))
                    && (lote == null || Texto.Igual(s.NSerie, lote))))
                {
                    filas.Add(VistaStock(s.IDAlmacen, s.IDUbicacion, s.IDArticulo, s.NSerie, "", null, 1));
                }
            }
            return filas
                .OrderBy(f => f.IDAlmacen, StringComparer.OrdinalIgnoreCase)
                .ThenBy(f => f.Ubicacion, StringComparer.OrdinalIgnoreCase)
                .ThenBy(f => f.IDArticulo, StringComparer.OrdinalIgnoreCase)
                .ThenBy(f => f.Lote, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        public ArticuloStock VistaStock(string idAlmacen, string idUbicacion, string idArticulo, string lote, string matricula, DateTime? fechaCaducidad, double cantidad)
        {
            Articulo art = BuscarArticulo(idArticulo);
            return new ArticuloStock
            {
                IDArticulo = art?.IDArticulo ?? idArticulo ?? "",
                DescArticulo = art?.DescArticulo ?? "",
                IDAlmacen = idAlmacen ?? "",
                DescAlmacen = DescAlmacen(idAlmacen),
                Lote = lote ?? "",
                Ubicacion = idUbicacion ?? "",
                DescUbicacion = string.IsNullOrEmpty(idUbicacion) ? "" : (BuscarUbicacion(idAlmacen, idUbicacion)?.DescUbicacion ?? idUbicacion),
                FechaCaducidad = fechaCaducidad,
                StockFisico = cantidad,
                Matricula = matricula ?? "",
                GestionStockPorLotes = art?.GestionStockPorLotes ?? false,
                GestionStockPorNSerie = art?.GestionStockPorNSerie ?? false,
            };
        }

        public Almacen AlmacenRequerido(string idAlmacen)
        {
            if (Texto.Vacio(idAlmacen))
            {
                throw new FalloApi("El almacén no puede estar vacío.");
            }
            return BuscarAlmacen(idAlmacen) ?? throw new FalloApi("El almacén " + Texto.Limpio(idAlmacen) + " no existe.");
        }

        public Articulo ArticuloRequerido(string idArticulo)
        {
            if (Texto.Vacio(idArticulo))
            {
                throw new FalloApi("El artículo no puede estar vacío.");
            }
            return BuscarArticulo(idArticulo) ?? throw new FalloApi("El artículo " + Texto.Limpio(idArticulo) + " no existe.");
        }

        public Ubicacion UbicacionRequerida(Almacen almacen, string idUbicacion)
        {
            if (Texto.Vacio(idUbicacion))
            {
                throw new FalloApi("La ubicación no puede estar vacía.");
            }
            return almacen.Ubicaciones.FirstOrDefault(u => Texto.Igual(u.IDUbicacion, idUbicacion))
                ?? throw new FalloApi("La ubicación " + Texto.Limpio(idUbicacion) + " no existe en el almacén " + almacen.IDAlmacen + ".");
        }

        public Matricula MatriculaRequerida(string codigo)
        {
            if (Texto.Vacio(codigo))
            {
                throw new FalloApi("La matrícula no puede estar vacía.");
            }
            return BuscarMatricula(codigo) ?? throw new FalloApi("La matrícula " + Texto.Limpio(codigo) + " no existe.");
        }

        /// <summary>
        /// Where stock of an item goes when no location is given: the location of its first row
        /// without label in that warehouse, else none ("").
        /// </summary>
        public string UbicacionPorDefecto(string idAlmacen, string idArticulo)
        {
            return FilasStock(idAlmacen, idArticulo, null, null, "").FirstOrDefault()?.IDUbicacion ?? "";
        }

        public SolicitudTransferencia SolicitudRequerida(string idSolicitud, string nSolicitud, int codigoHttp = 200)
        {
            SolicitudTransferencia s = !Texto.Vacio(idSolicitud)
                ? SolicitudesTransferencia.FirstOrDefault(x => Texto.Igual(x.IdSolicitud, idSolicitud))
                : SolicitudesTransferencia.FirstOrDefault(x => Texto.Igual(x.NSolicitud, nSolicitud));
            return s ?? throw new FalloApi("La solicitud " + Texto.Limpio(Texto.Vacio(nSolicitud) ? idSolicitud : nSolicitud) + " no existe.", codigoHttp);
        }
    }

    public static partial class Metodos
    {
        private static object Ubicaciones(Almacen a, IEnumerable<Ubicacion> ubicaciones, bool conBlanco)
        {
            List<object> lista = new List<object>();
            if (conBlanco)
            {
                lista.Add(new { IDUbicacion = "", IDAlmacen = a.IDAlmacen, DescUbicacion = "" });
            }
            lista.AddRange(ubicaciones.Select(u => new { u.IDUbicacion, IDAlmacen = a.IDAlmacen, DescUbicacion = u.DescUbicacion ?? u.IDUbicacion }));
            return lista;
        }

        private static object InfoArticulo(Articulo a)
        {
            return new { a.IDArticulo, a.DescArticulo, a.GestionStockPorLotes, a.GestionStockPorNSerie, DescEstadoArticulo = a.DescEstadoArticulo ?? "" };
        }

        #region Almacenes y ubicaciones
        /// <summary>
        /// Warehouses, blank entry first. IDAlmacen filters to one; ComprasPendientes=1 keeps those
        /// with purchase order lines still to receive.
        /// </summary>
        public static object GetAlmacenes(Peticion p)
        {
            Empresa e = p.Empresa;
            IEnumerable<Almacen> almacenes = e.Almacenes;
            if (p.Q("IDAlmacen") != "")
            {
                almacenes = almacenes.Where(a => Texto.Igual(a.IDAlmacen, p.Q("IDAlmacen")));
            }
            if (p.Q("ComprasPendientes") == "1")
            {
                almacenes = almacenes.Where(a => e.PedidosCompra.Any(pc => Texto.Igual(pc.IDAlmacen, a.IDAlmacen) && pc.Lineas.Any(l => l.QPendiente > 0)));
            }
            List<object> lista = new List<object> { new { IDAlmacen = "", DescAlmacen = "" } };
            lista.AddRange(almacenes.Select(a => new { a.IDAlmacen, a.DescAlmacen }));
            return new { IsSuccess = true, Message = "", Almacenes = lista, Ubicaciones = new object[0] };
        }

        /// <summary>
        /// Locations of a warehouse, blank entry first. With IDArticulo and/or Lote only the
        /// locations holding that stock (an empty list when none).
        /// </summary>
        public static object GetUbicacionesAlmacen(Peticion p)
        {
            Empresa e = p.Empresa;
            Almacen a = e.AlmacenRequerido(p.Q("IDAlmacen"));
            string articulo = p.Q("IDArticulo");
            string lote = p.Q("Lote");
            List<Ubicacion> ubicaciones = a.Ubicaciones.ToList();
            bool conBlanco = true;
            if (articulo != "" || lote != "")
            {
                List<string> conStock = e.StockVisible(a.IDAlmacen, articulo == "" ? null : articulo, null, lote == "" ? null : lote)
                    .Select(f => f.Ubicacion)
                    .ToList();
                ubicaciones = ubicaciones.Where(u => conStock.Any(c => Texto.Igual(c, u.IDUbicacion))).ToList();
                conBlanco = ubicaciones.Count > 0;
            }
            return new { IsSuccess = true, Message = "", Almacenes = new object[0], Ubicaciones = Ubicaciones(a, ubicaciones, conBlanco) };
        }

        /// <summary>
        /// Creates locations; a code that already exists in the warehouse is refused.
        /// </summary>
        public static object SetCrearUbicacionAlmacen(Peticion p)
        {
            Empresa e = p.Empresa;
            List<UbicacionNueva> nuevas = p.Cuerpo<PeticionUbicacion>().Ubicacion ?? new List<UbicacionNueva>();
            if (nuevas.Count == 0)
            {
                throw new FalloApi("No se ha indicado ninguna ubicación.");
            }
            foreach (UbicacionNueva u in nuevas)
            {
                Almacen a = e.AlmacenRequerido(u.IDAlmacen);
                if (Texto.Vacio(u.IDUbicacion))
                {
                    throw new FalloApi("La ubicación no puede estar vacía.");
                }
                if (a.Ubicaciones.Any(x => Texto.Igual(x.IDUbicacion, u.IDUbicacion))
                    || nuevas.Count(x => Texto.Igual(x.IDAlmacen, u.IDAlmacen) && Texto.Igual(x.IDUbicacion, u.IDUbicacion)) > 1)
                {
                    throw new FalloApi("La ubicación " + Texto.Limpio(u.IDUbicacion) + " ya existe en el almacén " + a.IDAlmacen + ".");
                }
            }
            foreach (UbicacionNueva u in nuevas)
            {
                Almacen a = e.BuscarAlmacen(u.IDAlmacen);
                string codigo = Texto.Limpio(u.IDUbicacion);
                a.Ubicaciones.Add(new Ubicacion { IDUbicacion = codigo, DescUbicacion = Texto.Vacio(u.DescUbicacion) ? codigo : Texto.Limpio(u.DescUbicacion) });
            }
            string texto = string.Join(", ", nuevas.Select(u => Texto.Limpio(u.IDUbicacion) + " (" + e.BuscarAlmacen(u.IDAlmacen).IDAlmacen + ")"));
            return new { IsSuccess = true, Message = (nuevas.Count == 1 ? "Ubicación creada: " : "Ubicaciones creadas: ") + texto };
        }
        #endregion

        #region Consultas de stock
        /// <summary>
        /// Item data and, with VerStock=1, its stock rows (of IDAlmacen when given; a warehouse
        /// without stock of the item gives one row with 0).
        /// </summary>
        public static object GetInfoArticulo(Peticion p)
        {
            Empresa e = p.Empresa;
            Articulo a = e.ArticuloRequerido(p.Q("CodArticulo"));
            string almacen = p.Q("IDAlmacen");
            List<ArticuloStock> stock = new List<ArticuloStock>();
            if (p.Q("VerStock") == "1")
            {
                if (almacen != "")
                {
                    almacen = e.AlmacenRequerido(almacen).IDAlmacen;
                }
                stock = e.StockVisible(almacen == "" ? null : almacen, a.IDArticulo);
                if (almacen != "" && stock.Count == 0)
                {
                    stock.Add(e.VistaStock(almacen, "", a.IDArticulo, "", "", null, 0));
                }
            }
            return new { IsSuccess = true, Message = "", InfoArticulo = new[] { InfoArticulo(a) }, StockArticulo = stock };
        }

        /// <summary>
        /// Stock held in a location (by code, in any warehouse).
        /// </summary>
        public static object GetInfoStockUbicacion(Peticion p)
        {
            Empresa e = p.Empresa;
            string codigo = p.Q("CodUbicacion");
            if (codigo == "")
            {
                throw new FalloApi("La ubicación no puede estar vacía.");
            }
            if (!e.Almacenes.Any(a => a.Ubicaciones.Any(u => Texto.Igual(u.IDUbicacion, codigo))))
            {
                throw new FalloApi("La ubicación " + codigo + " no existe.");
            }
            List<ArticuloStock> stock = e.StockVisible(null, null, codigo);
            if (stock.Count == 0)
            {
                throw new FalloApi("La ubicación " + codigo + " no tiene stock.");
            }
            return new { IsSuccess = true, Message = "", InfoArticulo = new object[0], StockArticulo = stock };
        }

        /// <summary>
        /// Stock rows of a pallet label (in IDAlmacen when given). Unknown label, or no stock
        /// there: IsSuccess=false.
        /// </summary>
        public static object GetInfoStockMatricula(Peticion p)
        {
            Empresa e = p.Empresa;
            Matricula m = e.MatriculaRequerida(p.Q("CodMatricula"));
            string almacen = p.Q("IDAlmacen");
            if (almacen != "")
            {
                almacen = e.AlmacenRequerido(almacen).IDAlmacen;
            }
            List<ArticuloStock> stock = e.StockVisible(almacen == "" ? null : almacen, null, null, null, m.Codigo);
            if (stock.Count == 0)
            {
                throw new FalloApi("La matrícula " + m.Codigo + " no tiene stock" + (almacen == "" ? "." : " en el almacén " + almacen + "."));
            }
            List<object> articulos = stock.Select(s => s.IDArticulo).Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(id => InfoArticulo(e.BuscarArticulo(id))).ToList();
            return new
            {
                IsSuccess = true,
                Message = m.Bloqueada ? "Matrícula bloqueada (" + DescRazon(e, m.CodBloqueo) + ")." : "",
                InfoArticulo = articulos,
                StockArticulo = stock,
            };
        }

        /// <summary>
        /// Contents of a known pallet label for the blind count; an unknown label is
        /// IsSuccess=false (the operator then types the item).
        /// </summary>
        public static object GetInfoMatriculaInventarioCiego(Peticion p)
        {
            Empresa e = p.Empresa;
            Matricula m = e.MatriculaRequerida(p.Q("CodMatricula"));
            string almacen = p.Q("IDAlmacen");
            List<FilaStock> filas = e.FilasStock(almacen == "" ? null : almacen, null, null, null, m.Codigo);
            if (filas.Count == 0)
            {
                throw new FalloApi("La matrícula " + m.Codigo + " no tiene stock" + (almacen == "" ? "." : " en el almacén " + almacen + "."));
            }
            return new
            {
                IsSuccess = true,
                Message = "",
                Registros = filas.Select(f => new { Matricula = m.Codigo, f.IDAlmacen, f.IDArticulo, f.Lote, Ubicacion = f.IDUbicacion, f.Cantidad }).ToList(),
            };
        }

        /// <summary>
        /// IsSuccess=true when the serial number of the item is in stock in the warehouse.
        /// </summary>
        public static object GetExisteNSerieAlmacen(Peticion p)
        {
            Empresa e = p.Empresa;
            Articulo a = e.ArticuloRequerido(p.Q("IDArticulo"));
            Almacen alm = e.AlmacenRequerido(p.Q("IDAlmacen"));
            string nSerie = p.Q("NSerie");
            if (nSerie == "")
            {
                throw new FalloApi("El número de serie no puede estar vacío.");
            }
            NumeroSerie s = e.BuscarNSerie(a.IDArticulo, nSerie);
            if (s == null || !Texto.Igual(s.IDAlmacen, alm.IDAlmacen))
            {
                throw new FalloApi("El número de serie " + nSerie + " de " + a.IDArticulo + " no está en el almacén " + alm.IDAlmacen + ".");
            }
            return new { IsSuccess = true, Message = "El número de serie " + s.NSerie + " está en el almacén " + alm.IDAlmacen + "." };
        }
        #endregion

        #region Transferencias
        /// <summary>
        /// Moves stock between warehouses/locations: lot items by lot and location, serial items by
        /// serial number, plain items by quantity. Refused when the origin holds too little.
        /// </summary>
        public static object SetRealizarTransferencia(Peticion p)
        {
            Empresa e = p.Empresa;
            List<ElementoTransferencia> lista = p.Cuerpo<PeticionTransferencia>().Transferencia ?? new List<ElementoTransferencia>();
            if (lista.Count == 0)
            {
                throw new FalloApi("No se ha indicado ninguna transferencia.");
            }
            List<string> hechas = new List<string>();
            foreach (ElementoTransferencia t in lista)
            {
                hechas.Add(Transferir(e, t));
            }
            return new { IsSuccess = true, Message = string.Join(" ", hechas) };
        }

        private static string Transferir(Empresa e, ElementoTransferencia t)
        {
            Articulo art = e.ArticuloRequerido(t.IDArticulo);
            Almacen origen = e.AlmacenRequerido(t.IDAlmacenOrigen);
            Almacen destino = e.AlmacenRequerido(t.IDAlmacenDestino);
            string ubiOrigen = Texto.Vacio(t.IDUbicacionOrigen) ? null : e.UbicacionRequerida(origen, t.IDUbicacionOrigen).IDUbicacion;
            string ubiDestino = Texto.Vacio(t.IDUbicacionDestino) ? null : e.UbicacionRequerida(destino, t.IDUbicacionDestino).IDUbicacion;
            string hacia = destino.IDAlmacen + (ubiDestino == null ? "" : " / " + ubiDestino);

            if (art.GestionStockPorNSerie)
            {
                List<string> series = (t.NSeries ?? new List<string>()).Select(Texto.Limpio).Where(s => s != "").ToList();
                if (series.Count == 0 && !Texto.Vacio(t.Lote))
                {
                    series.Add(Texto.Limpio(t.Lote));
                }
                if (series.Count == 0)
                {
                    throw new FalloApi("Indique los números de serie a transferir.");
                }
                if (t.Cantidad > 0 && series.Count != t.Cantidad)
                {
                    throw new FalloApi("La cantidad (" + Texto.Numero(t.Cantidad) + ") no coincide con los números de serie leídos (" + series.Count + ").");
                }
                if (series.Distinct(StringComparer.OrdinalIgnoreCase).Count() != series.Count)
                {
                    throw new FalloApi("Hay números de serie repetidos.");
                }
                if (origen == destino)
                {
                    throw new FalloApi("El almacén de origen y el de destino son el mismo.");
                }
                List<NumeroSerie> unidades = new List<NumeroSerie>();
                foreach (string serie in series)
                {
                    NumeroSerie s = e.BuscarNSerie(art.IDArticulo, serie);
                    if (s == null || !Texto.Igual(s.IDAlmacen, origen.IDAlmacen))
                    {
                        throw new FalloApi("El número de serie " + serie + " de " + art.IDArticulo + " no está en el almacén " + origen.IDAlmacen + ".");
                    }
                    unidades.Add(s);
                }
                foreach (NumeroSerie s in unidades)
                {
                    s.IDAlmacen = destino.IDAlmacen;
                    s.IDUbicacion = ubiDestino ?? "";
                }
                return "Transferidos " + series.Count + " x " + art.IDArticulo + " (" + string.Join(", ", series) + ") de " + origen.IDAlmacen + " a " + hacia + ".";
            }

            if (t.Cantidad <= 0)
            {
                throw new FalloApi("La cantidad a transferir debe ser mayor que 0.");
            }
            if (art.GestionStockPorLotes)
            {
                if (Texto.Vacio(t.Lote))
                {
                    throw new FalloApi("El lote no puede estar vacío.");
                }
                if (ubiOrigen == null || ubiDestino == null)
                {
                    throw new FalloApi("Indique la ubicación de origen y la de destino.");
                }
                if (origen == destino && Texto.Igual(ubiOrigen, ubiDestino))
                {
                    throw new FalloApi("La ubicación de origen y la de destino son la misma.");
                }
                foreach (FilaStock pieza in e.Sacar(origen.IDAlmacen, art.IDArticulo, t.Cantidad, ubiOrigen, Texto.Limpio(t.Lote)))
                {
                    e.Poner(destino.IDAlmacen, ubiDestino, art.IDArticulo, pieza.Lote, "", pieza.FechaCaducidad, pieza.Cantidad);
                }
                return "Transferidos " + Texto.Numero(t.Cantidad) + " x " + art.IDArticulo + " lote " + Texto.Limpio(t.Lote)
                    + " de " + origen.IDAlmacen + " / " + ubiOrigen + " a " + hacia + ".";
            }

            if (origen == destino && (ubiDestino == null || Texto.Igual(ubiOrigen, ubiDestino)))
            {
                throw new FalloApi("El almacén de origen y el de destino son el mismo.");
            }
            string ubiPoner = ubiDestino ?? e.UbicacionPorDefecto(destino.IDAlmacen, art.IDArticulo);
            foreach (FilaStock pieza in e.Sacar(origen.IDAlmacen, art.IDArticulo, t.Cantidad, ubiOrigen))
            {
                e.Poner(destino.IDAlmacen, ubiPoner, art.IDArticulo, pieza.Lote, "", pieza.FechaCaducidad, pieza.Cantidad);
            }
            return "Transferidos " + Texto.Numero(t.Cantidad) + " x " + art.IDArticulo + " de " + origen.IDAlmacen + " a " + hacia + ".";
        }

        /// <summary>
        /// Moves a whole pallet label (all its rows) to the destination warehouse/location; the
        /// quantity the app sends (0) is not used.
        /// </summary>
        public static object SetRealizarTransferenciaMatricula(Peticion p)
        {
            Empresa e = p.Empresa;
            List<ElementoTransferencia> lista = p.Cuerpo<PeticionTransferencia>().Transferencia ?? new List<ElementoTransferencia>();
            if (lista.Count == 0)
            {
                throw new FalloApi("No se ha indicado ninguna transferencia.");
            }
            List<string> hechas = new List<string>();
            foreach (ElementoTransferencia t in lista)
            {
                Matricula m = e.MatriculaRequerida(t.Matricula);
                if (m.Bloqueada)
                {
                    throw new FalloApi("La matrícula " + m.Codigo + " está bloqueada; desbloquéela antes de moverla.");
                }
                List<FilaStock> filas = e.FilasStock(null, null, null, null, m.Codigo);
                if (filas.Count == 0)
                {
                    throw new FalloApi("La matrícula " + m.Codigo + " no tiene stock.");
                }
                if (!Texto.Vacio(t.IDAlmacenOrigen) && filas.Any(f => !Texto.Igual(f.IDAlmacen, t.IDAlmacenOrigen)))
                {
                    throw new FalloApi("La matrícula " + m.Codigo + " no está en el almacén " + Texto.Limpio(t.IDAlmacenOrigen) + ".");
                }
                Almacen destino = e.AlmacenRequerido(t.IDAlmacenDestino);
                string ubiDestino = Texto.Vacio(t.IDUbicacionDestino) ? null : e.UbicacionRequerida(destino, t.IDUbicacionDestino).IDUbicacion;
                if (filas.All(f => Texto.Igual(f.IDAlmacen, destino.IDAlmacen) && (ubiDestino == null || Texto.Igual(f.IDUbicacion, ubiDestino))))
                {
                    throw new FalloApi("La matrícula " + m.Codigo + " ya está en " + destino.IDAlmacen + (ubiDestino == null ? "" : " / " + ubiDestino) + ".");
                }
                string desde = filas[0].IDAlmacen + (Texto.Vacio(filas[0].IDUbicacion) ? "" : " / " + filas[0].IDUbicacion);
                foreach (FilaStock f in filas)
                {
                    f.IDUbicacion = ubiDestino ?? (Texto.Igual(f.IDAlmacen, destino.IDAlmacen) ? f.IDUbicacion : "");
                    f.IDAlmacen = destino.IDAlmacen;
                }
                hechas.Add("Matrícula " + m.Codigo + " transferida de " + desde + " a " + destino.IDAlmacen + (ubiDestino == null ? "" : " / " + ubiDestino) + ".");
            }
            return new { IsSuccess = true, Message = string.Join(" ", hechas) };
        }
        #endregion

        #region Ajustes
        /// <summary>
        /// Adds the signed quantity to the item's stock in the warehouse: lot items per lot line
        /// (Lotes), serial items one serial number (in Lote), plain items by quantity. Refused when
        /// the stock would go negative.
        /// </summary>
        public static object SetRealizarAjuste(Peticion p)
        {
            Empresa e = p.Empresa;
            List<ElementoAjuste> lista = p.Cuerpo<PeticionAjuste>().Ajuste ?? new List<ElementoAjuste>();
            if (lista.Count == 0)
            {
                throw new FalloApi("No se ha indicado ningún ajuste.");
            }
            List<string> hechos = new List<string>();
            foreach (ElementoAjuste a in lista)
            {
                hechos.Add(Ajustar(e, a));
            }
            return new { IsSuccess = true, Message = string.Join(" ", hechos) };
        }

        private static string Ajustar(Empresa e, ElementoAjuste a)
        {
            Almacen alm = e.AlmacenRequerido(a.IDAlmacen);
            Articulo art = e.ArticuloRequerido(a.IDArticulo);

            if (art.GestionStockPorNSerie)
            {
                string serie = !Texto.Vacio(a.Lote) ? Texto.Limpio(a.Lote) : Texto.Limpio(a.NSeries?.FirstOrDefault());
                if (serie == "")
                {
                    throw new FalloApi("El número de serie no puede estar vacío.");
                }
                if (a.Cantidad != 1 && a.Cantidad != -1)
                {
                    throw new FalloApi("Los artículos con número de serie se ajustan de uno en uno (cantidad 1 o -1).");
                }
                NumeroSerie s = e.BuscarNSerie(art.IDArticulo, serie);
                if (a.Cantidad > 0)
                {
                    if (s != null)
                    {
                        throw new FalloApi("El número de serie " + serie + " de " + art.IDArticulo + " ya está en stock (almacén " + s.IDAlmacen + ").");
                    }
                    string ubi = Texto.Vacio(a.IDUbicacion) ? "" : e.UbicacionRequerida(alm, a.IDUbicacion).IDUbicacion;
                    e.NSeries.Add(new NumeroSerie { IDAlmacen = alm.IDAlmacen, IDUbicacion = ubi, IDArticulo = art.IDArticulo, NSerie = serie });
                    return "Ajuste realizado: alta del número de serie " + serie + " de " + art.IDArticulo + " en " + alm.IDAlmacen + ".";
                }
                if (s == null || !Texto.Igual(s.IDAlmacen, alm.IDAlmacen))
                {
                    throw new FalloApi("El número de serie " + serie + " de " + art.IDArticulo + " no está en el almacén " + alm.IDAlmacen + ".");
                }
                e.NSeries.Remove(s);
                return "Ajuste realizado: baja del número de serie " + serie + " de " + art.IDArticulo + " en " + alm.IDAlmacen + ".";
            }

            if (art.GestionStockPorLotes)
            {
                List<ElementoAjusteLote> lineas = a.Lotes ?? new List<ElementoAjusteLote>();
                if (lineas.Count == 0 && !Texto.Vacio(a.Lote) && !Texto.Vacio(a.IDUbicacion))
                {
                    lineas.Add(new ElementoAjusteLote { Lote = a.Lote, IDUbicacion = a.IDUbicacion, Cantidad = a.Cantidad, FechaCaducidad = a.FechaCaducidad });
                }
                if (lineas.Count == 0)
                {
                    throw new FalloApi("Indique los lotes y ubicaciones del ajuste.");
                }
                foreach (ElementoAjusteLote l in lineas)
                {
                    if (Texto.Vacio(l.Lote))
                    {
                        throw new FalloApi("El lote no puede estar vacío.");
                    }
                    l.IDUbicacion = e.UbicacionRequerida(alm, l.IDUbicacion).IDUbicacion;
                    l.Lote = Texto.Limpio(l.Lote);
                }
                var grupos = lineas
                    .GroupBy(l => (l.IDUbicacion.ToUpperInvariant(), l.Lote.ToUpperInvariant()))
                    .Select(g => new { g.First().IDUbicacion, g.First().Lote, Cantidad = g.Sum(l => l.Cantidad), FechaCaducidad = g.Select(l => l.FechaCaducidad).FirstOrDefault(f => f != null) })
                    .Where(g => g.Cantidad != 0)
                    .ToList();
                if (grupos.Count == 0)
                {
                    throw new FalloApi("La cantidad del ajuste no puede ser 0.");
                }
                foreach (var g in grupos.Where(g => g.Cantidad < 0))
                {
                    double hay = e.FilasStock(alm.IDAlmacen, art.IDArticulo, g.IDUbicacion, g.Lote).Sum(f => f.Cantidad);
                    if (hay + g.Cantidad < -0.0000001)
                    {
                        throw new FalloApi("El ajuste dejaría en negativo el stock de " + art.IDArticulo + " lote " + g.Lote + " en "
                            + alm.IDAlmacen + " / " + g.IDUbicacion + ": hay " + Texto.Numero(hay) + ".");
                    }
                }
                foreach (var g in grupos)
                {
                    if (g.Cantidad < 0)
                    {
                        e.Sacar(alm.IDAlmacen, art.IDArticulo, -g.Cantidad, g.IDUbicacion, g.Lote);
                    }
                    else
                    {
                        e.Poner(alm.IDAlmacen, g.IDUbicacion, art.IDArticulo, g.Lote, "", g.FechaCaducidad, g.Cantidad);
                    }
                }
                return "Ajuste realizado en " + alm.IDAlmacen + ": " + string.Join(", ", grupos.Select(g =>
                    art.IDArticulo + " lote " + g.Lote + " / " + g.IDUbicacion + " " + (g.Cantidad > 0 ? "+" : "") + Texto.Numero(g.Cantidad))) + ".";
            }

            if (a.Cantidad == 0)
            {
                throw new FalloApi("La cantidad del ajuste no puede ser 0.");
            }
            string ubicacion = Texto.Vacio(a.IDUbicacion) ? null : e.UbicacionRequerida(alm, a.IDUbicacion).IDUbicacion;
            if (a.Cantidad < 0)
            {
                double hay = e.FilasStock(alm.IDAlmacen, art.IDArticulo, ubicacion).Sum(f => f.Cantidad);
                if (hay + a.Cantidad < -0.0000001)
                {
                    throw new FalloApi("El ajuste dejaría en negativo el stock de " + art.IDArticulo + " en " + alm.IDAlmacen + ": hay " + Texto.Numero(hay) + ".");
                }
                e.Sacar(alm.IDAlmacen, art.IDArticulo, -a.Cantidad, ubicacion);
            }
            else
            {
                e.Poner(alm.IDAlmacen, ubicacion ?? e.UbicacionPorDefecto(alm.IDAlmacen, art.IDArticulo), art.IDArticulo, "", "", null, a.Cantidad);
            }
            double total = e.FilasStock(alm.IDAlmacen, art.IDArticulo).Sum(f => f.Cantidad);
            return "Ajuste realizado: " + art.IDArticulo + " " + (a.Cantidad > 0 ? "+" : "") + Texto.Numero(a.Cantidad)
                + " en " + alm.IDAlmacen + ". Stock actual: " + Texto.Numero(total) + ".";
        }

        /// <summary>
        /// Adds the signed quantity to the stock of a pallet label (its row of the lot/location
        /// sent, else its first row). Refused when it would go negative or the label is blocked.
        /// </summary>
        public static object SetRealizarAjusteMatricula(Peticion p)
        {
            Empresa e = p.Empresa;
            List<ElementoAjuste> lista = p.Cuerpo<PeticionAjuste>().Ajuste ?? new List<ElementoAjuste>();
            if (lista.Count == 0)
            {
                throw new FalloApi("No se ha indicado ningún ajuste.");
            }
            List<string> hechos = new List<string>();
            foreach (ElementoAjuste a in lista)
            {
                Matricula m = e.MatriculaRequerida(a.Matricula);
                if (m.Bloqueada)
                {
                    throw new FalloApi("La matrícula " + m.Codigo + " está bloqueada.");
                }
                if (a.Cantidad == 0)
                {
                    throw new FalloApi("La cantidad del ajuste no puede ser 0.");
                }
                FilaStock primera = e.FilasStock(Texto.Vacio(a.IDAlmacen) ? null : a.IDAlmacen, null, null, null, m.Codigo).FirstOrDefault();
                Articulo artSerie = e.BuscarArticulo(Texto.Vacio(a.IDArticulo) ? primera?.IDArticulo : a.IDArticulo);
                if (primera != null && artSerie != null && artSerie.GestionStockPorNSerie)
                {
                    hechos.Add(AjustarSerieMatricula(e, m, artSerie, primera, a));
                    continue;
                }
                List<FilaStock> filas = e.FilasStock(Texto.Vacio(a.IDAlmacen) ? null : a.IDAlmacen, null, null, null, m.Codigo)
                    .Where(f => (Texto.Vacio(a.IDArticulo) || Texto.Igual(f.IDArticulo, a.IDArticulo))
                        && (Texto.Vacio(a.Lote) || Texto.Igual(f.Lote, a.Lote))
                        && (Texto.Vacio(a.IDUbicacion) || Texto.Igual(f.IDUbicacion, a.IDUbicacion)))
                    .ToList();
                if (filas.Count == 0)
                {
                    throw new FalloApi("La matrícula " + m.Codigo + " no tiene ese stock" + (Texto.Vacio(a.IDAlmacen) ? "." : " en el almacén " + Texto.Limpio(a.IDAlmacen) + "."));
                }
                FilaStock fila = filas[0];
                if (fila.Cantidad + a.Cantidad < -0.0000001)
                {
                    throw new FalloApi("El ajuste dejaría en negativo la matrícula " + m.Codigo + ": tiene " + Texto.Numero(fila.Cantidad) + ".");
                }
                fila.Cantidad += a.Cantidad;
                hechos.Add("Ajuste realizado: matrícula " + m.Codigo + " (" + fila.IDArticulo + ") " + (a.Cantidad > 0 ? "+" : "")
                    + Texto.Numero(a.Cantidad) + ". Stock actual: " + Texto.Numero(Math.Max(fila.Cantidad, 0)) + ".");
                e.Stock.RemoveAll(f => f.Cantidad <= 0.0000001);
            }
            return new { IsSuccess = true, Message = string.Join(" ", hechos) };
        }

        /// <summary>
        /// A serial item on a pallet label: +1 puts the serial number (sent in Lote) on the label,
        /// where the label is; -1 takes it off. A serial number already in stock is not added.
        /// </summary>
        private static string AjustarSerieMatricula(Empresa e, Matricula m, Articulo art, FilaStock lugar, ElementoAjuste a)
        {
            string serie = Texto.Limpio(a.Lote);
            if (serie == "")
            {
                throw new FalloApi("El número de serie no puede estar vacío.");
            }
            if (a.Cantidad != 1 && a.Cantidad != -1)
            {
                throw new FalloApi("Los artículos con número de serie se ajustan de uno en uno (cantidad 1 o -1).");
            }
            FilaStock fila = e.FilasStock(null, art.IDArticulo, null, serie).FirstOrDefault();
            if (a.Cantidad > 0)
            {
                if (fila != null || e.BuscarNSerie(art.IDArticulo, serie) != null)
                {
                    throw new FalloApi("El número de serie " + serie + " de " + art.IDArticulo + " ya está en stock.");
                }
                e.Poner(lugar.IDAlmacen, lugar.IDUbicacion, art.IDArticulo, serie, m.Codigo, null, 1);
                return "Ajuste realizado: alta del número de serie " + serie + " de " + art.IDArticulo + " en la matrícula " + m.Codigo + ".";
            }
            if (fila == null || !Texto.Igual(fila.Matricula, m.Codigo))
            {
                throw new FalloApi("El número de serie " + serie + " de " + art.IDArticulo + " no está en la matrícula " + m.Codigo + ".");
            }
            e.Stock.Remove(fila);
            return "Ajuste realizado: baja del número de serie " + serie + " de " + art.IDArticulo + " de la matrícula " + m.Codigo + ".";
        }
        #endregion

        #region Inventario
        /// <summary>
        /// Stores count lines; a second reading with the same key (warehouse, date, item, label,
        /// lot, location, type) is refused so the app can offer to overwrite it.
        /// </summary>
        public static object SetInsertarLineaInventario(Peticion p)
        {
            return GuardarLineasInventario(p, false);
        }

        /// <summary>
        /// Overwrites the earlier reading with the same key (or stores it when there is none).
        /// </summary>
        public static object UpdateInsertarLineaInventario(Peticion p)
        {
            return GuardarLineasInventario(p, true);
        }

        private static object GuardarLineasInventario(Peticion p, bool sobrescribir)
        {
            Empresa e = p.Empresa;
            List<LineaInventario> lista = p.Cuerpo<PeticionInventario>().LineaInventario ?? new List<LineaInventario>();
            if (lista.Count == 0)
            {
                throw new FalloApi("No se ha indicado ninguna línea de inventario.");
            }
            foreach (LineaInventario l in lista)
            {
                PrepararLineaInventario(e, l);
                LineaInventario anterior = e.LineasInventario.FirstOrDefault(x => MismaLectura(x, l));
                if (anterior != null && !sobrescribir)
                {
                    throw new FalloApi("Ya existe una lectura de " + DescLectura(l) + " del " + l.FechaInventario.Value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)
                        + " en el almacén " + l.IDAlmacen + " con cantidad " + Texto.Numero(anterior.Cantidad) + ".");
                }
            }
            List<LineaInventario> guardadas = new List<LineaInventario>();
            List<string> textos = new List<string>();
            foreach (LineaInventario l in lista)
            {
                LineaInventario anterior = e.LineasInventario.FirstOrDefault(x => MismaLectura(x, l));
                if (anterior != null)
                {
                    l.IDRegistro = anterior.IDRegistro;
                    e.LineasInventario[e.LineasInventario.IndexOf(anterior)] = l;
                }
                else
                {
                    l.IDRegistro = p.Datos.NuevoId();
                    e.LineasInventario.Add(l);
                }
                l.IdentDispositivo = p.Terminal;
                l.IDUsuario = p.Usuario.IDUsuario;
                l.IDEmpresa = e.IDBaseDatos;
                l.FechaCreacionAudi = Datos.Ahora;
                l.Inventariado = false;
                guardadas.Add(l);
                textos.Add(DescLectura(l) + ": " + Texto.Numero(l.Cantidad) + (anterior != null ? " (sobrescrita)" : ""));
            }
            return new { IsSuccess = true, Message = "Lectura registrada: " + string.Join("; ", textos) + ".", Registros = guardadas.Select(VistaInventario).ToList() };
        }

        /// <summary>
        /// Checks a count line and completes it: the item from the label's row in the line's
        /// warehouse (and location and lot, when sent; a serial is counted, not looked up) when
        /// only the label is sent, the flags from the item, empty texts instead of null.
        /// </summary>
        private static void PrepararLineaInventario(Empresa e, LineaInventario l)
        {
            Almacen alm = e.AlmacenRequerido(l.IDAlmacen);
            l.IDAlmacen = alm.IDAlmacen;
            l.FechaInventario = (l.FechaInventario ?? DateTime.Today).Date;
            l.Matricula = Texto.Limpio(l.Matricula);
            if (l.Matricula != "")
            {
                Matricula m = e.BuscarMatricula(l.Matricula);
                if (m != null)
                {
                    l.Matricula = m.Codigo;
                    if (Texto.Vacio(l.IDArticulo))
                    {
                        FilaStock fila = e.FilasStock(alm.IDAlmacen, null, Texto.Vacio(l.IDUbicacion) ? null : l.IDUbicacion, l.GestionStockPorNSerie || Texto.Vacio(l.Lote) ? null : l.Lote, m.Codigo).FirstOrDefault()
                            ?? throw new FalloApi("La matrícula " + m.Codigo + " no tiene stock; indique el artículo.");
                        l.IDArticulo = fila.IDArticulo;
                        if (Texto.Vacio(l.Lote))
                        {
                            l.Lote = fila.Lote;
                            l.IDUbicacion = Texto.Vacio(l.IDUbicacion) ? fila.IDUbicacion : l.IDUbicacion;
                            l.FechaCaducidad = l.FechaCaducidad ?? fila.FechaCaducidad;
                        }
                    }
                }
                else if (Texto.Vacio(l.IDArticulo))
                {
                    throw new FalloApi("La matrícula " + l.Matricula + " no existe.");
                }
            }
            Articulo art = e.ArticuloRequerido(l.IDArticulo);
            l.IDArticulo = art.IDArticulo;
            l.GestionStockPorLotes = art.GestionStockPorLotes;
            l.GestionStockPorNSerie = art.GestionStockPorNSerie;
            if (l.Cantidad < 0)
            {
                throw new FalloApi("La cantidad contada no puede ser negativa.");
            }
            if ((art.GestionStockPorLotes || art.GestionStockPorNSerie) && Texto.Vacio(l.Lote))
            {
                throw new FalloApi(art.GestionStockPorNSerie ? "El número de serie no puede estar vacío." : "El lote no puede estar vacío.");
            }
            l.IDUbicacion = Texto.Vacio(l.IDUbicacion) ? "" : e.UbicacionRequerida(alm, l.IDUbicacion).IDUbicacion;
            l.Lote = Texto.Limpio(l.Lote);
            l.TipoInventario = Texto.Limpio(l.TipoInventario);
        }

        private static bool MismaLectura(LineaInventario a, LineaInventario b)
        {
            return Texto.Igual(a.IDAlmacen, b.IDAlmacen)
                && a.FechaInventario?.Date == b.FechaInventario?.Date
                && Texto.Igual(a.IDArticulo, b.IDArticulo)
                && Texto.Igual(a.Matricula, b.Matricula)
                && Texto.Igual(a.Lote, b.Lote)
                && Texto.Igual(a.IDUbicacion, b.IDUbicacion)
                && Texto.Igual(a.TipoInventario, b.TipoInventario);
        }

        private static string DescLectura(LineaInventario l)
        {
            return l.IDArticulo
                + (Texto.Vacio(l.Matricula) ? "" : " matrícula " + l.Matricula)
                + (Texto.Vacio(l.Lote) ? "" : (l.GestionStockPorNSerie ? " n/s " : " lote ") + l.Lote)
                + (Texto.Vacio(l.IDUbicacion) ? "" : " en " + l.IDUbicacion);
        }

        private static object VistaInventario(LineaInventario l)
        {
            return new
            {
                l.IDRegistro,
                IdentDispositivo = l.IdentDispositivo ?? "",
                l.IDUsuario,
                l.IDEmpresa,
                l.FechaCreacionAudi,
                l.FechaInventario,
                IDArticulo = l.IDArticulo ?? "",
                IDAlmacen = l.IDAlmacen ?? "",
                l.Cantidad,
                Lote = l.Lote ?? "",
                l.FechaCaducidad,
                IDUbicacion = l.IDUbicacion ?? "",
                l.Inventariado,
                l.GestionStockPorLotes,
                l.GestionStockPorNSerie,
                Matricula = l.Matricula ?? "",
                TipoInventario = l.TipoInventario ?? "",
            };
        }

        /// <summary>
        /// Pending count lines of a warehouse (all warehouses when IDAlmacen is empty).
        /// </summary>
        public static object GetLineasInventario(Peticion p)
        {
            Empresa e = p.Empresa;
            string almacen = p.Q("IDAlmacen");
            if (almacen != "")
            {
                almacen = e.AlmacenRequerido(almacen).IDAlmacen;
            }
            return new
            {
                IsSuccess = true,
                Message = "",
                Registros = e.LineasInventario
                    .Where(l => almacen == "" || Texto.Igual(l.IDAlmacen, almacen))
                    .OrderBy(l => l.IDRegistro)
                    .Select(VistaInventario)
                    .ToList(),
            };
        }

        /// <summary>
        /// Deletes a pending count line by IDRegistro (query key id).
        /// </summary>
        public static object SetEliminarLineaInventario(Peticion p)
        {
            Empresa e = p.Empresa;
            if (!int.TryParse(p.Q("id"), out int id))
            {
                throw new FalloApi("Indique la línea de inventario a eliminar.");
            }
            LineaInventario l = e.LineasInventario.FirstOrDefault(x => x.IDRegistro == id)
                ?? throw new FalloApi("No existe la línea de inventario " + id + ".");
            e.LineasInventario.Remove(l);
            return new { IsSuccess = true, Message = "Línea de inventario " + id + " eliminada." };
        }
        #endregion

        #region Matrículas
        private static string DescRazon(Empresa e, string codigo)
        {
            return e.RazonesBloqueo.FirstOrDefault(r => Texto.Igual(r.CodigoBloqueo, codigo))?.Descripcion ?? codigo ?? "";
        }

        public static object GetRazonesBloqueoMatricula(Peticion p)
        {
            Empresa e = p.Empresa;
            return new
            {
                IsSuccess = true,
                Message = "",
                RazonesBloqueo = e.RazonesBloqueo.Select(r => new { r.CodigoBloqueo, r.Descripcion }).ToList(),
            };
        }

        /// <summary>
        /// Blocks a pallet label with a reason; with IBABD naming a warehouse, its stock moves
        /// there (first location of that warehouse). Blocking a blocked label is refused.
        /// </summary>
        public static object SetBloqueoMatricula(Peticion p)
        {
            Empresa e = p.Empresa;
            Matricula m = e.MatriculaRequerida(p.Q("CodMatricula"));
            if (p.Q("CodBloqueo") == "")
            {
                throw new FalloApi("Indique la razón del bloqueo.");
            }
            RazonBloqueo razon = e.RazonesBloqueo.FirstOrDefault(r => Texto.Igual(r.CodigoBloqueo, p.Q("CodBloqueo")))
                ?? throw new FalloApi("La razón de bloqueo " + p.Q("CodBloqueo") + " no existe.");
            if (m.Bloqueada)
            {
                throw new FalloApi("La matrícula " + m.Codigo + " ya está bloqueada (" + DescRazon(e, m.CodBloqueo) + ").");
            }
            m.Bloqueada = true;
            m.CodBloqueo = razon.CodigoBloqueo;
            string texto = "Matrícula " + m.Codigo + " bloqueada (" + razon.Descripcion + ").";
            Almacen almBloqueo = e.BuscarAlmacen(e.Parametro("IBABD"));
            List<FilaStock> filas = e.FilasStock(null, null, null, null, m.Codigo);
            if (almBloqueo != null && filas.Count > 0)
            {
                string ubi = almBloqueo.Ubicaciones.FirstOrDefault()?.IDUbicacion ?? "";
                foreach (FilaStock f in filas)
                {
                    f.IDAlmacen = almBloqueo.IDAlmacen;
                    f.IDUbicacion = ubi;
                }
                texto += " Trasladada al almacén " + almBloqueo.IDAlmacen + (ubi == "" ? "" : " / " + ubi) + ".";
            }
            return new { IsSuccess = true, Message = texto };
        }

        /// <summary>
        /// Unblocks a blocked pallet label and places its stock at CodAlmacen / CodUbicacion.
        /// </summary>
        public static object SetDesBloqueoMatricula(Peticion p)
        {
            Empresa e = p.Empresa;
            Matricula m = e.MatriculaRequerida(p.Q("CodMatricula"));
            Almacen alm = e.AlmacenRequerido(p.Q("CodAlmacen"));
            Ubicacion ubi = e.UbicacionRequerida(alm, p.Q("CodUbicacion"));
            if (!m.Bloqueada)
            {
                throw new FalloApi("La matrícula " + m.Codigo + " no está bloqueada.");
            }
            foreach (FilaStock f in e.FilasStock(null, null, null, null, m.Codigo))
            {
                f.IDAlmacen = alm.IDAlmacen;
                f.IDUbicacion = ubi.IDUbicacion;
            }
            m.Bloqueada = false;
            m.CodBloqueo = "";
            return new { IsSuccess = true, Message = "Matrícula " + m.Codigo + " desbloqueada y ubicada en " + alm.IDAlmacen + " / " + ubi.IDUbicacion + "." };
        }

        /// <summary>
        /// Checks a picking pallet label: it must exist and not be blocked.
        /// </summary>
        public static object GetMatriculaPicking(Peticion p)
        {
            Empresa e = p.Empresa;
            Matricula m = e.MatriculaRequerida(p.Q("CodMatricula"));
            if (m.Bloqueada)
            {
                throw new FalloApi("La matrícula " + m.Codigo + " está bloqueada (" + DescRazon(e, m.CodBloqueo) + ").");
            }
            return new { IsSuccess = true, Message = "", RegistroMatriculas = new[] { new { CodMatricula = m.Codigo } } };
        }
        #endregion

        #region Solicitudes de transferencia
        /// <summary>
        /// Open transfer requests.
        /// </summary>
        public static object GetSolicitudesTransferencias(Peticion p)
        {
            Empresa e = p.Empresa;
            return new
            {
                IsSuccess = true,
                Message = "",
                SolicitudesTransferencia = e.SolicitudesTransferencia.Where(s => !s.Cerrada).Select(s => new { s.IdSolicitud, s.NSolicitud }).ToList(),
            };
        }

        private static List<LineaSolicitud> LineasDe(Empresa e, SolicitudTransferencia s)
        {
            return e.LineasSolicitud.Where(l => Texto.Igual(l.IDSolicitud, s.IdSolicitud)).ToList();
        }

        private static double Cantidad(string texto)
        {
            texto = Texto.Limpio(texto);
            if (double.TryParse(texto, NumberStyles.Float, CultureInfo.InvariantCulture, out double n)
                || double.TryParse(texto, NumberStyles.Float, CultureInfo.GetCultureInfo("es-ES"), out n))
            {
                return n;
            }
            return double.NaN;
        }

        /// <summary>
        /// Lines inserted against a request.
        /// </summary>
        public static object GetLineaInsertadasSolicitud(Peticion p)
        {
            Empresa e = p.Empresa;
            SolicitudTransferencia s = e.SolicitudRequerida(p.Q("IdSolicitud"), p.Q("NSolicitud"));
            return new
            {
                IsSuccess = true,
                Message = "",
                SolicitudesTransferencia = LineasDe(e, s).Select(l => new
                {
                    l.IDRegistro,
                    l.NSolicitud,
                    l.IDSolicitud,
                    l.IDArticulo,
                    DescArticulo = l.DescArticulo ?? "",
                    l.Cantidad,
                    l.IDUsuario,
                    l.IDEmpresa,
                    l.FechaCreacionAudi,
                    l.Procesada,
                }).ToList(),
            };
        }

        /// <summary>
        /// Message = "requested;processed" for the item in the request ("0;0" when it is not on
        /// the request).
        /// </summary>
        public static object GetComprobarLineaSolicitud(Peticion p)
        {
            Empresa e = p.Empresa;
            SolicitudTransferencia s = e.SolicitudRequerida(p.Q("IdSolicitud"), p.Q("NSolicitud"));
            string articulo = p.Q("Articulo");
            double pedida = s.Lineas.Where(l => Texto.Igual(l.IDArticulo, articulo)).Sum(l => l.Cantidad);
            double procesada = LineasDe(e, s).Where(l => Texto.Igual(l.IDArticulo, articulo)).Select(l => Cantidad(l.Cantidad)).Where(n => !double.IsNaN(n)).Sum();
            return new { IsSuccess = true, Message = Texto.Numero(pedida) + ";" + Texto.Numero(procesada) };
        }

        /// <summary>
        /// Inserts a line against a request. The app reads only the HTTP status, so failures answer
        /// a non-2xx status.
        /// </summary>
        public static object InsertComprobarLineaSolicitud(Peticion p)
        {
            Empresa e = p.Empresa;
            SolicitudTransferencia s = e.SolicitudRequerida(p.Q("IdSolicitud"), p.Q("NSolicitud"), 404);
            string articulo = p.Q("Articulo");
            double cantidad = Cantidad(p.Q("Cantidad"));
            if (double.IsNaN(cantidad) || cantidad <= 0)
            {
                throw new FalloApi("La cantidad debe ser un número mayor que 0.", 400);
            }
            double pedida = s.Lineas.Where(l => Texto.Igual(l.IDArticulo, articulo)).Sum(l => l.Cantidad);
            if (pedida <= 0)
            {
                throw new FalloApi("El artículo " + articulo + " no está en la solicitud " + s.NSolicitud + ".", 400);
            }
            double procesada = LineasDe(e, s).Where(l => Texto.Igual(l.IDArticulo, articulo)).Select(l => Cantidad(l.Cantidad)).Where(n => !double.IsNaN(n)).Sum();
            if (procesada + cantidad > pedida + 0.0000001)
            {
                throw new FalloApi("Se superaría la cantidad solicitada: quedan " + Texto.Numero(pedida - procesada) + ".", 409);
            }
            Articulo art = e.BuscarArticulo(articulo);
            LineaSolicitud linea = new LineaSolicitud
            {
                IDRegistro = p.Datos.NuevoId(),
                NSolicitud = s.NSolicitud,
                IDSolicitud = s.IdSolicitud,
                IDArticulo = art?.IDArticulo ?? articulo,
                DescArticulo = p.Q("DesArticulo") != "" ? p.Q("DesArticulo") : art?.DescArticulo ?? "",
                Cantidad = Texto.Numero(cantidad),
                IDUsuario = p.Usuario.IDUsuario,
                IDEmpresa = e.IDBaseDatos,
                FechaCreacionAudi = Datos.Ahora.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                Procesada = false,
                IdentDispositivo = p.Terminal,
            };
            e.LineasSolicitud.Add(linea);
            return new { IsSuccess = true, Message = "Línea " + linea.IDRegistro + " insertada en la solicitud " + s.NSolicitud + ": " + linea.IDArticulo + " x " + linea.Cantidad + "." };
        }

        /// <summary>
        /// Deletes an inserted line. The app reads only the HTTP status: not found answers 404.
        /// </summary>
        public static object DeleteLineaSolicitud(Peticion p)
        {
            Empresa e = p.Empresa;
            if (!int.TryParse(p.Q("IDRegistro"), out int id))
            {
                throw new FalloApi("Indique la línea a eliminar.", 400);
            }
            LineaSolicitud l = e.LineasSolicitud.FirstOrDefault(x => x.IDRegistro == id
                && (p.Q("IdSolicitud") == "" || Texto.Igual(x.IDSolicitud, p.Q("IdSolicitud"))))
                ?? throw new FalloApi("No existe la línea " + id + " de la solicitud.", 404);
            if (l.Procesada)
            {
                throw new FalloApi("La línea " + id + " ya está procesada.", 409);
            }
            e.LineasSolicitud.Remove(l);
            return new { IsSuccess = true, Message = "Línea " + id + " eliminada de la solicitud " + l.NSolicitud + "." };
        }
        #endregion
    }
}
