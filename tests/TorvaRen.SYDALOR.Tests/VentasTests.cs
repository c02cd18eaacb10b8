/*
 * Drives the sales screens end to end through a Sesion that each test opens with the API enabled
 * and disposes at the end. Each test opens a Ventas screen, sends text commands such as elegir,
 * escribir, tocar, escanear and responder, and checks the page text that each call returns. The
 * tests cover the order list and its filter, the stock locations of a line, shipping lines with
 * and without lot or matricula under stock checks, deleting a read line, submitting with Terminar,
 * and leaving with lines not submitted. Each test ends by asserting that the session's console
 * recorded no errors.
 */
using Xunit;
using Xunit.Abstractions;

namespace TorvaRen.SYDALOR.Tests
{
    /// <summary>
    /// Ventas (issue 8): sales orders, available locations, shipping lines, viewing/deleting the
    /// shipped lines, submitting them and leaving with lines not submitted.
    /// </summary>
    public class VentasTests
    {
        /// <summary>
        /// Output helper that xUnit injects; it is handed to every Sesion these tests create.
        /// </summary>
        readonly ITestOutputHelper _salida;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own helper.
        /// </summary>
        public VentasTests(ITestOutputHelper salida)
        {
            _salida = salida;
        }

        [Fact]
        public void PedidosDeVentaListaFiltroYDetalle()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                // Abrir returns the text of the page it lands on, here the sales order list with
                // its entries numbered from 1.
                var lista = sesion.Abrir(1, "Ventas", 1);
                Assert.StartsWith("=== Pedidos de Venta (PedidoVentaPage) ===", lista);
                Assert.Contains("1. Nº Pedido: PV-2026-0701", lista);
                Assert.Contains("3. Nº Pedido: PV-2026-0703", lista);

                // After filtering by "obra", PV-2026-0702 becomes entry 1 and 0701 disappears, so
                // numbering follows the filtered list.
                var filtrada = sesion.Ejecutar("escribir filterText obra");
                Assert.Contains("1. Nº Pedido: PV-2026-0702", filtrada);
                Assert.DoesNotContain("PV-2026-0701", filtrada);

                // Entry 1 of the filtered list is PV-2026-0702, so the detail shows that order: 2
                // of 3 lines pending, and TUER-M8 with 0 pending units.
                var detalle = sesion.Ejecutar("elegir listView 1");
                Assert.Contains("Cliente: Construcciones Deusto, S.A.", detalle);
                Assert.Contains("Lineas Pdt. Servir:  2 / 3", detalle);
                Assert.Contains("Cod.Articulo: TUER-M8 | Tuerca M8 (caja 100) | Und. Pend.: 0.000", detalle);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void UbicacionesDisponiblesDeUnaLineaOSinStock()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Ventas", 1);
                // Opens the second order of the unfiltered list.
                sesion.Ejecutar("elegir listView 2");

                // Lines sorted by pending units: PINT-BL, ESTANT-5 (no stock), TUER-M8.
                var ubicaciones = sesion.Ejecutar("tocar icono 1");
                Assert.StartsWith("=== UbicacionesDisponiblesPage ===", ubicaciones);
                Assert.Contains("lblDescArticulo: PINT-BL - Pintura epoxi blanca 15 L", ubicaciones);
                Assert.Contains("Ubicacion: B-01-01 - Pasillo B, estantería 1, nivel 1 | Lote: P-1107", ubicaciones);
                Assert.Contains("Stock Disponible: 10.000", ubicaciones);

