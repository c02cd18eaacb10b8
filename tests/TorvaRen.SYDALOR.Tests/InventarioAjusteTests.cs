using System;
using System.Net.Http;
using Xunit;
using Xunit.Abstractions;

namespace TorvaRen.SYDALOR.Tests
{
    /// <summary>
    /// Stock jobs, part 1 (stocks.md §1.1-1.4): inventory count, inventory detail, blind inventory
    /// and stock adjustment, run through the real pages against the Api stand-in. Company 1 works
    /// by item (IBGXM 0), company 2 by pallet label (IBGXM 1, labels read as "MT" + code).
    /// </summary>
    public class InventarioAjusteTests
    {
        /// <summary>
        /// Receives each command and the screen after it through Sesion, so a failing test's log
        /// shows the whole dialogue up to the failure.
        /// </summary>
        readonly ITestOutputHelper _salida;

        /// <summary>
        /// xUnit builds a new instance for every test, so this helper belongs to one test only.
        /// </summary>
        public InventarioAjusteTests(ITestOutputHelper salida)
        {
            _salida = salida;
        }

        /// <summary>Logged in as admin, company picked, screen N of the Stock submenu open.</summary>
        Sesion Abrir(int empresa, int pantalla)
        {
            var sesion = new Sesion(_salida, conApi: true);
            // The section name "Stock" must match the side-menu entry, and pantalla is the index
            // in that section's listViewMenu, for example 3 opens Ajuste de Stock.
            sesion.Abrir(empresa, "Stock", pantalla);
            return sesion;
        }

