/*
 * Exercises the shared app flows against the running service. Login validation, and what a
 * successful login stores locally: user, companies, screen permissions, service version and sync
 * date. Also the connection test, side-menu sections per user, company choice driving global
 * parameters, submenu entries and unknown pages, manual sync, logout, and Ajustes from the side
 * menu. Most tests start from Entrar and check both the rendered screen and the local database
 * read through Bd.
 */
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels;
using TorvaRen.SYDALOR.Views;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace TorvaRen.SYDALOR.Tests
{
    /// <summary>
    /// Core jobs (core.md §1.2-1.9): login, test connection, side menu, company selection,
    /// submenus, sync, logout and Ajustes from the side menu, against the Api stand-in.
    /// </summary>
    public class CoreTests
    {
        readonly ITestOutputHelper _salida;

        public CoreTests(ITestOutputHelper salida)
        {
            _salida = salida;
        }

        /// <summary>Api running, address stored, logged in as the given user.</summary>
        Sesion Entrar(string usuario)
        {
            var sesion = new Sesion(_salida, conApi: true);
            sesion.ConfigurarUrl();
            sesion.Entrar(usuario, usuario);
            return sesion;
        }

        /// <summary>
        /// Each use creates a new DataService, so every assertion reads what is stored at that
        /// moment.
        /// </summary>
        static DataService Bd => new DataService();

        [Fact]
        public void Login_ValidaUsuarioMuestraElErrorDelServicioYGuardaLaSesion()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                sesion.ConfigurarUrl();
                // With empty fields the user field is reported first. A wrong password shows the
                // service's own message and stores no User.
                Assert.Contains("lblMensaje: El campo Usuario es Obligatorio.", sesion.Ejecutar("tocar ACCEDER"));
                Assert.Contains("lblMensaje: Usuario o contraseña incorrectos", sesion.Entrar("admin", "mala"));
                Assert.Null(Bd.First<User>());

                Assert.StartsWith("=== Dashboard (DashboardPage) ===", sesion.Entrar("admin", "admin"));
                var usuario = Bd.First<User>();
                // The stored user keeps the typed password and has IDBaseDatos 0 because admin has
                // two companies, so none is preselected.
                Assert.Equal(("admin", "admin", "Ana Martínez Ruiz", 0), (usuario.Usuario, usuario.Password, usuario.NombreUsuario, usuario.IDBaseDatos));
                // Both companies and the screen permissions, including ADM_CRUSER, are stored at
                // login.
                Assert.Equal(2, Bd.Select<UserEmpresas>().Count);
                Assert.Contains(Bd.Select<UserPantallas>(), p => p.ClaveKey == "ADM_CRUSER" && p.Tipo == 2);
                Assert.Equal("1.0.0", Bd.First<Models.Configuracion>().VersionAPI);
                Assert.NotNull(usuario.FechaUltimaSincronizacion);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void TestConexion_SinServicioMuestraLaBandaDeError()
        {
            using (var sesion = new Sesion(_salida))
            {
                // The refused connection's text appears in lblMensaje, and the success text never
                // reaches the console.
                sesion.ConfigurarUrl("http://127.0.0.1:9");
                var pantalla = sesion.Ejecutar("tocar test");
                Assert.Contains("lblMensaje: Connection refused (127.0.0.1:9)", pantalla);
                Assert.DoesNotContain("Test Correcto", sesion.Consola.SalidaConsola);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void MenuLateral_SoloSeccionesDelUsuarioYSinEmpresaAvisa()
        {
            using (var sesion = Entrar("admin"))
            {
                // admin has two companies, so none is preselected.
                var aviso = sesion.Ejecutar("menu Stock");
                Assert.Contains("No se ha seleccionado Empresa", aviso);
                // OK dismisses the notice and the dashboard stays.
                Assert.StartsWith("=== Dashboard (DashboardPage) ===", sesion.Ejecutar("responder OK"));

                // Logs out and back in as operario to compare the side menu.
                sesion.Ejecutar("menu Salir");
                sesion.Entrar("operario", "operario");
                var menu = sesion.Ejecutar("menu");
                // Stock and Ventas only: Compras, Fabricación and Administración are not listed.
                Assert.Contains("2. Stock\n    3. Ventas\n    4. Ajustes", menu.Replace("\r", ""));
                // operario has one company, preselected at login.
                Assert.StartsWith("=== Stock (SubMenuPage) ===", sesion.Ejecutar("menu Stock"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void Dashboard_ElegirEmpresaLaGuardaYSincronizaSusParametros()
        {
            using (var sesion = Entrar("admin"))
            {
                // Picking company 2 stores 2 as IDBaseDatos and loads parameters with IBGXM "1",
                // and Stock then offers the pallet query. Picking company 1 turns it back to "0"
                // and the entry disappears.
                sesion.Ejecutar("elegir cmbEmpresa 2");
                Assert.Equal(2, Bd.First<User>().IDBaseDatos);
                Assert.Equal("1", Helpers.Utils.GetValorParametroGlobal("IBGXM"));
                Assert.Contains("Consulta de Matrícula", sesion.Ejecutar("menu Stock"));

                // The company picker is on the dashboard, so the test goes back there first.
                sesion.Ejecutar("menu Dashboard", "elegir cmbEmpresa 1");
                Assert.Equal("0", Helpers.Utils.GetValorParametroGlobal("IBGXM"));
                Assert.DoesNotContain("Matrícula", sesion.Ejecutar("menu Stock"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void SubMenu_SoloPantallasPermitidasYAbreLaPaginaConSuTitulo()
        {
            using (var sesion = Entrar("operario"))
            {
                var stock = sesion.Ejecutar("menu Stock");
                // operario sees six Stock entries, and Ajuste de Stock is not among them. Entry 1
                // opens the page under its entry's title.
                Assert.Contains("6. Solicitudes de Transferencia", stock);
                Assert.DoesNotContain("Ajuste de Stock", stock);
                Assert.StartsWith("=== Inventario (InventarioPage) ===", sesion.Ejecutar("elegir 1"));

                // An entry naming a page the app does not have.
                sesion.Ejecutar("atras");
                // EnHiloUI takes a function, so the lambda returns 0 only to give it a result.
                sesion.Consola.EnHiloUI(() =>
                {
                    // The casts reach the submenu page showing in the detail navigation stack. The
                    // added entry becomes number 7, after the six permitted ones.
                    var submenu = (SubMenuPage)((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).CurrentPage;
                    ((SubMenuViewModel)submenu.BindingContext).SubMenusInfo.Add(new SubMenus { ImageTitle = "Otra", NombrePagina = "OtraPage", TituloPagina = "Otra" });
                    return 0;
                });
                Assert.Contains("PAGINA NO ENCONTRADA", sesion.Ejecutar("elegir 7"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void Sincronizar_DescargaParametrosYVersionYAnotaLaFecha()
        {
            using (var sesion = Entrar("admin"))
            {
                // With company 1 chosen, the stored version is blanked and all parameters are
                // deleted, so the sync has to restore both.
                sesion.Ejecutar("elegir cmbEmpresa 1");
                var config = Bd.First<Models.Configuracion>();
                config.VersionAPI = "";
                Bd.Update(config);
                Bd.DeleteAll<ParametrosGlobales>();

                sesion.Ejecutar("menu Sincronizar");
                var pantalla = sesion.Ejecutar("tocar btnSincronizar");
                Assert.Contains("Sincronizando parametros.....OK", pantalla);
                Assert.Contains("Sincronizacion Completada", pantalla);
                // The sync page shows the same date the sync wrote to the stored User.
                Assert.Contains("Ultima Sincronizacion: " + Bd.First<User>().FechaUltimaSincronizacion, pantalla);
                Assert.Equal("SIN-LOTE", Helpers.Utils.GetLotePorDefectoRecepcionCompra());
                Assert.Equal("1.0.0", Bd.First<Models.Configuracion>().VersionAPI);

                // A failed parameter request keeps the stored parameters.
                sesion.DatosApi.Usuarios.Find(u => u.Usuario == "admin").Password = "otra";
                Assert.Contains("No hay nada que sincronizar", sesion.Ejecutar("tocar btnSincronizar"));
                Assert.Equal("SIN-LOTE", Helpers.Utils.GetLotePorDefectoRecepcionCompra());
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void Salir_BorraLaSesionYVuelveAlLogin()
        {
            using (var sesion = Entrar("operario"))
            {
                // operario's login stored global parameters. Salir clears the user, the companies
                // and the parameters.
                Assert.NotEmpty(Bd.Select<ParametrosGlobales>());
                Assert.StartsWith("=== LoginPage ===", sesion.Ejecutar("menu Salir"));
                Assert.Null(Bd.First<User>());
                Assert.Empty(Bd.Select<UserEmpresas>());
                Assert.Empty(Bd.Select<ParametrosGlobales>());
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void AjustesDesdeElMenu_SinCambioAvisaYConCambioCierraLaSesion()
        {
            using (var sesion = Entrar("operario"))
            {
                sesion.Ejecutar("menu Ajustes");
                // Saving the unchanged address only shows a notice, and the session is kept.
                Assert.Contains("Configuracion Almacenada", sesion.Ejecutar("tocar Guardar Configuracion"));
                sesion.Ejecutar("responder OK");
                Assert.NotNull(Bd.First<User>());

                // A changed address is stored and the session is closed: login page, with no user,
                // companies or parameters.
                sesion.Ejecutar("escribir \"URL Servidor API\" http://127.0.0.1:9");
                Assert.StartsWith("=== LoginPage ===", sesion.Ejecutar("tocar Guardar Configuracion"));
                Assert.Equal("http://127.0.0.1:9", Bd.First<Models.Configuracion>().UrlAPI);
                Assert.Null(Bd.First<User>());
                Assert.Empty(Bd.Select<UserEmpresas>());
                Assert.Empty(Bd.Select<ParametrosGlobales>());
                Assert.Empty(sesion.Consola.Errores);
            }
        }
    }
}
