/*
 * Checks that tapping the login page's logo opens Ajustes showing a default service address.
 * Saving a new address returns to the login page and stores it in the local Configuracion record,
 * and the next service call goes to that address.
 */
using TorvaRen.SYDALOR.Services;
using Xunit;
using Xunit.Abstractions;

namespace TorvaRen.SYDALOR.Tests
{
    /// <summary>Job 1.4: the logo of the login page opens Ajustes, which stores the service address.</summary>
    public class AjustesTests
    {
        readonly ITestOutputHelper _salida;

        public AjustesTests(ITestOutputHelper salida)
        {
            _salida = salida;
        }

        [Fact]
        public void DesdeElLoginGuardaLaUrlYLaUsaLaSiguienteLlamada()
        {
            using (var sesion = new Sesion(_salida, conApi: true))
            {
                var ajustes = sesion.Ejecutar("tocar imgLogo");
                Assert.StartsWith("=== AjustesPage ===", ajustes);
                Assert.Contains("[URL Servidor API]: «http://10.0.2.2:44392»", ajustes);

                // The field label has spaces, so it is quoted; sesion.UrlApi is the address of the
                // running service.
                sesion.Ejecutar("escribir \"URL Servidor API\" " + sesion.UrlApi);
                Assert.StartsWith("=== LoginPage ===", sesion.Ejecutar("tocar Guardar Configuracion"));
                // A fresh DataService reads back the address that was saved.
                Assert.Equal(sesion.UrlApi, new DataService().First<Models.Configuracion>().UrlAPI);

                // The login page's test button calls GetVersionAPI at the stored address.
                sesion.Ejecutar("tocar test");
                Assert.Contains("Test Correcto", sesion.Consola.SalidaConsola);
                Assert.Empty(sesion.Consola.Errores);
            }
        }
    }
}
