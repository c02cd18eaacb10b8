/*
 * Checks where startup lands. With no User in the local database it shows the login page with a
 * three-part version label. With a User inserted before startup it shows the dashboard with the
 * side-menu button.
 */
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Services;
using Xunit;
using Xunit.Abstractions;

namespace TorvaRen.SYDALOR.Tests
{
    /// <summary>Job 1.1: the splash page leads to the login page, or to the main shell when a user is stored.</summary>
    public class ArranqueTests
    {
        readonly ITestOutputHelper _salida;

        public ArranqueTests(ITestOutputHelper salida)
        {
            _salida = salida;
        }

        [Fact]
        public void SinUsuarioGuardadoLlevaAlLogin()
        {
            using (var sesion = new Sesion(_salida))
            {
                Assert.StartsWith("=== LoginPage ===", sesion.Pantalla);
                Assert.Matches(@"labelVersion: v\. \d+\.\d+\.\d+", sesion.Pantalla);
                Assert.Empty(sesion.Consola.Errores);
            }
        }

        [Fact]
        public void ConUsuarioGuardadoLlevaAlMenuPrincipal()
        {
            var usuario = new User { IDUsuario = 7, Usuario = "ana", Password = "x", NombreUsuario = "Ana Prueba", DescGrupo = "Almacen" };
            // antesDeArrancar runs before the app starts, so the inserted user is already stored
            // when startup looks for one.
            using (var sesion = new Sesion(_salida, antesDeArrancar: () => new DataService().Insert(usuario)))
            {
                Assert.StartsWith("=== Dashboard (DashboardPage) ===", sesion.Pantalla);
                Assert.Contains("Barra: [≡]", sesion.Pantalla);
                // The side menu's header shows the stored NombreUsuario.
                Assert.Contains("lblNombreCompleto: Ana Prueba", sesion.Ejecutar("menu"));
                Assert.Empty(sesion.Consola.Errores);
            }
        }
    }
}
