/*
 * Walks the purchase-receipt screens and checks the rendered text. Each test opens Compras entry 1
 * for company 1 or 2 with Abrir, then picks a warehouse, a supplier and an order, in that order;
 * the supplier list follows the warehouse chosen. Receiving a line lowers its pending quantity.
 * Received lines are listed under Ver Leidas, and deleting one puts its quantity back to pending.
 * Terminar submits them into stock. Salir with unsubmitted lines asks before discarding them.
 */
using Xunit;
using Xunit.Abstractions;

namespace TorvaRen.SYDALOR.Tests
{
    /// <summary>
    /// Compras (issue 7): receiving purchase-order lines, viewing/deleting the received lines,
    /// submitting them and leaving the receipt screen with lines not submitted.
    /// </summary>
    public class ComprasTests
    {
        /// <summary>
        /// xUnit's per-test output helper, handed to each Sesion.
        /// </summary>
        readonly ITestOutputHelper _salida;

        public ComprasTests(ITestOutputHelper salida)
        {
            _salida = salida;
        }

        /// <summary>Almacén Central, Ferretería Industrial Vasca, order PC-2026-0501 and a delivery note.</summary>
        static string Pedido501(Sesion sesion) =>
            sesion.Ejecutar("elegir cmbAlmacenOrigen 2", "elegir cmbProveedor 1", "elegir cmbPedido 1", "escribir txtNAlbaran ALB-7781");

        [Fact]
        public void RecibeLineaNormalYDeLoteYSalenDePendientes()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Compras", 1);
                // Pending lines show the pending quantity, then the item. Picking one before a
                // delivery note is typed is refused with a message.
                sesion.Ejecutar("elegir cmbAlmacenOrigen 2", "elegir cmbProveedor 1", "elegir cmbPedido 1");
                Assert.Contains("1. 50.000 | TORN-M8 - Tornillo hexagonal M8x40 (caja 100)", sesion.Pantalla);
                Assert.Contains("lblMensaje: El Nº de Albaran no puede estar vacio.", sesion.Ejecutar("elegir listViewArticulos 1"));

                // A typed quantity (the box holds a decimal) is received; the rest stays pending.
                sesion.Ejecutar("escribir txtNAlbaran ALB-7781", "escribir datFechaAlbaran 2026-12-12", "elegir listViewArticulos 1");
                // The quantity box opens with the full 50 pending, written with two decimals.
                // Receiving 20 leaves 50 − 20 = 30 pending.
                Assert.Contains("ntxtCantidad [Cantidad]: «50.00»", sesion.Pantalla);
                sesion.Ejecutar("escribir ntxtCantidad 20", "tocar Insertar");
                Assert.Contains("1. 30.000 | TORN-M8", sesion.Pantalla);

                // Lot item: the IBLDFRC lot is offered, a location is required.
                sesion.Ejecutar("elegir cmbProveedor 2", "elegir cmbPedido 1", "escribir txtNAlbaran LN-55", "elegir listViewArticulos 1");
                // The lot box is prefilled with SIN-LOTE, the default receipt lot that the sync
                // test in CoreTests reads from the global parameters.
                Assert.Contains("txtLote [Lote]: «SIN-LOTE»", sesion.Pantalla);
                Assert.Contains("lblMensaje: La Ubicacion no puede estar vacia.", sesion.Ejecutar("tocar Insertar"));
                // After location, lot and expiry are given, the second supplier's only pending
                // line is received in full, so no pending lines remain.
                sesion.Ejecutar("elegir cmbUbicacion 5", "escribir txtLote L2610", "escribir datFechaCaducidad 2028-10-31", "tocar Insertar");
                Assert.Contains("No se han encontrado Lineas Pendientes", sesion.Pantalla);

