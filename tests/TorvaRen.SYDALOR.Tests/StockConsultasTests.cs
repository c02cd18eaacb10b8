using Xunit;
using Xunit.Abstractions;

namespace TorvaRen.SYDALOR.Tests
{
    /// <summary>
    /// Stock jobs, part 2 (stocks.md §1.5-1.12): warehouse transfer, stock queries by item and by
    /// location, pallet labels (view, block, unblock), new location and transfer requests, run
    /// through the real pages against the Api stand-in. Company 1 works by item (IBGXM 0, camera
    /// IBLECTCAM 1), company 2 by pallet label (IBGXM 1, labels read as "MT" + code).
    /// </summary>
    public class StockConsultasTests
    {
        /// <summary>
        /// Per-test output for the command and screen log written by Sesion.
        /// </summary>
        readonly ITestOutputHelper _salida;

        public StockConsultasTests(ITestOutputHelper salida)
        {
            _salida = salida;
        }

        /// <summary>Logged in as admin, company picked, screen N of the Stock submenu open.</summary>
        Sesion Abrir(int empresa, int pantalla)
        {
            var sesion = new Sesion(_salida, conApi: true);
            // Opens the given entry of the Stock submenu after login and company choice.
            sesion.Abrir(empresa, "Stock", pantalla);
            return sesion;
        }