        /// <summary>The pending count lines of a warehouse as the service sends them (JSON).</summary>
        static string LineasInventario(Sesion sesion, int empresa, string almacen)
        {
            // Calls the service over HTTP outside the app, so the assertions check what the
            // service holds rather than what the page chose to display.
            using (var cliente = new HttpClient())
            {
                // The service reads company and credentials from these headers; the company number
                // must match the one the test logged into, or another company's lines come back.
                cliente.DefaultRequestHeaders.Add("IDEmpresa", empresa.ToString());
                cliente.DefaultRequestHeaders.Add("Usuario", "admin");
                cliente.DefaultRequestHeaders.Add("Password", "admin");
                // Blocks on the call because the tests are synchronous; the result is the raw JSON
                // text, which callers search as a string.
                return cliente.GetStringAsync(sesion.UrlApi + "/API.asmx/GetLineasInventario?IDAlmacen=" + almacen).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Formatted dd/MM/yyyy to match the date in the overwrite prompt and in the first column
        /// of the detail grid, both of which show the day the reading was made.
        /// </summary>
        static string Hoy => DateTime.Today.ToString("dd/MM/yyyy");

        /// <summary>
        /// Company 1 counts by item code: a plain item, a lot item from a GS1-128 scan, an
        /// overwrite of a repeated reading, an unknown code, and a warehouse whose locations cannot
        /// be loaded.
        /// </summary>
        [Fact]
        public void Inventario_PorCodigoCuentaArticuloYLoteYSobrescribeLaLecturaRepetida()
        {
            // Screen 1 of the Stock menu is Inventario.
            using (var sesion = Abrir(1, 1))
            {
                Assert.StartsWith("=== Inventario (InventarioPage) ===", sesion.Pantalla);
                // Picker index 2 is ALM01 (Almacén Central); Empezar has to come before the scan,
                // or no count is open to record into.
                sesion.Ejecutar("elegir cmbAlmacen 2", "tocar Empezar", "escribir txtCodBarras TORN-M8", "intro txtCodBarras", "escribir ntxtCantidad 118");
                Assert.Contains("lblMensaje: Lectura registrada: TORN-M8: 118.", sesion.Ejecutar("tocar Aceptar"));

                // Lot item read as a GS1-128 code: item and lot come from the scan, the location is picked.
                sesion.Ejecutar("escanear (01)ACE-5W30(10)L2602", "escribir ntxtCantidad 35", "elegir cmbUbicacion 5");
                // The scan (01)ACE-5W30(10)L2602 is split by its application identifiers: 01 gives
                // the item and 10 gives the lot. Location index 5 is A-02-01.
                Assert.Contains("lblMensaje: Lectura registrada: ACE-5W30 lote L2602 en A-02-01: 35.", sesion.Ejecutar("tocar Aceptar"));

                // The same item counted again: the service refuses, the page offers to overwrite.
                sesion.Ejecutar("escribir txtCodBarras TORN-M8", "intro txtCodBarras", "escribir ntxtCantidad 119", "tocar Aceptar");
                Assert.Contains("Ya existe una lectura de TORN-M8 del " + Hoy + " en el almacén ALM01 con cantidad 118. ¿Quieres sobreescribir la lectura anterior?", sesion.Pantalla);
                // Accepting the prompt sends the reading again as an overwrite, so the stored
                // count becomes 119 rather than 118 + 119.
                Assert.Contains("lblMensaje: Lectura registrada: TORN-M8: 119 (sobrescrita).", sesion.Ejecutar("responder Aceptar"));

                // An unknown code shows the service's message and clears the field.
                sesion.Ejecutar("escribir txtCodBarras NOEXISTE", "intro txtCodBarras");
                Assert.Contains("lblMensaje: El artículo NOEXISTE no existe.", sesion.Pantalla);
                // The rejected code is cleared so that the next scan does not append to it.
                Assert.Contains("txtCodBarras [Codigo de Barras]: «»", sesion.Pantalla);

                sesion.Ejecutar("tocar \"Detalle Inventario\"");
                // Grid columns are date, an empty column, item, quantity, location, lot, expiry
                // and an empty id column for rows made in this session; the plain item has no
                // location or lot.
                Assert.Contains(Hoy + " |  | TORN-M8 | 119 |  |  |  | ", sesion.Pantalla);
                // Checks the overwrite replaced the 118 row instead of adding a second row.
                Assert.DoesNotContain("| TORN-M8 | 118 |", sesion.Pantalla);
                Assert.Contains(Hoy + " |  | ACE-5W30 | 35 | A-02-01 | L2602 |  | ", sesion.Pantalla);

                // A warehouse whose locations the service cannot give: its message, and the previous
                // warehouse's locations are not offered for it.
                sesion.Ejecutar("atras");
                sesion.DatosApi.BuscarEmpresa(1).Almacenes.RemoveAll(a => a.IDAlmacen == "ALM02");
                Assert.Contains("lblMensaje: El almacén ALM02 no existe.", sesion.Ejecutar("elegir cmbAlmacen 4"));
                // A lot scan needs the warehouse's locations, which failed to load in the step
                // before.
                sesion.Ejecutar("tocar Empezar", "escribir txtCodBarras (01)ACE-5W30(10)L2602", "intro txtCodBarras");
                Assert.Contains("lblMensaje: No existen ubicaciones en el almacen a Inventariar.", sesion.Pantalla);
                // "Pasillo A" belongs to ALM01's locations; its absence shows the picker was not
                // left filled from the previous warehouse.
                Assert.DoesNotContain("Pasillo A", sesion.Pantalla);
                // Errores collects failures seen by the command layer; an empty list means no step
                // failed silently behind a message.
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// Company 2 counts by pallet label: reading a label locks item, current quantity, lot and
        /// location, so only the counted quantity is typed.
        /// </summary>
        [Fact]
        public void Inventario_PorMatriculaCuentaLaMatriculaYUnaDesconocidaSeBorraDelCampo()
        {
            using (var sesion = Abrir(2, 1))
            {
                // Index 3 is CEN; MT000103 is read as label 000103, which holds 40 of ZUMO-NAR,
                // lot Z0907, at R02-A1.
                sesion.Ejecutar("elegir cmbAlmacen 3", "tocar Empezar", "escribir txtMatricula MT000103", "intro txtMatricula");
                Assert.Contains("lblDescArticulo: ZUMO-NAR - Zumo de naranja 1 L (caja 12)", sesion.Pantalla);
                Assert.Contains("ntxtCantidadActual [Cantidad Actual]: «40.00» (desactivado)", sesion.Pantalla);
                Assert.Contains("txtLote [Lote]: «Z0907» (desactivado)", sesion.Pantalla);
                Assert.Contains("cmbUbicacion [Ubicación]: «Rack 02, hueco A1» (desactivado)", sesion.Pantalla);
                // Counting 38 where 40 is expected is accepted as it stands; the reading records
                // the count, not a difference.
                sesion.Ejecutar("escribir ntxtCantidad 38");
                Assert.Contains("lblMensaje: Lectura registrada: ZUMO-NAR matrícula 000103 lote Z0907 en R02-A1: 38.", sesion.Ejecutar("tocar Aceptar"));

                // A label of a serial item, in Delegación Málaga: the serial and a count are entered.
                sesion.Ejecutar("atras", "elegir listViewMenu 1", "elegir cmbAlmacen 4", "tocar Empezar", "escanear MT000109", "escribir txtNSerie BE-5003", "escribir ntxtCantidad 1");
                Assert.Contains("lblMensaje: Lectura registrada: BAL-ETIQ matrícula 000109 n/s BE-5003: 1.", sesion.Ejecutar("tocar Aceptar"));

                // A label the service does not know: its message, and the rejected label leaves the field.
                sesion.Ejecutar("escribir txtMatricula MT009999", "intro txtMatricula");
                Assert.Contains("lblMensaje: La matrícula 009999 no existe.", sesion.Pantalla);
                // The label field is cleared after the refusal, just as the code field is for item
                // codes.
                Assert.Contains("txtMatricula [Matricula]: «»", sesion.Pantalla);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void DetalleInventario_PulsacionLargaYEliminarBorraLaLinea()
        {
            using (var sesion = Abrir(1, 1))
            {
                sesion.Ejecutar("elegir cmbAlmacen 2", "tocar \"Detalle Inventario\"");
                Assert.StartsWith("=== Detalle Inventario (InventarioDetallePage) ===", sesion.Pantalla);
                Assert.Contains("lblDescAlmacen: ALMACEN: Almacén Central", sesion.Pantalla);
                Assert.Contains("    1. 12/12/2026 |  | TUER-M8 | 78 |  |  |  | 1", sesion.Pantalla);
                Assert.Contains("    2. 12/12/2026 |  | ACE-5W30 | 23 | A-02-01 | L2601 | 30/09/2027 | 2", sesion.Pantalla);

                // A long press selects the row and shows the Eliminar action; the confirmation
                // quotes the registry ID, not the row number.
                sesion.Ejecutar("mantener dataGridDetalle 2", "tocar Eliminar");
                Assert.Contains("¿Desea eliminar el registro con ID 2?", sesion.Pantalla);
                sesion.Ejecutar("responder Si");
                Assert.Contains("lblMensaje: Línea de inventario 2 eliminada.", sesion.Pantalla);
                Assert.DoesNotContain("ACE-5W30", sesion.Pantalla);
                // Matches the compact JSON form "IDRegistro":2, so a stored line with ID 2 would
                // fail the check; the trailing comma keeps IDs such as 20 from matching.
                Assert.DoesNotContain("\"IDRegistro\":2,", LineasInventario(sesion, 1, "ALM01"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// The blind count (screen 2) for company 2. A known label fills item, lot and location but
        /// hides the expected quantity; an unknown label is entered by hand.
        /// </summary>
        [Fact]
        public void InventarioCiego_MatriculaConocidaRellenaSinCantidadYDesconocidaSeTeclea()
        {
            using (var sesion = Abrir(2, 2))
            {
                Assert.StartsWith("=== Inventario Ciego (InventarioCiegoPage) ===", sesion.Pantalla);
                sesion.Ejecutar("elegir cmbAlmacen 3", "tocar Empezar", "escribir txtMatricula MT000103", "intro txtMatricula");
                // Item, lot and the label's own location; the label's quantity (40) is not shown.
                Assert.Contains("txtCodBarras [Codigo de Articulo]: «ZUMO-NAR»", sesion.Pantalla);
                Assert.Contains("txtLote [Lote]: «Z0907»", sesion.Pantalla);
                Assert.Contains("cmbUbicacion [Ubicación]: «Rack 02, hueco A1»", sesion.Pantalla);
                // -1.00 is the empty state of the quantity field, so the label's 40 is neither
                // shown nor proposed.
                Assert.Contains("ntxtCantidad [Cantidad]: «-1.00»", sesion.Pantalla);
                Assert.DoesNotContain("40.00", sesion.Pantalla);
                sesion.Ejecutar("escribir ntxtCantidad 37");
                Assert.Contains("lblMensaje: Lectura registrada: ZUMO-NAR matrícula 000103 lote Z0907 en R02-A1: 37.", sesion.Ejecutar("tocar Aceptar"));

                // A new label: the operator types item and location.
                sesion.Ejecutar("escribir txtMatricula MT000555", "intro txtMatricula");
                Assert.Contains("txtCodBarras [Codigo de Articulo]: «» (foco)", sesion.Pantalla);
                // Location index 6 is EXPED in CEN.
                sesion.Ejecutar("escribir txtCodBarras PAL-EUR", "elegir cmbUbicacion 6", "escribir ntxtCantidad 12");
                Assert.Contains("lblMensaje: Lectura registrada: PAL-EUR matrícula 000555 en EXPED: 12.", sesion.Ejecutar("tocar Aceptar"));

                string lineas = LineasInventario(sesion, 2, "CEN");
                // Each reading is checked at the service by item, warehouse and quantity in
                // serializer order, so the 37 counted, not the label's 40, is what was stored.
                Assert.Contains("\"IDArticulo\":\"ZUMO-NAR\",\"IDAlmacen\":\"CEN\",\"Cantidad\":37,", lineas);
                Assert.Contains("\"IDArticulo\":\"PAL-EUR\",\"IDAlmacen\":\"CEN\",\"Cantidad\":12,", lineas);
                // Split returns one more piece than there are matches, so length - 1 = 2 means
                // exactly both readings of this test were stored as blind.
                Assert.Equal(2, lineas.Split("\"TipoInventario\":\"ciego\"").Length - 1);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// Company 1 adjustments by code on screen 3: plain item, lot item split over lot lines,
        /// and serial item, then screen 5 confirms the stock.
        /// </summary>
        [Fact]
        public void Ajuste_PorCodigoSumaYRestaStockPorArticuloLotesYSerie()
        {
            using (var sesion = Abrir(1, 3))
            {
                Assert.StartsWith("=== Ajuste de Stock (AjustePage) ===", sesion.Pantalla);
                // Plain item: +5, then a negative result is refused.
                sesion.Ejecutar("elegir cmbAlmacen 2", "escribir txtCodBarras TORN-M8", "intro txtCodBarras", "escribir ntxtCantidad 5");
                // Seed stock of TORN-M8 in ALM01 is 120, so +5 gives 125.
                Assert.Contains("lblMensaje: Ajuste realizado: TORN-M8 +5 en ALM01. Stock actual: 125.", sesion.Ejecutar("tocar Aceptar"));
                sesion.Ejecutar("escribir txtCodBarras TORN-M8", "intro txtCodBarras", "escribir ntxtCantidad -200");
                // 125 - 200 would be -75, so the service refuses and quotes the current 125.
                Assert.Contains("lblMensaje: El ajuste dejaría en negativo el stock de TORN-M8 en ALM01: hay 125.", sesion.Ejecutar("tocar Aceptar"));

                // Lot item: 10 split into lot lines; one line is swiped away.
                sesion.Ejecutar("escribir txtCodBarras ACE-5W30", "intro txtCodBarras");
                // 24 is the stock of ACE-5W30 in ALM01 before the adjustment.
                Assert.Contains("ntxtCantidadActual [Stock Actual]: «24.00» (desactivado)", sesion.Pantalla);
                sesion.Ejecutar("escribir ntxtCantidad 10",
                    "escribir txtLote L2601", "escribir ntxtCantidadLote -4", "elegir cmbUbicacion 5", "tocar \"Añadir Lote\"",
                    "escribir txtLote L2699", "escribir ntxtCantidadLote 5", "elegir cmbUbicacion 2", "tocar \"Añadir Lote\"",
                    "escribir txtLote L2603", "escribir ntxtCantidadLote 14", "escribir datFechaCaducidad 2028-12-31", "elegir cmbUbicacion 2", "tocar \"Añadir Lote\"");
                // Lot lines -4 + 5 + 14 = 15 against a requested 10, so the pending quantity is 10
                // - 15 = -5 and Aceptar is refused until they match.
                Assert.Contains("ntxtCantidadAsignada [Cant. Asignada]: «15.00»", sesion.Pantalla);
                Assert.Contains("ntxtCantidadPendiente [Cant. Pendiente]: «-5.00»", sesion.Pantalla);
                Assert.Contains("lblMensaje: La cantidad y la cantidad asignada no coinciden.", sesion.Ejecutar("tocar Aceptar"));
                // Swiping row 2 shows leftImage, which removes the L2699 line (+5); the total
                // becomes 10 and the pending quantity 0.
                sesion.Ejecutar("deslizar listView 2", "tocar leftImage");
                // Line ends are normalised so the multi-line match works whatever newline the
                // screen text uses.
                Assert.Contains("    1. Ubicacion: A-02-01 | Lote: L2601 | Cantidad: -4\n    2. Ubicacion: MUELLE | Lote: L2603 | Cantidad: 14\n", sesion.Pantalla.Replace("\r\n", "\n"));
                Assert.Contains("ntxtCantidadAsignada [Cant. Asignada]: «10.00»", sesion.Pantalla);
                Assert.Contains("ntxtCantidadPendiente [Cant. Pendiente]: «0.00»", sesion.Pantalla);
                // Only the two remaining lines are sent, each as its own move at its own location.
                Assert.Contains("lblMensaje: Ajuste realizado en ALM01: ACE-5W30 lote L2601 / A-02-01 -4, ACE-5W30 lote L2603 / MUELLE +14.", sesion.Ejecutar("tocar Aceptar"));
                // The sent lot lines do not come back with the next item.
                sesion.Ejecutar("escribir txtCodBarras ACE-5W30", "intro txtCodBarras", "escribir ntxtCantidad 1",
                    "escribir txtLote L2601", "escribir ntxtCantidadLote 1", "elegir cmbUbicacion 5", "tocar \"Añadir Lote\"");
                // 1.00 rather than 11.00 shows the lines already sent were cleared after the
                // adjustment.
                Assert.Contains("ntxtCantidadAsignada [Cant. Asignada]: «1.00»", sesion.Pantalla);
                // Drops the pending L2601 line so that nothing more is sent before the serial
                // case.
                sesion.Ejecutar("tocar btnCancelarCB");

                // Serial item: Done in the serial field adds that serial number.
                sesion.Ejecutar("escribir txtCodBarras TAL-18V", "intro txtCodBarras", "escribir txtNSerie SN-1004", "intro txtNSerie");
                // For a serial item, Done in the serial field sends the adjustment at once,
                // without Aceptar.
                Assert.Contains("lblMensaje: Ajuste realizado: alta del número de serie SN-1004 de TAL-18V en ALM01.", sesion.Pantalla);
                // A scan while the serial field is active sends another serial number in the same
                // way.
                Assert.Contains("lblMensaje: Ajuste realizado: alta del número de serie SN-1005 de TAL-18V en ALM01.", sesion.Ejecutar("escanear SN-1005"));

                // The stock query (GetInfoArticulo) shows the new stock.
                sesion.Ejecutar("atras", "elegir listViewMenu 5", "escribir txtIDArticulo TORN-M8", "tocar Buscar");
                // Stock query (menu 5): 120 + 5 = 125; the refused -200 left it unchanged.
                Assert.Contains("Almacen: Almacén Central | Ubicacion: A-01-01 | Lote: | F.Cad: | Stock: 125", sesion.Pantalla);
                sesion.Ejecutar("escribir txtIDArticulo ACE-5W30", "tocar Buscar");
                // L2601 at A-02-01 went from 24 to 24 - 4 = 20; L2603 was created at MUELLE with
                // the typed expiry date.
                Assert.Contains("Almacen: Almacén Central | Ubicacion: A-02-01 | Lote: L2601 | F.Cad: 30 Sep 2027 | Stock: 20", sesion.Pantalla);
                Assert.Contains("Almacen: Almacén Central | Ubicacion: MUELLE | Lote: L2603 | F.Cad: 31 Dec 2028 | Stock: 14", sesion.Pantalla);
                // L2699 was removed before sending, so no lot with that name reaches stock.
                Assert.DoesNotContain("L2699", sesion.Pantalla);
                sesion.Ejecutar("escribir txtIDArticulo TAL-18V", "tocar Buscar");
                // A serial number is listed in the Lote column with stock 1.
                Assert.Contains("Almacen: Almacén Central | Ubicacion: | Lote: SN-1004 | F.Cad: | Stock: 1", sesion.Pantalla);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// Company 2 adjustments by label: a signed quantity changes the label's stock, anything
        /// that would leave it negative is refused, and a serial item on a label takes its serial
        /// number.
        /// </summary>
        [Fact]
        public void Ajuste_PorMatriculaAjustaLaMatriculaYRechazaDejarlaEnNegativo()
        {
            using (var sesion = Abrir(2, 3))
            {
                sesion.Ejecutar("elegir cmbAlmacen 3", "escribir txtMatricula MT000106", "intro txtMatricula", "escribir ntxtCantidad -3");
                // Label 000106 holds 10 PAL-EUR, so -3 leaves 7.
                Assert.Contains("lblMensaje: Ajuste realizado: matrícula 000106 (PAL-EUR) -3. Stock actual: 7.", sesion.Ejecutar("tocar Aceptar"));
                sesion.Ejecutar("escribir txtMatricula MT000101", "intro txtMatricula");
                // A lot label fixes lot and location; only the quantity can be typed.
                Assert.Contains("txtLote [Lote]: «A2611» (desactivado)", sesion.Pantalla);
                Assert.Contains("cmbUbicacion [Ubicación]: «Rack 01, hueco A1» (desactivado)", sesion.Pantalla);
                sesion.Ejecutar("escribir ntxtCantidad 2");
                // Label 000101 holds 60 AGUA-15, so +2 gives 62.
                Assert.Contains("lblMensaje: Ajuste realizado: matrícula 000101 (AGUA-15) +2. Stock actual: 62.", sesion.Ejecutar("tocar Aceptar"));
                sesion.Ejecutar("escribir txtMatricula MT000106", "intro txtMatricula", "escribir ntxtCantidad -50");
                // 7 - 50 would be negative; the message gives the 7 left after the first
                // adjustment.
                Assert.Contains("lblMensaje: El ajuste dejaría en negativo la matrícula 000106: tiene 7.", sesion.Ejecutar("tocar Aceptar"));

                // A label the service does not know leaves the field.
                sesion.Ejecutar("escribir txtMatricula MT009999", "intro txtMatricula");
                Assert.Contains("lblMensaje: La matrícula 009999 no existe.", sesion.Pantalla);
                Assert.Contains("txtMatricula [Matricula]: «»", sesion.Pantalla);

                // A label with a serial item: Done in the serial field sends the adjustment.
                sesion.Ejecutar("elegir cmbAlmacen 4", "escribir txtMatricula MT000109", "intro txtMatricula", "escribir txtNSerie BE-5004", "intro txtNSerie");
                Assert.Contains("lblMensaje: Ajuste realizado: alta del número de serie BE-5004 de BAL-ETIQ en la matrícula 000109.", sesion.Pantalla);
                Assert.Empty(sesion.Consola.Errores);
            }
        }
    }
}