                // Ver Leidas lists the lines received from both orders. The lot line keeps its lot
                // and the location picked, and the first line keeps its delivery note and the 20
                // received.
                var leidas = sesion.Ejecutar("tocar Ver Leidas");
                Assert.Contains("ACE-5W30 - Aceite motor 5W30 5 L | Cantidad: 48.000 | Lote: L2610 | Ubicacion: A-02-01", leidas);
                Assert.Contains("Su Albaran: ALB-7781 | TORN-M8 - Tornillo hexagonal M8x40 (caja 100) | Cantidad: 20.000", leidas);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void MasDeLoPendientePreguntaAntesDeInsertar()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Compras", 1);
                Pedido501(sesion);
                sesion.Ejecutar("elegir listViewArticulos 2", "escribir ntxtCantidad 35", "tocar Insertar");
                Assert.Contains("La cantidad indicada es mayor que la del pedido seleccionado, ¿DESEA INSERTAR EL REGISTRO?", sesion.Pantalla);
                // Answering NO stays on the line screen with nothing inserted.
                Assert.StartsWith("=== Detalles Recepcion (RecepcionComprasLineaPage) ===", sesion.Ejecutar("responder NO"));

                // Answering SI inserts the 35 and returns to the receipt screen. The line leaves
                // the pending list because 35 covers the 30 pending.
                sesion.Ejecutar("tocar Insertar", "responder SI");
                Assert.StartsWith("=== Recepción de Compras (RecepcionComprasPage) ===", sesion.Pantalla);
                Assert.DoesNotContain("TUER-M8", sesion.Pantalla);
                Assert.Contains("TUER-M8 - Tuerca M8 (caja 100) | Cantidad: 35.000", sesion.Ejecutar("tocar Ver Leidas"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void ConMatriculasRecibeSobreLaMatriculaLeida()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                // Company 2 works with pallets. The lot line needs a pallet read, and a number
                // typed without its prefix is refused.
                sesion.Abrir(2, "Compras", 1);
                sesion.Ejecutar("elegir cmbAlmacenOrigen 2", "elegir cmbProveedor 1", "elegir cmbPedido 1", "escribir txtNAlbaran AS-9001",
                    "elegir listViewArticulos 1", "elegir cmbUbicacion 2", "escribir txtLote A2640", "escribir txtMatricula 000101");
                Assert.Contains("lblMensaje: La Matricula Destino leida no es una matricula.", sesion.Ejecutar("tocar Insertar"));

                // Reading the label fills the quantity with its stock (60 of the 120 ordered).
                Assert.Contains("ntxtCantidad [Cantidad]: «60.00»", sesion.Ejecutar("escribir txtMatricula MT000101", "intro txtMatricula"));
                // Receiving the 60 on the pallet leaves 120 − 60 = 60 pending.
                Assert.Contains("1. 60.000 | AGUA-15", sesion.Ejecutar("tocar Insertar"));
                // The received line records the pallet number without its prefix.
                Assert.Contains("Cantidad: 60.000 | Lote: A2640 | Ubicacion: R01-A1 | Matricula: 000101", sesion.Ejecutar("tocar Ver Leidas"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void VerLeidasYEliminarDevuelveLaCantidadAPendiente()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Compras", 1);
                Pedido501(sesion);
                sesion.Ejecutar("elegir listViewArticulos 1", "escribir ntxtCantidad 20", "tocar Insertar",
                    "elegir listViewArticulos 2", "tocar Insertar");

                var leidas = sesion.Ejecutar("tocar Ver Leidas");
                Assert.Contains("1. icono | Pedido Compra: PC-2026-0501 | Su Albaran: ALB-7781 | TORN-M8 - Tornillo hexagonal M8x40 (caja 100) | Cantidad: 20.000", leidas);
                Assert.Contains("2. icono | Pedido Compra: PC-2026-0501 | Su Albaran: ALB-7781 | TUER-M8 - Tuerca M8 (caja 100) | Cantidad: 30.000", leidas);

                Assert.Contains("Se va a eliminar la linea seleccionada. ¿Desea continuar?", sesion.Ejecutar("tocar icono 1"));
                sesion.Ejecutar("responder SI");
                Assert.DoesNotContain("TORN-M8", sesion.Pantalla);
                Assert.Contains("1. icono | Pedido Compra: PC-2026-0501 | Su Albaran: ALB-7781 | TUER-M8", sesion.Pantalla);

                // Back on the receipt screen the deleted 20 are pending again: 30 + 20 = 50.
                Assert.Contains("1. 50.000 | TORN-M8", sesion.Ejecutar("atras"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void TerminarTramitaLasLineasSubeElStockYQuitaElPedidoRecibido()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Compras", 1);
                Pedido501(sesion);
                // Each line is received at its proposed full quantity. Once the first line leaves
                // the pending list the second moves to position 1, so listViewArticulos 1 is
                // picked twice.
                sesion.Ejecutar("elegir listViewArticulos 1", "tocar Insertar", "elegir listViewArticulos 1", "tocar Insertar");
                Assert.Contains("No se han encontrado Lineas Pendientes", sesion.Pantalla);

                // Terminar asks first; SI reports how many lines were submitted.
                Assert.Contains("¿Desea Tramitar la recepcion de las lineas procesadas?", sesion.Ejecutar("tocar Terminar"));
                Assert.Contains("lblMensaje: 2 línea(s) tramitada(s).", sesion.Ejecutar("responder SI"));

                // PC-2026-0501 is fully received: its supplier has nothing left in Almacén Central.
                var proveedores = sesion.Ejecutar("elegir cmbAlmacenOrigen 2");
                Assert.Contains("1. Lubricantes del Norte, S.L.", proveedores);
                Assert.DoesNotContain("Ferretería", proveedores);
                Assert.Contains("No se han encontrado Lineas Recepcionadas", sesion.Ejecutar("tocar Ver Leidas"));

                // Stock entry 5 searches by item. The two received items now show their stock in
                // Almacén Central.
                sesion.Ejecutar("menu Stock", "elegir listViewMenu 5", "escribir txtIDArticulo TORN-M8", "tocar Buscar");
                Assert.Contains("Almacen: Almacén Central | Ubicacion: A-01-01 | Lote: | F.Cad: | Stock: 170", sesion.Pantalla);
                sesion.Ejecutar("escribir txtIDArticulo TUER-M8", "tocar Buscar");
                Assert.Contains("Almacen: Almacén Central | Ubicacion: A-01-02 | Lote: | F.Cad: | Stock: 110", sesion.Pantalla);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void SalirConLineasSinTramitarPreguntaYDescartarLasElimina()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.Abrir(1, "Compras", 1);
                Pedido501(sesion);
                // The same two full receipts as in the Terminar test, left unsubmitted.
                sesion.Ejecutar("elegir listViewArticulos 1", "tocar Insertar", "elegir listViewArticulos 1", "tocar Insertar");

                // Salir asks while received lines are unsubmitted; NO keeps the receipt screen.
                Assert.Contains("Hay lineas sin Tramitar. ¿Desea Salir y eliminar las lineas recepcionadas sin tramitar?", sesion.Ejecutar("tocar Salir"));
                Assert.StartsWith("=== Recepción de Compras (RecepcionComprasPage) ===", sesion.Ejecutar("responder NO"));

                sesion.Ejecutar("tocar Salir");
                // SI returns to the Compras submenu and discards the received lines.
                Assert.StartsWith("=== Compras (SubMenuPage) ===", sesion.Ejecutar("responder SI"));

                sesion.Ejecutar("elegir listViewMenu 1");
                Assert.Contains("No se han encontrado Lineas Recepcionadas", sesion.Ejecutar("tocar Ver Leidas"));
                Assert.Contains("1. 50.000 | TORN-M8", sesion.Ejecutar("atras", "elegir cmbAlmacenOrigen 2", "elegir cmbProveedor 1", "elegir cmbPedido 1"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }
    }
}
