/*
 * Drives the Administración section through a Sesion with the service running and checks the
 * rendered screen text. The user list shows name, login, group, last login and an active flag. The
 * new-user form checks its fields one at a time before a created user appears at the end of the
 * list. Every test ends by checking that the console recorded no errors.
 */
using Xunit;
using Xunit.Abstractions;

namespace TorvaRen.SYDALOR.Tests
{
    /// <summary>Administración (issue 9): listing the terminal users and creating one.</summary>
    public class AdministracionTests
    {
        /// <summary>
        /// xUnit's per-test output helper, handed to each Sesion the test opens.
        /// </summary>
        readonly ITestOutputHelper _salida;

        public AdministracionTests(ITestOutputHelper salida)
        {
            _salida = salida;
        }

        [Fact]
        public void ListaLosUsuariosConGrupoUltimoLoginYEstado()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                var lista = sesion.Abrir(1, "Administración", 1);
                Assert.StartsWith("=== Listado de Usuarios (ListadoUsuariosPage) ===", lista);
                // The assertion stops right after the last-login label, so the first user's
                // last-login value is not pinned down.
                Assert.Contains("1. Nombre: Ana Martínez Ruiz | Usuario: admin | Grupo Usuario: Administradores | Ultimo Login: ", lista);
                Assert.Contains("2. Nombre: Jon Etxeberria | Usuario: operario | Grupo Usuario: Operarios de almacén | Ultimo Login: 11/12/2026 07:02 | ACTIVO", lista);
                // Matches takes a regex, so the dots, pipes and brackets are escaped; this user is
                // listed as NO ACTIVO.
                Assert.Matches(@"3\. Nombre: Luis Romero \(baja\) \| Usuario: baja \| Grupo Usuario: Operarios de almacén \| Ultimo Login: 28/03/2025 13:40 \| NO ACTIVO", lista);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void CreaUnUsuarioQueApareceEnLaListaYRechazaDatosQueFaltanOUnUsuarioQueExiste()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                var nuevo = sesion.Abrir(1, "Administración", 2);
                Assert.StartsWith("=== Nuevo Usuario (NuevoUsuarioPage) ===", nuevo);
                Assert.Contains("3. Producción", nuevo);

                // The checks run in a fixed order: an empty name first, then, with name, login and
                // password filled, a missing group, then, once group 3 is chosen, a login that
                // already exists.
                Assert.Contains("lblMensaje: El Nombre no puede estar vacio.", sesion.Ejecutar("tocar Crear Usuario"));
                sesion.Ejecutar("escribir txtNombre Marta Gil", "escribir txtUsuario admin", "escribir txtPassword clave1");
                Assert.Contains("lblMensaje: El Grupo de Usuario no puede estar vacio.", sesion.Ejecutar("tocar Crear Usuario"));
                sesion.Ejecutar("elegir cmbGrupo 3");
                Assert.Contains("lblMensaje: El usuario admin ya existe.", sesion.Ejecutar("tocar Crear Usuario"));

                // Changing only the login is enough. The success message names the chosen group,
                // and the form comes back with an empty name field.
                sesion.Ejecutar("escribir txtUsuario mgil");
                var creado = sesion.Ejecutar("tocar Crear Usuario");
                Assert.Contains("lblMensaje: Usuario mgil creado en el grupo Producción.", creado);
                Assert.Contains("txtNombre [Nombre]: «»", creado);

                // atras returns to the submenu and entry 1 reopens the list. The new user is
                // fourth, with an empty last login and ACTIVO.
                var lista = sesion.Ejecutar("atras", "elegir listViewMenu 1");
                Assert.Contains("4. Nombre: Marta Gil | Usuario: mgil | Grupo Usuario: Producción | Ultimo Login: | ACTIVO", lista);
                Assert.Empty(sesion.Consola.Errores);
            }
        }
    }
}