        /// <summary>
        /// Screen 4 by item: a transfer above the stock is refused, a plain move and a
        /// same-warehouse lot move succeed, and the stock query shows both.
        /// </summary>
        [Fact]
        public void Transferencia_PorCodigoMueveArticuloYLoteYRechazaMasDeLoQueHay()
        {
            using (var sesion = Abrir(1, 4))
            {
                Assert.StartsWith("=== Transferencia entre Almacenes (TransferenciaAlmacenesPage) ===", sesion.Pantalla);
                // Plain item, Almacén Central -> Almacén Producción.
                sesion.Ejecutar("elegir cmbAlmacenOrigen 2", "elegir cmbAlmacenDestino 3", "escribir txtCodBarras TORN-M8", "intro txtCodBarras");
                Assert.Contains("lblDescArticulo: TORN-M8 - Tornillo hexagonal M8x40 (caja 100)", sesion.Pantalla);
                sesion.Ejecutar("escribir ntxtCantidad 500");
                // 500 asked against 120 held: the service refuses and quotes both quantities.
                Assert.Contains("lblMensaje: Stock insuficiente de TORN-M8 en ALM01: hay 120 y se piden 500.", sesion.Ejecutar("tocar Aceptar"));
                sesion.Ejecutar("escribir ntxtCantidad 5");
                Assert.Contains("lblMensaje: Transferidos 5 x TORN-M8 de ALM01 a PROD.", sesion.Ejecutar("tocar Aceptar"));

                // Lot item between two locations of the same warehouse: the lot gives the origin location.
                sesion.Ejecutar("elegir cmbAlmacenOrigen 2", "elegir cmbAlmacenDestino 2", "escribir txtCodBarras ACE-5W30", "intro txtCodBarras",
                    "escribir ntxtCantidad 4", "escribir txtLote L2601", "intro txtLote");
                // Done in the lot field looks up where lot L2601 is held and sets the origin
                // location, here A-02-01.
                Assert.Contains("cmbUbicacion [Ubicación]: «Pasillo A, estantería 2, nivel 1»", sesion.Pantalla);
                // Destination location index 2 is MUELLE.
                sesion.Ejecutar("elegir cmbUbicacionDestino 2");
                Assert.Contains("lblMensaje: Transferidos 4 x ACE-5W30 lote L2601 de ALM01 / A-02-01 a ALM01 / MUELLE.", sesion.Ejecutar("tocar Aceptar"));

                // The stock query shows both moves.
                sesion.Ejecutar("atras", "elegir listViewMenu 5", "escribir txtIDArticulo TORN-M8", "tocar Buscar");
                // 120 - 5 = 115 left in ALM01; PROD has no location for the 5 moved there.
                Assert.Contains("Almacen: Almacén Central | Ubicacion: A-01-01 | Lote: | F.Cad: | Stock: 115", sesion.Pantalla);
                Assert.Contains("Almacen: Almacén Producción | Ubicacion: | Lote: | F.Cad: | Stock: 5", sesion.Pantalla);
                sesion.Ejecutar("escribir txtIDArticulo ACE-5W30", "tocar Buscar");
                Assert.Contains("Almacen: Almacén Central | Ubicacion: A-02-01 | Lote: L2601 | F.Cad: 30 Sep 2027 | Stock: 20", sesion.Pantalla);
                // L2601 split: 24 - 4 = 20 at A-02-01 and 4 at MUELLE, keeping its expiry date.
                Assert.Contains("Almacen: Almacén Central | Ubicacion: MUELLE | Lote: L2601 | F.Cad: 30 Sep 2027 | Stock: 4", sesion.Pantalla);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// Serial transfer: serials are read one by one against the origin warehouse, a fresh item
        /// read clears them, and a missing origin gives a message instead of an error.
        /// </summary>
        [Fact]
        public void Transferencia_SeriesLeidasUnaAUnaYSinAlmacenOrigenAvisaSinCaerse()
        {
            using (var sesion = Abrir(1, 4))
            {
                // Reading the item again drops the serials read before.
                sesion.Ejecutar("elegir cmbAlmacenOrigen 2", "elegir cmbAlmacenDestino 4", "escribir txtCodBarras TAL-18V", "intro txtCodBarras",
                    "escribir txtNSerie SN-1003", "intro txtNSerie", "intro txtCodBarras");
                Assert.Contains("dataGridNSeriesLeidos: (Nº Serie) (vacía)", sesion.Pantalla);
                // The quantity 2 is the number of serials the transfer waits for.
                sesion.Ejecutar("escribir ntxtCantidad 2", "escribir txtNSerie SN-1001", "intro txtNSerie");
                Assert.Contains("lblMensaje: Numero de serie correcto.", sesion.Pantalla);
                sesion.Ejecutar("escribir txtNSerie SN-2001", "intro txtNSerie");
                // SN-2001 is held in Tienda Bilbao, not in origin ALM01, so it is refused and not
                // listed.
                Assert.Contains("lblMensaje: El Numero de serie no existe en el almacen de Origen.", sesion.Pantalla);
                sesion.Ejecutar("escribir txtNSerie SN-1002", "intro txtNSerie");
                Assert.Contains("    1. SN-1001\n    2. SN-1002\n", sesion.Pantalla.Replace("\r\n", "\n"));
                // Aceptar sends the two listed serials with the matching quantity 2 from ALM01 to
                // ALM02.
                Assert.Contains("lblMensaje: Transferidos 2 x TAL-18V (SN-1001, SN-1002) de ALM01 a ALM02.", sesion.Ejecutar("tocar Aceptar"));

                // A serial read while the origin warehouse has no value is refused with a message.
                sesion.Ejecutar("elegir cmbAlmacenOrigen 2", "elegir cmbAlmacenDestino 4", "escribir txtCodBarras TAL-18V", "intro txtCodBarras",
                    "escribir cmbAlmacenOrigen ninguno", "escribir txtNSerie SN-1003", "intro txtNSerie");
                Assert.Contains("lblMensaje: El Almacen de Origen no puede estar vacio.", sesion.Pantalla);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// A transfer by label moves everything on the label; the origin comes from the label and
        /// is locked.
        /// </summary>
        [Fact]
        public void Transferencia_PorMatriculaMueveLaMatriculaEntera()
        {
            using (var sesion = Abrir(2, 4))
            {
                sesion.Ejecutar("escribir txtMatricula MT000105", "intro txtMatricula");
                // Label 000105 sets the origin to Delegación Málaga and disables the picker.
                Assert.Contains("cmbAlmacenOrigen [Almacen Origen]: «Delegación Málaga» (desactivado)", sesion.Pantalla);
                // Destination index 3 is CEN and location index 6 is EXPED.
                sesion.Ejecutar("elegir cmbAlmacenDestino 3", "elegir cmbUbicacionDestino 6");
                Assert.Contains("lblMensaje: Matrícula 000105 transferida de MAL / M-01 a CEN / EXPED.", sesion.Ejecutar("tocar Aceptar"));

                // Menu 7 is the label view, which lists one card per item on the label.
                sesion.Ejecutar("atras", "elegir listViewMenu 7", "escribir txtMatricula MT000105", "tocar Buscar");
                Assert.Contains("Almacen: Centro Logístico Sevilla | LECHE-ENT - Leche entera 1 L (caja 6) | Ubicacion: EXPED | 000105 | Lote: L1203 | F.Cad: 20 Jan 2027 | Stock: 24", sesion.Pantalla);
                // Both items on label 000105 now show CEN / EXPED with their own lots and stock.
                Assert.Contains("Almacen: Centro Logístico Sevilla | ZUMO-NAR - Zumo de naranja 1 L (caja 12) | Ubicacion: EXPED | 000105 | Lote: Z0907 | F.Cad: 15 Mar 2027 | Stock: 20", sesion.Pantalla);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// Stock query by item on screen 5, by typed code and through the camera button that
        /// company 1's camera setting shows.
        /// </summary>
        [Fact]
        public void ConsultaStock_BuscarYCamaraListanElStockDelArticulo()
        {
            using (var sesion = Abrir(1, 5))
            {
                // The button's text is "CA", and that is how the command tocar CA names it.
                Assert.Contains("SfButton btnCamara: [CA]", sesion.Pantalla);
                sesion.Ejecutar("escribir txtIDArticulo PINT-BL", "tocar Buscar");
                Assert.Contains("lblDescArticulo: PINT-BL - Pintura epoxi blanca 15 L", sesion.Pantalla);
                Assert.Contains("    1. Almacen: Almacén Central | Ubicacion: B-01-01 | Lote: P-1107 | F.Cad: 30 Nov 2027 | Stock: 10", sesion.Pantalla);
                Assert.Contains("    2. Almacen: Almacén Producción | Ubicacion: P-02 | Lote: P-1107 | F.Cad: 30 Nov 2027 | Stock: 2", sesion.Pantalla);
                sesion.Ejecutar("escribir txtIDArticulo NOEXISTE", "tocar Buscar");
                // An unknown item shows the service's not-found message.
                Assert.Contains("lblMensaje: El artículo NOEXISTE no existe.", sesion.Pantalla);

                // The camera reads the code through the app's ICodeScanning.
                Assert.Contains("CÁMARA abierta", sesion.Ejecutar("tocar CA"));
                sesion.Ejecutar("escanear TAL-18V");
                Assert.Contains("lblDescArticulo: TAL-18V - Taladro percutor 18 V", sesion.Pantalla);
                // TAL-18V's serial SN-2001 in Tienda Bilbao appears in the Lote column, without a
                // location.
                Assert.Contains("Almacen: Tienda Bilbao | Ubicacion: | Lote: SN-2001 | F.Cad: | Stock: 1", sesion.Pantalla);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// Creates a location in Tienda Bilbao, uses it as a transfer destination and queries it by
        /// location; the same code in two warehouses shows the order of the cards.
        /// </summary>
        [Fact]
        public void CrearUbicacion_ApareceEnElAlmacenYLaConsultaPorUbicacionOrdenaPorAlmacen()
        {
            // In company 1, menu 7 is Crear Ubicación.
            using (var sesion = Abrir(1, 7))
            {
                sesion.Ejecutar("elegir cmbAlmacen 4", "escribir txtUbicacion A-01-01");
                // A-01-01 already exists in ALM01; creation is per warehouse, so ALM02 accepts it.
                Assert.Contains("lblMensaje: Ubicación creada: A-01-01 (ALM02)", sesion.Ejecutar("tocar Crear Ubicacion"));
                sesion.Ejecutar("elegir cmbAlmacen 4", "escribir txtUbicacion A-01-01");
                // A second creation in the same warehouse is refused.
                Assert.Contains("lblMensaje: La ubicación A-01-01 ya existe en el almacén ALM02.", sesion.Ejecutar("tocar Crear Ubicacion"));

                // The new location is offered in Tienda Bilbao; a lot is moved into it.
                sesion.Ejecutar("atras", "elegir listViewMenu 4", "elegir cmbAlmacenOrigen 4", "elegir cmbAlmacenDestino 4",
                    "escribir txtCodBarras ACE-5W30", "intro txtCodBarras", "escribir ntxtCantidad 2", "escribir txtLote L2601", "intro txtLote");
                // The new location is listed second in the destination picker, above the existing
                // shop location.
                Assert.Contains("    2. A-01-01\n    3. Tienda, estante 1\n", sesion.Pantalla.Replace("\r\n", "\n"));
                // Index 2 is the new A-01-01, which receives 2 of lot L2601.
                sesion.Ejecutar("elegir cmbUbicacionDestino 2", "tocar Aceptar");

                // A-01-01 now exists in two warehouses: the cards go by article, warehouse only breaking ties.
                sesion.Ejecutar("atras", "elegir listViewMenu 6", "escribir txtIDUbicacion A-01-01", "tocar Buscar");
                // ACE-5W30 in Tienda Bilbao comes before TORN-M8 in Almacén Central, although the
                // warehouse names sort the other way, so the order is by article.
                Assert.Contains("    1. Almacen: Tienda Bilbao | ACE-5W30 - Aceite motor 5W30 5 L | Lote: L2601 | F.Cad: 30 Sep 2027 | Stock: 2\n"
                    + "    2. Almacen: Almacén Central | TORN-M8 - Tornillo hexagonal M8x40 (caja 100) | Lote: | F.Cad: | Stock: 120\n", sesion.Pantalla.Replace("\r\n", "\n"));
                sesion.Ejecutar("escribir txtIDUbicacion X-99", "tocar Buscar");
                // An unknown location shows the service's message.
                Assert.Contains("lblMensaje: La ubicación X-99 no existe.", sesion.Pantalla);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// The label view needs the "MT" prefix; a bare code is refused before any search, and
        /// cards are ordered by article.
        /// </summary>
        [Fact]
        public void VerMatricula_RechazaLoQueNoEsMatriculaYOrdenaPorArticulo()
        {
            using (var sesion = Abrir(2, 7))
            {
                sesion.Ejecutar("escribir txtMatricula 000108", "tocar Buscar");
                Assert.Contains("lblMensaje: El código leido no es una matricula.", sesion.Pantalla);
                // Nothing is listed after the refusal.
                Assert.Contains("transactionList (vacía)", sesion.Pantalla);

                sesion.Ejecutar("escribir txtMatricula MT000108", "tocar Buscar");
                // LOTE-DESAY precedes PAL-EUR although Centro Logístico Sevilla sorts before
                // Delegación Málaga, so the order is by article, not by warehouse.
                Assert.Contains("    1. Almacen: Delegación Málaga | LOTE-DESAY - Lote desayuno (zumo, galletas, agua) | Ubicacion: M-02 | 000108 | Lote: | F.Cad: | Stock: 8\n"
                    + "    2. Almacen: Centro Logístico Sevilla | PAL-EUR - Palé europeo 1200x800 | Ubicacion: EXPED | 000108 | Lote: | F.Cad: | Stock: 4\n",
                    sesion.Pantalla.Replace("\r\n", "\n"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// Blocking a label on screen 8: reasons come from the service, and blocking an already
        /// blocked label is refused, quoting the first reason.
        /// </summary>
        [Fact]
        public void BloqueoMatricula_ConRazonDelServicioYUnaSegundaVezSeRechaza()
        {
            using (var sesion = Abrir(2, 8))
            {
                // The reason picker lists the service's reasons in this order.
                Assert.Contains("    1. Caducidad próxima\n    2. Mercancía dañada\n    3. Pendiente de inventario\n    4. Retenida por calidad\n",
                    sesion.Pantalla.Replace("\r\n", "\n"));
                // Enter on the label field blocks it, as the button does.
                sesion.Ejecutar("elegir RazonBloqueoCombo 2", "escribir txtMatricula MT000104", "intro txtMatricula");
                // Blocking moves the label to warehouse BLQ, location BLQ-01.
                Assert.Contains("lblMensaje: Matrícula 000104 bloqueada (Mercancía dañada). Trasladada al almacén BLQ / BLQ-01.", sesion.Pantalla);
                sesion.Ejecutar("elegir RazonBloqueoCombo 4", "escribir txtMatricula MT000104");
                // The refusal quotes the stored reason, Mercancía dañada, not the reason picked
                // now (Retenida por calidad).
                Assert.Contains("lblMensaje: La matrícula 000104 ya está bloqueada (Mercancía dañada).", sesion.Ejecutar("tocar Bloquear"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// Unblocking on screen 9: a failing warehouse clears its locations, a blank location sends
        /// nothing, and a second unblock is refused.
        /// </summary>
        [Fact]
        public void DesbloqueoMatricula_LaDesbloqueaYLaUbicaDondeSeElige()
        {
            using (var sesion = Abrir(2, 9))
            {
                // A warehouse the service refuses: its message, and the previous warehouse's locations are gone.
                sesion.Ejecutar("elegir cmbAlmacen 3");
                sesion.DatosApi.BuscarEmpresa(2).Almacenes.RemoveAll(a => a.IDAlmacen == "MAL");
                Assert.Contains("lblMensaje: El almacén MAL no existe.", sesion.Ejecutar("elegir cmbAlmacen 4"));
                // The location picker is emptied rather than keeping CEN's locations.
                Assert.Contains("cmbUbicacion [Ubicación]: «» (vacía)", sesion.Pantalla);
                // The blank location is no location: nothing is sent.
                sesion.Ejecutar("elegir cmbAlmacen 3", "elegir cmbUbicacion 1", "escribir txtMatricula MT000107");
                Assert.Contains("lblMensaje: Introduzca Ubicación", sesion.Ejecutar("tocar Desbloquear"));
                sesion.Ejecutar("elegir cmbAlmacen 3", "elegir cmbUbicacion 3", "escribir txtMatricula MT000107");
                // Index 3 in CEN is R01-A2, where the unblocked label is placed.
                Assert.Contains("lblMensaje: Matrícula 000107 desbloqueada y ubicada en CEN / R01-A2.", sesion.Ejecutar("tocar Desbloquear"));
                sesion.Ejecutar("elegir cmbAlmacen 3", "elegir cmbUbicacion 3", "escribir txtMatricula MT000107");
                // The label was unblocked by the previous step, so the service refuses.
                Assert.Contains("lblMensaje: La matrícula 000107 no está bloqueada.", sesion.Ejecutar("tocar Desbloquear"));

                sesion.Ejecutar("atras", "elegir listViewMenu 7", "escribir txtMatricula MT000107", "tocar Buscar");
                // The label view confirms label 000107 now sits at CEN / R01-A2.
                Assert.Contains("Almacen: Centro Logístico Sevilla | LECHE-ENT - Leche entera 1 L (caja 6) | Ubicacion: R01-A2 | 000107 | Lote: L1130", sesion.Pantalla);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        /// <summary>
        /// Transfer requests (company 1, screen 8): lines are inserted up to the requested
        /// quantity, a new line can be deleted from its detail page, and a description with special
        /// characters comes back unchanged.
        /// </summary>
        [Fact]
        public void SolicitudTransferencia_InsertaHastaLoSolicitadoYEliminaUnaLinea()
        {
            using (var sesion = Abrir(1, 8))
            {
                // Request 1 starts with one TORN-M8 line of 4.
                sesion.Ejecutar("elegir cmbNSolicitud 1");
                Assert.Contains("    1. TORN-M8 | Tornillo hexagonal M8x40 (caja 100) | 4\n", sesion.Pantalla.Replace("\r\n", "\n"));
                sesion.Ejecutar("escribir ArticuloEntry TORN-M8", "intro ArticuloEntry", "escribir CantidadEntry 3", "tocar Insertar");
                Assert.Contains("Descripcion: Tornillo hexagonal M8x40 (caja 100)", sesion.Pantalla);
                // The inserted line of 3 is listed above the existing line of 4.
                Assert.Contains("    1. TORN-M8 | Tornillo hexagonal M8x40 (caja 100) | 3\n    2. TORN-M8 | Tornillo hexagonal M8x40 (caja 100) | 4\n",
                    sesion.Pantalla.Replace("\r\n", "\n"));
                sesion.Ejecutar("escribir CantidadEntry 5", "tocar Insertar");
                // Inserting 5 more is refused; the message gives the count still left to process.
                Assert.Contains("lblMensaje: Has intentado procesar mas elementos de los requeridos, quedan 3 elementos por procesar.", sesion.Pantalla);

                // The new line's detail page deletes it.
                sesion.Ejecutar("elegir listViewLineasInsertadas 1");
                Assert.StartsWith("=== Detalle del elemento (GestionTransferenciaItemDetail) ===", sesion.Pantalla);
                Assert.Contains("Cantidad: 3", sesion.Pantalla);
                // Eliminar deletes the line and returns to the request list.
                Assert.StartsWith("=== Solicitudes de Transferencia (GestionTransferencia) ===", sesion.Ejecutar("tocar Eliminar"));
                sesion.Ejecutar("elegir cmbNSolicitud 1");
                Assert.Contains("    1. TORN-M8 | Tornillo hexagonal M8x40 (caja 100) | 4\n", sesion.Pantalla.Replace("\r\n", "\n"));
                // After choosing the request again, only the original line is listed.
                Assert.DoesNotContain("| 3\n", sesion.Pantalla.Replace("\r\n", "\n"));

                // A description with '#', '&' and '+' reaches the service whole.
                sesion.DatosApi.BuscarEmpresa(1).BuscarArticulo("TORN-M8").DescArticulo = "Tornillo M8 #100 & arandela +5";
                sesion.Ejecutar("escribir ArticuloEntry TORN-M8", "intro ArticuloEntry", "escribir CantidadEntry 1", "tocar Insertar");
                Assert.Contains("    1. TORN-M8 | Tornillo M8 #100 & arandela +5 | 1\n", sesion.Pantalla.Replace("\r\n", "\n"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }
    }
}
