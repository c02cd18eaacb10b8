/*
 * Checks the manufacturing-order screens for company 1 or 2 against the running service. Dates are
 * built from today so the orders' start offsets keep their place in the date window. The list
 * shows a date window set in the Filtro panel and narrowed by text search. Double-tapping an order
 * opens tabs that load from the service when they appear and again on Actualizar. Picking a
 * material sends stock to the order and lowers its pending quantity. Long-pressed orders group a
 * material, and one quantity is split over them in selection order.
 */
using System;
using Xunit;
using Xunit.Abstractions;

namespace TorvaRen.SYDALOR.Tests
{
    /// <summary>
    /// Fabricación (issue 9): orders with the date filter, the order detail tabs, sending material
    /// to one order line and to several orders, and the orders with prepared material.
    /// </summary>
    public class FabricacionTests
    {
        /// <summary>
        /// xUnit's per-test output helper, handed to each Sesion.
        /// </summary>
        readonly ITestOutputHelper _salida;

        public FabricacionTests(ITestOutputHelper salida)
        {
            _salida = salida;
        }

        /// <summary>
        /// The dd/MM/yyyy form in which the screens show dates; Dia(-2) is two days before today.
        /// </summary>
        static string Dia(int dias) => DateTime.Today.AddDays(dias).ToString("dd/MM/yyyy");

        /// <summary>
        /// The yyyy-MM-dd form that the tests write into the date fields.
        /// </summary>
        static string Fecha(int dias) => DateTime.Today.AddDays(dias).ToString("yyyy-MM-dd");

        /// <summary>Company 1 windows with IBOFDIMOSTA -7 / IBOFDIMOST 3; OF-0904 starts 20 days ago.</summary>
        [Fact]
        public void OrdenesVentanaPorDefectoBusquedaYFiltroDeFechas()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                // The default window runs from 7 days back to 3 days ahead. OF-0901 at −2 is
                // inside it and OF-0904 at −20 is not.
                var lista = sesion.Abrir(1, "Fabricación", 1);
                Assert.StartsWith("=== Órdenes de Fabricación (OrdenesFabricacionPage) ===", lista);
                Assert.Contains("1. Estantería metálica 5 baldas | Nº Orden: OF-2026-0901 | Fecha Inicio: " + Dia(-2), lista);
                Assert.Contains("3. Estantería metálica 5 baldas | Nº Orden: OF-2026-0903", lista);
                Assert.DoesNotContain("OF-2026-0904", lista);

                // The search text matches part of the order number. A quoted empty string clears
                // it again.
                var buscada = sesion.Ejecutar("escribir filterText 0902");
                Assert.Contains("1. Estantería metálica 5 baldas | Nº Orden: OF-2026-0902", buscada);
                Assert.DoesNotContain("OF-2026-0901", buscada);
                sesion.Ejecutar("escribir filterText \"\"");

                // Opening and closing the filter keeps the window.
                var filtro = sesion.Ejecutar("tocar Filtro");
                // The panel shows the default window's two ends, Dia(-7) and Dia(3).
                Assert.Contains("datFechaInicioDesde [Fecha Inicio Desde]: " + Dia(-7), filtro);
                Assert.Contains("datFechaInicioHasta [Fecha Inidio Hasta]: " + Dia(3), filtro);
                Assert.Contains("3. Estantería metálica 5 baldas | Nº Orden: OF-2026-0903", sesion.Ejecutar("tocar btnFiltrar"));

                // A start from today drops 0901 (−2), leaving 0902 first.
                sesion.Ejecutar("tocar Filtro", "escribir datFechaInicioDesde " + Fecha(0));
                var desdeHoy = sesion.Ejecutar("tocar btnFiltrar");
                Assert.Contains("1. Estantería metálica 5 baldas | Nº Orden: OF-2026-0902", desdeHoy);
                Assert.DoesNotContain("OF-2026-0901", desdeHoy);