                sesion.Ejecutar("tocar Cerrar");
                Assert.Contains("No hay stock disponible del articulo.", sesion.Ejecutar("tocar icono 2"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void ExpideLineaSimpleYDeLoteSinMatriculaYRechazaMasQueElStock()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Ventas", 2);
                // Order PV-2026-0701: ACE-5W30 (lot), TAL-18V, TORN-M8.
                sesion.Ejecutar("elegir listView 1");

                // TORN-M8 is the third line and is a plain item, so its page has no matricula
                // field.
                var simple = sesion.Ejecutar("elegir listView 3");
                Assert.Contains("lblDescArticulo: TORN-M8", simple);
                Assert.DoesNotContain("txtMatricula", simple);
                // Ejecutar runs its commands in order; asking for 500 against the 120 available is
                // refused with a message naming the warehouse and both quantities.
                var rechazada = sesion.Ejecutar("escribir ntxtCantidad 500", "tocar Insertar");
                Assert.Contains("lblMensaje: Stock insuficiente de TORN-M8 en ALM01: hay 120 disponibles y se piden 500.", rechazada);
                // 20 is within the 120 available, so the insert succeeds and control returns to
                // the line page.
                Assert.StartsWith("=== ExpedicionesVentaLineaPage ===", sesion.Ejecutar("escribir ntxtCantidad 20", "tocar Insertar"));

                sesion.Ejecutar("elegir listView 1");
                // ACE-5W30 is a lot item and needs a location, so inserting before choosing one is
                // refused.
                Assert.Contains("lblMensaje: La Ubicacion no puede estar vacia.", sesion.Ejecutar("tocar Insertar"));
                sesion.Ejecutar("elegir cmbUbicacion 2", "escribir txtLote L2601");
                // In location A-02-01, lot L2601 holds 24, so a request for 30 fails.
                Assert.Contains("lblMensaje: Stock insuficiente de ACE-5W30 en ALM01 / A-02-01, lote L2601: hay 24 disponibles y se piden 30.",
                    sesion.Ejecutar("escribir ntxtCantidad 30", "tocar Insertar"));
                // 6 is within the 24 available, so this insert succeeds.
                Assert.StartsWith("=== ExpedicionesVentaLineaPage ===", sesion.Ejecutar("escribir ntxtCantidad 6", "tocar Insertar"));

                var leidas = sesion.Ejecutar("tocar Ver Leidas");
                Assert.Contains("1. icono | ACE-5W30 - Aceite motor 5W30 5 L | Cantidad: 6.000 | Lote: L2601 | Ubicacion: A-02-01", leidas);
                // The trailing newline checks that the TORN-M8 entry ends at its quantity, with no
                // lot or location appended.
                Assert.Contains("2. icono | TORN-M8 - Tornillo hexagonal M8x40 (caja 100) | Cantidad: 20.000\n", leidas);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void ExpideLineaDeMatriculaConMatriculaDePicking()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(2, "Ventas", 2);
                sesion.Ejecutar("elegir listView 1");
                sesion.Ejecutar("elegir listView 1");

                // MT000104 belongs to another item and is rejected; MT000101 fills in location
                // R01-A1, lot A2611 and quantity 60.
                Assert.Contains("La matrícula no corresponde con el artículo seleccionado", sesion.Ejecutar("escanear MT000104"));
                var leida = sesion.Ejecutar("escanear MT000101");
                Assert.Contains("txtUbicacionMatricula [Ubicacion]: «R01-A1»", leida);
                Assert.Contains("txtLote [Lote]: «A2611»", leida);
                Assert.Contains("ntxtCantidadInfo [Cant. Matricula]: «60.00»", leida);

                // The error names the code as 999999, without the MT prefix.
                Assert.Contains("lblMensaje: La matrícula 999999 no existe.", sesion.Ejecutar("escribir txtMatriculaPicking MT999999", "intro txtMatriculaPicking"));
                sesion.Ejecutar("escribir txtMatriculaPicking MT000900", "intro txtMatriculaPicking");
                // The check uses matricula 000101 from the scan with its 60 units, so 70 fails.
                Assert.Contains("lblMensaje: Stock insuficiente de AGUA-15 en CEN / R01-A1, lote A2611, matrícula 000101: hay 60 disponibles y se piden 70.",
                    sesion.Ejecutar("escribir ntxtCantidad 70", "tocar Insertar"));
                // 30 is within the 60 on the matricula, so the line is accepted.
                Assert.StartsWith("=== ExpedicionesVentaLineaPage ===", sesion.Ejecutar("escribir ntxtCantidad 30", "tocar Insertar"));

                Assert.Contains("1. icono | AGUA-15 - Agua mineral 1,5 L (pack 6) | Cantidad: 30.000 | Lote: A2611 | Ubicacion: R01-A1 | Matricula: 000101",
                    sesion.Ejecutar("tocar Ver Leidas"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void VerLeidasEliminaUnaLinea()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Ventas", 2);
                sesion.Ejecutar("elegir listView 1", "elegir listView 3", "tocar Insertar", "elegir listView 2", "tocar Insertar");

                var leidas = sesion.Ejecutar("tocar Ver Leidas");
                Assert.Contains("1. icono | TAL-18V - Taladro percutor 18 V | Cantidad: 1.000", leidas);
                Assert.Contains("2. icono | TORN-M8", leidas);

                // Icon 2 is TORN-M8; deleting it asks for confirmation first.
                Assert.Contains("Se va a eliminar la linea seleccionada. ¿Desea continuar?", sesion.Ejecutar("tocar icono 2"));
                var quedan = sesion.Ejecutar("responder SI");
                Assert.Contains("1. icono | TAL-18V", quedan);
                Assert.DoesNotContain("TORN-M8", quedan);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void TerminarBajaElStockSubeLoServidoYElPedidoSaleDePendientes()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Ventas", 2);
                // Two of the three lines of PV-2026-0701 are read here.
                sesion.Ejecutar("elegir listView 1", "elegir listView 3", "tocar Insertar", "elegir listView 2", "tocar Insertar");
                // The third line, ACE-5W30, takes location 2 and lot L2601 with its prefilled
                // quantity.
                sesion.Ejecutar("elegir listView 1", "elegir cmbUbicacion 2", "escribir txtLote L2601", "tocar Insertar");

                Assert.Contains("¿Desea Tramitar la expedición de las lineas procesadas?", sesion.Ejecutar("tocar Terminar"));
                // All three read lines are submitted as one order.
                Assert.Contains("Tramitadas 3 líneas de expedición de 1 pedido.", sesion.Ejecutar("responder SI"));
                // After OK the shipping list no longer shows the order as pending.
                var pendientes = sesion.Ejecutar("responder OK");
                Assert.StartsWith("=== Expediciones (ExpedicionesVentaPage) ===", pendientes);
                Assert.DoesNotContain("PV-2026-0701", pendientes);

                // Goes back and reopens the order list; entry 1 is PV-2026-0701 again, now with 0
                // of 3 lines pending.
                sesion.Ejecutar("atras", "elegir listViewMenu 1");
                var detalle = sesion.Ejecutar("elegir listView 1");
                Assert.Contains("Lineas Pdt. Servir:  0 / 3", detalle);
                // 100 is the 120 checked earlier less the 20 shipped.
                Assert.Contains("Stock Disponible: 100.000", sesion.Ejecutar("tocar icono 1"));
                sesion.Ejecutar("tocar Cerrar");
                // 18 is the 24 in lot L2601 less the 6 shipped; the regex accepts any expiry date.
                Assert.Matches(@"Lote: L2601 \| Fecha Caducidad: [^|]+ \| Stock Disponible: 18\.000", sesion.Ejecutar("tocar icono 2"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void SalirConLineasSinTramitarAvisaYLasConserva()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Ventas", 2);
                sesion.Ejecutar("elegir listView 1", "elegir listView 3", "tocar Insertar");

                // Leaving with a read line that was not submitted asks for confirmation.
                Assert.Contains("Recuerde que deja líneas sin tramitar", sesion.Ejecutar("tocar Salir"));
                // NO keeps the user on the line page.
                Assert.StartsWith("=== ExpedicionesVentaLineaPage ===", sesion.Ejecutar("responder NO"));
                sesion.Ejecutar("tocar Salir");
                // SI leaves to the shipping list without submitting.
                Assert.StartsWith("=== Expediciones (ExpedicionesVentaPage) ===", sesion.Ejecutar("responder SI"));

                sesion.Ejecutar("elegir listView 1");
                // Reopening the order shows that the read line was kept with its 20 units.
                Assert.Contains("1. icono | TORN-M8 - Tornillo hexagonal M8x40 (caja 100) | Cantidad: 20.000", sesion.Ejecutar("tocar Ver Leidas"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }
    }
}
