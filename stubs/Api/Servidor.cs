// Stand-in for the SYDALOR ASMX service: builds the web app, loads a fresh state from datos.json
// and dispatches GET/POST /API.asmx/{method} to the static methods of Metodos.
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TorvaRen.SYDALOR.Api
{
    public static class Servidor
    {
        public const string UrlPorDefecto = "http://127.0.0.1:44392";

        /// <summary>
        /// Calls that do not need a checked Usuario/Password.
        /// </summary>
        private static readonly HashSet<string> SinAutenticar = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "GetVersionAPI", "GetAcceso",
        };

        /// <summary>
        /// API methods: public static object Name(Peticion) of Metodos, by name (case-insensitive).
        /// </summary>
        private static readonly Dictionary<string, MethodInfo> MetodosApi = typeof(Metodos)
            .GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Where(m => m.ReturnType == typeof(object)
                && m.GetParameters().Length == 1
                && m.GetParameters()[0].ParameterType == typeof(Peticion))
            .ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase);

        public static readonly JsonSerializerOptions OpcionesEscritura = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        public static WebApplication Crear(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(UrlPorDefecto);
            }

            Datos datos = Datos.Cargar(RutaDatos());
            builder.Services.AddSingleton(datos);

            WebApplication app = builder.Build();

            app.MapMethods("/API.asmx/{metodo}", new[] { "GET", "POST" }, (HttpContext http, string metodo) => Atender(http, metodo, datos));

            // Run as its own program: say where it listens (an in-process host stays quiet).
            if (Assembly.GetEntryAssembly() == typeof(Servidor).Assembly)
            {
                app.Lifetime.ApplicationStarted.Register(() =>
                    Console.WriteLine("SYDALOR API (stand-in) escuchando en " + string.Join(", ", app.Urls) + "/API.asmx"));
            }
            return app;
        }

        /// <summary>
        /// datos.json next to the assembly, else in the project directory.
        /// </summary>
        private static string RutaDatos()
        {
            string junto = Path.Combine(AppContext.BaseDirectory, "datos.json");
            if (File.Exists(junto))
            {
                return junto;
            }
            string proyecto = typeof(Servidor).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "DirectorioProyecto")?.Value;
            string enProyecto = Path.Combine(proyecto ?? "", "datos.json");
            if (File.Exists(enProyecto))
            {
                return enProyecto;
            }
            throw new FileNotFoundException("No se encuentra datos.json", junto);
        }

        private static async Task Atender(HttpContext http, string metodo, Datos datos)
        {
            if (!MetodosApi.TryGetValue(metodo, out MethodInfo metodoApi))
            {
                http.Response.StatusCode = StatusCodes.Status404NotFound;
                await http.Response.WriteAsync("El método " + metodo + " no existe.");
                return;
            }

            JsonElement cuerpo = default;
            string texto = await new StreamReader(http.Request.Body).ReadToEndAsync();
            object respuesta;
            int codigo = 200;
            if (!string.IsNullOrWhiteSpace(texto))
            {
                try
                {
                    using JsonDocument doc = JsonDocument.Parse(texto);
                    cuerpo = doc.RootElement.Clone();
                }
                catch (JsonException)
                {
                    await Escribir(http, 200, Fallo("Los datos enviados no son JSON válido."));
                    return;
                }
            }

            Peticion p = new Peticion(http, datos, cuerpo);
            lock (datos)
            {
                try
                {
                    if (!SinAutenticar.Contains(metodoApi.Name))
                    {
                        p.Usuario = Autenticar(datos, p.Cabecera("Usuario"), p.Cabecera("Password"));
                    }
                    p.ElegirEmpresa();
                    respuesta = metodoApi.Invoke(null, new object[] { p });
                    codigo = p.CodigoHttp;
                }
                catch (Exception ex) when (ex is FalloApi || ex.InnerException is FalloApi)
                {
                    FalloApi fallo = ex as FalloApi ?? (FalloApi)ex.InnerException;
                    respuesta = Fallo(fallo.Message);
                    codigo = fallo.CodigoHttp;
                }
                catch (Exception ex)
                {
                    Exception real = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    respuesta = Fallo("Error interno del servicio en " + metodoApi.Name + ": " + real.Message);
                    codigo = 500;
                }
            }
            await Escribir(http, codigo, respuesta);
        }

        /// <summary>
        /// The user whose name and password match, active; throws FalloApi otherwise.
        /// </summary>
        public static UsuarioSYDALOR Autenticar(Datos datos, string usuario, string password)
        {
            UsuarioSYDALOR u = datos.BuscarUsuario(usuario);
            if (u == null || Texto.Vacio(usuario) || u.Password != password)
            {
                throw new FalloApi("Usuario o contraseña incorrectos");
            }
            if (!u.Activo)
            {
                throw new FalloApi("El usuario " + u.Usuario + " no está activo.");
            }
            return u;
        }

        /// <summary>
        /// Failure answer: IsSuccess=false, the message, and an empty list for each name given.
        /// </summary>
        public static Dictionary<string, object> Fallo(string mensaje, params string[] listas)
        {
            Dictionary<string, object> r = new Dictionary<string, object>
            {
                ["IsSuccess"] = false,
                ["Message"] = mensaje,
            };
            foreach (string lista in listas)
            {
                r[lista] = Array.Empty<object>();
            }
            return r;
        }

        private static async Task Escribir(HttpContext http, int codigo, object respuesta)
        {
            http.Response.StatusCode = codigo;
            http.Response.ContentType = "application/json; charset=utf-8";
            await http.Response.WriteAsync(JsonSerializer.Serialize(respuesta, respuesta?.GetType() ?? typeof(object), OpcionesEscritura));
        }
    }
}