                // Going back 30 days takes in 0904 (−20) as the fourth order.
                sesion.Ejecutar("tocar Filtro", "escribir datFechaInicioDesde " + Fecha(-30));
                Assert.Contains("4. Estantería metálica 5 baldas | Nº Orden: OF-2026-0904 | Fecha Inicio: " + Dia(-20), sesion.Ejecutar("tocar btnFiltrar"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void DetalleConPestañasDetallesMaterialesYOperaciones()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Fabricación", 1);
                // A double tap on order 1 opens it on the Detalles tab.
                var detalles = sesion.Ejecutar("doble listView 1");
                Assert.Contains("Pestañas: *Detalles*  [Materiales]  [Operaciones]", detalles);
                Assert.Contains("Nº Orden: OF-2026-0901", detalles);
                Assert.Contains("Fecha Fin: " + Dia(1), detalles);
                Assert.Contains("Und. Fabricar: 10.00", detalles);
                // The order changes at the service; Actualizar reads it again.
                var orden = sesion.DatosApi.BuscarEmpresa(1).BuscarOrden(901);
                orden.QFabricada = 4;
                Assert.Contains("Und. Fabricadas: 4.00", sesion.Ejecutar("tocar Actualizar"));

                // The tab loads when it appears.
                var materiales = sesion.Ejecutar("tocar Materiales");
                // CHAP-2MM needs 20 and 15 are still pending; PERF-L40 has all 40 pending.
                Assert.Contains("1. Cod. Componente: CHAP-2MM | Chapa acero 2 mm 1x2 m | Cantidad: 20.000 | Pendiente: 15.000", materiales);
                Assert.Contains("2. Cod. Componente: PERF-L40 | Perfil L 40x40 acero 2 m | Cantidad: 40.000 | Pendiente: 40.000", materiales);
                // A refresh that finds no order (its start moved) keeps the order for the next one.
                orden.DiasInicio -= 60;
                Assert.Contains("SIN REGISTROS", sesion.Ejecutar("tocar Actualizar"));
                orden.DiasInicio += 60;
                Assert.Contains("2. Cod. Componente: PERF-L40", sesion.Ejecutar("tocar Actualizar"));

                var operaciones = sesion.Ejecutar("tocar Operaciones");
                Assert.Contains("1. Secuencia: 10 | Cod. Operacion: CORTE | Corte de chapa", operaciones);
                Assert.Contains("4. Secuencia: 40 | Cod. Operacion: MONT | Montaje y embalaje", operaciones);
                orden.DiasInicio -= 60;
                // On Operaciones the same shifted start brings a notice naming the window, which
                // needs OK before the next refresh.
                Assert.Contains("no empieza entre", sesion.Ejecutar("tocar Actualizar"));
                orden.DiasInicio += 60;
                Assert.Contains("4. Secuencia: 40 | Cod. Operacion: MONT", sesion.Ejecutar("responder OK", "tocar Actualizar"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// OF-0901 in company 1 (no pallets): PERF-L40 (plain) from an origin warehouse, CHAP-2MM
        /// (lot) from an origin location of the production warehouse; OF-0904 has nothing pending.
        /// </summary>
        [Fact]
        public void EnviaMaterialSimpleYDeLoteSinMatricula()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Fabricación", 1);
                sesion.Ejecutar("doble listView 1", "tocar Materiales");

                // The plain item offers origin warehouses, and sending without one is refused.
                var simple = sesion.Ejecutar("elegir listViewMateriales 2");
                Assert.Contains("lblDescArticulo: PERF-L40 - Perfil L 40x40 acero 2 m", simple);
                Assert.Contains("2. Almacén Central", simple);
                sesion.Ejecutar("escribir ntxtCantidad 30");
                Assert.Contains("El Almacen no puede estar vacio.", sesion.Ejecutar("tocar btnAceptar"));
                sesion.Ejecutar("elegir cmbAlmacen 2");
                // Sending 30 of the 40 pending leaves 10.
                var tras = sesion.Ejecutar("tocar btnAceptar");
                Assert.Contains("2. Cod. Componente: PERF-L40 | Perfil L 40x40 acero 2 m | Cantidad: 40.000 | Pendiente: 10.000", tras);

                // The lot item starts with an empty origin location taken from the production
                // warehouse. Sending 5 of its 15 pending leaves 10.
                var lote = sesion.Ejecutar("elegir listViewMateriales 1");
                Assert.Contains("cmbUbicacion [Ubicacion]: «»", lote);
                Assert.Contains("3. Pie de máquina 2", lote);
                sesion.Ejecutar("elegir cmbUbicacion 3", "escribir txtLote C-0051", "elegir cmbUbicacionDestino 2", "escribir ntxtCantidad 5");
                tras = sesion.Ejecutar("tocar btnAceptar");
                Assert.Contains("1. Cod. Componente: CHAP-2MM | Chapa acero 2 mm 1x2 m | Cantidad: 20.000 | Pendiente: 10.000", tras);

                // The stock moved: P-02 kept 7 of lot C-0051, so 8 more cannot come from there.
                sesion.Ejecutar("elegir listViewMateriales 1", "elegir cmbUbicacion 3", "escribir txtLote C-0051", "elegir cmbUbicacionDestino 2", "escribir ntxtCantidad 8");
                // The refusal names the item, warehouse, location and lot, with the stock on hand
                // and the quantity asked for.
                Assert.Contains("Stock insuficiente de CHAP-2MM en PROD / P-02, lote C-0051: hay 7 y se piden 8.", sesion.Ejecutar("tocar btnAceptar"));

                // Cancels, goes back and widens the window so 0904 is listed fourth.
                sesion.Ejecutar("tocar btnCancelar", "atras", "tocar Filtro", "escribir datFechaInicioDesde " + Fecha(-30), "tocar btnFiltrar");
                sesion.Ejecutar("doble listView 4", "tocar Materiales");
                // 0904 has nothing pending, so picking its material is refused.
                Assert.Contains("No tiene cantidad pendiente de preparar.", sesion.Ejecutar("elegir listViewMateriales 1"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>Company 2 (IBGXM "1"): AGUA-15 of OF-0951 from pallet MT000102 (CEN / R01-A2, lot A2612).</summary>
        [Fact]
        public void EnviaMaterialDeLoteDesdeMatricula()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(2, "Fabricación", 1);
                sesion.Ejecutar("doble listView 1", "tocar Materiales");
                sesion.Ejecutar("elegir listViewMateriales 3");
                // Accepted before any pallet is read: nothing is sent without an origin.
                Assert.Contains("El Almacen no puede estar vacio.", sesion.Ejecutar("elegir cmbUbicacionDestino 2", "tocar btnAceptar"));

                // An unknown pallet is reported by its number without the prefix.
                Assert.Contains("La matrícula 000999 no existe.", sesion.Ejecutar("escribir txtMatricula MT000999", "intro txtMatricula"));
                // Reading a known pallet fills its location, its lot and its stock of 60.
                var leida = sesion.Ejecutar("escribir txtMatricula MT000102", "intro txtMatricula");
                Assert.Contains("txtUbicacionMatricula [Ubicacion]: «R01-A2»", leida);
                Assert.Contains("txtLote [Lote]: «A2612»", leida);
                Assert.Contains("ntxtCantidadInfo [Cantidad Matricula]: «60.00»", leida);

                sesion.Ejecutar("elegir cmbUbicacionDestino 2", "escribir ntxtCantidad 12");
                // Sending 12 takes the 20 pending down to 8 and the pallet from 60 down to 48.
                var tras = sesion.Ejecutar("tocar btnAceptar");
                Assert.Contains("3. Cod. Componente: AGUA-15 | Agua mineral 1,5 L (pack 6) | Cantidad: 20.000 | Pendiente: 8.000", tras);

                // The pallet now holds 48.
                sesion.Ejecutar("elegir listViewMateriales 3");
                Assert.Contains("ntxtCantidadInfo [Cantidad Matricula]: «48.00»", sesion.Ejecutar("escribir txtMatricula MT000102", "intro txtMatricula"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// OF-0904 (PERF-L40 fully prepared), OF-0901 (40 pending) and OF-0902 (20 pending): 50 go
        /// to 0901 and 0902 in that order; 0904 gets nothing.
        /// </summary>
        [Fact]
        public void EnviaUnMaterialAVariasOrdenesRepartiendoLoPendiente()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Fabricación", 1);
                // Aceptar with no order selected shows a notice, and OK dismisses it before the
                // window is widened.
                Assert.Contains("No se han seleccionado ordenes", sesion.Ejecutar("tocar Aceptar"));
                sesion.Ejecutar("responder OK", "tocar Filtro", "escribir datFechaInicioDesde " + Fecha(-30), "tocar btnFiltrar");
                // A long press on each list item selects orders 0904, 0901 and 0902, in that
                // order.
                sesion.Ejecutar("mantener listView 4", "mantener listView 1", "mantener listView 2");

                var agrupados = sesion.Ejecutar("tocar Aceptar");
                Assert.StartsWith("=== Materiales Agrupados (OrdenFabricacionMaterialesMultiplesPage) ===", agrupados);
                // The grouped line adds the orders together. Pending is 40 + 20 + 0 = 60, and the
                // 76 needed leaves 16 for 0904.
                Assert.Contains("1. Cod. Componente: PERF-L40 | Perfil L 40x40 acero 2 m | Cantidad: 76.000 | Pendiente: 60.000", agrupados);

                sesion.Ejecutar("elegir listViewMateriales 1", "elegir cmbAlmacen 2", "escribir ntxtCantidad 50");
                // The 50 fill 0901's 40 first, and the remaining 10 go to 0902. 0904, with none
                // pending, gets no line.
                var aviso = sesion.Ejecutar("tocar btnAceptar");
                Assert.Contains("OF-2026-0901: Transferidos 40 x PERF-L40 de ALM01 a PROD / P-01. OF-2026-0902: Transferidos 10 x PERF-L40 de ALM01 a PROD / P-01.", aviso);
                Assert.DoesNotContain("OF-2026-0904:", aviso);
                // Grouped pending drops to 60 − 50 = 10.
                Assert.Contains("Cod. Componente: PERF-L40 | Perfil L 40x40 acero 2 m | Cantidad: 76.000 | Pendiente: 10.000", sesion.Ejecutar("responder OK"));

                sesion.Ejecutar("atras", "doble listView 2");
                // 0902 keeps 10 of its 20 pending.
                Assert.Contains("2. Cod. Componente: PERF-L40 | Perfil L 40x40 acero 2 m | Cantidad: 20.000 | Pendiente: 10.000", sesion.Ejecutar("tocar Materiales"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void MaterialesPreparadosDeLasOrdenes()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                // Entry 2 lists only orders with material already prepared, so 0902 is absent.
                var lista = sesion.Abrir(1, "Fabricación", 2);
                Assert.StartsWith("=== Devolución de Material (OrdenesFabricacionDevMatePage) ===", lista);
                Assert.Contains("1. Estantería metálica 5 baldas | Nº Orden: OF-2026-0901", lista);
                Assert.Contains("2. Estantería metálica 5 baldas | Nº Orden: OF-2026-0904", lista);
                Assert.DoesNotContain("OF-2026-0902", lista);

                Assert.Contains("Pestañas: *Detalles*  [Materiales Preparados]", sesion.Ejecutar("doble listView 1"));
                // Only CHAP-2MM appears, with 5 prepared (20 needed less 15 pending); PERF-L40 has
                // none prepared.
                var preparados = sesion.Ejecutar("tocar Materiales Preparados");
                Assert.Contains("1. Cod. Componente: CHAP-2MM | Chapa acero 2 mm 1x2 m | Cantidad: 20.000 | Preparadas: 5.000", preparados);
                Assert.DoesNotContain("PERF-L40", preparados);
                // A refresh that finds nothing prepared keeps the order for the next one.
                var chapa = sesion.DatosApi.BuscarEmpresa(1).BuscarOrden(901).Materiales.Find(m => m.IDComponente == "CHAP-2MM");
                // Setting the prepared quantity to 0 empties the tab, and putting 5 back restores
                // it.
                chapa.QPreparadaApp = 0;
                Assert.Contains("SIN REGISTROS", sesion.Ejecutar("tocar Actualizar"));
                chapa.QPreparadaApp = 5;
                Assert.Contains("1. Cod. Componente: CHAP-2MM", sesion.Ejecutar("tocar Actualizar"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }
    }
}
