using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Terminal;
using Xunit.Abstractions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TorvaRen.SYDALOR.Tests
{
    /// <summary>
    /// One handheld for one test: the real App on the Terminal stand-in, with a new empty local
    /// database, and optionally the Api stand-in running in-process on a loopback port.
    /// </summary>
    public sealed class Sesion : IDisposable
    {
        readonly ITestOutputHelper _salida;
        readonly string _carpeta;
        WebApplication _api;

        /// <summary>The command layer (Consola.Ayuda lists the commands).</summary>
        public Consola Consola { get; }

        /// <summary>The screen after the last command.</summary>
        public string Pantalla { get; private set; }

        /// <summary>The Api stand-in's address (http://127.0.0.1:port), or null without it.</summary>
        public string UrlApi { get; }

        /// <summary>The Api stand-in's state, to change it at the service between two commands.</summary>
        public Api.Datos DatosApi => _api.Services.GetRequiredService<Api.Datos>();

        /// <summary>
        /// Starts the app. The local database goes to a new folder (the app keeps it in
        /// LocalApplicationData, that is $XDG_DATA_HOME here); <paramref name="antesDeArrancar"/> runs
        /// before the app starts, e.g. to store rows with the app's DataService.
        /// </summary>
        public Sesion(ITestOutputHelper salida = null, bool conApi = false, Action antesDeArrancar = null)
        {
            _salida = salida;
            _carpeta = Path.Combine(Path.GetTempPath(), "sydalor-pruebas", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_carpeta);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _carpeta);
            if (conApi)
            {
                _api = TorvaRen.SYDALOR.Api.Servidor.Crear(new[] { "--urls", "http://127.0.0.1:0" });
                _api.StartAsync().GetAwaiter().GetResult();
                UrlApi = _api.Urls.First();
            }
            antesDeArrancar?.Invoke();
            Consola = new Consola();
            Pantalla = Consola.Pantalla();
            Anotar("(arranque)", Pantalla);
        }

        /// <summary>Runs one command and returns the screen after it.</summary>
        public string Ejecutar(string orden)
        {
            Pantalla = Consola.Ejecutar(orden);
            Anotar(orden, Pantalla);
            return Pantalla;
        }

        /// <summary>Runs the commands in order and returns the last screen.</summary>
        public string Ejecutar(params string[] ordenes)
        {
            foreach (var orden in ordenes)
                Ejecutar(orden);
            return Pantalla;
        }

        /// <summary>
        /// From the login page, points the app at the Api stand-in the app's own way: the logo opens
        /// Ajustes, the address is typed and "Guardar Configuracion" stores it.
        /// </summary>
        public string ConfigurarUrl(string url = null) =>
            Ejecutar("tocar imgLogo", "escribir \"URL Servidor API\" " + (url ?? UrlApi), "tocar Guardar Configuracion");

        /// <summary>From the login page: types the user and password and taps ACCEDER.</summary>
        public string Entrar(string usuario, string password) =>
            Ejecutar("escribir Email " + usuario, "escribir PasswordEntry " + password, "tocar ACCEDER");

        /// <summary>
        /// From the login page: points the app at the Api stand-in, logs in as admin, picks the
        /// company on the dashboard and opens screen N of a section of the side menu.
        /// </summary>
        public string Abrir(int empresa, string seccion, int pantalla)
        {
            ConfigurarUrl();
            Entrar("admin", "admin");
            return Ejecutar("elegir cmbEmpresa " + empresa, "menu " + seccion, "elegir listViewMenu " + pantalla);
        }

        /// <summary>Waits for the app's pending work and returns the screen.</summary>
        public string Esperar()
        {
            Consola.Esperar();
            Pantalla = Consola.Pantalla();
            return Pantalla;
        }

        void Anotar(string orden, string pantalla)
        {
            _salida?.WriteLine("> " + orden);
            _salida?.WriteLine(pantalla);
        }

        public void Dispose()
        {
            Consola.Dispose();
            if (_api != null)
            {
                _api.StopAsync().GetAwaiter().GetResult();
                ((IAsyncDisposable)_api).DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
            try { Directory.Delete(_carpeta, true); } catch (IOException) { }
        }
    }
}
