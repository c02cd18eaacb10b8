// Stand-in for the SYDALOR ASMX service: one call as the API methods see it (query, body,
// headers, authenticated user, selected company, terminal, state).
using System.Text.Json;

namespace TorvaRen.SYDALOR.Api
{
    public sealed class Peticion
    {
        private readonly Dictionary<string, string> _query;
        private Empresa _empresa;
        private string _errorEmpresa;

        public HttpContext Http { get; }
        /// <summary>
        /// The whole in-memory state (the dispatcher holds its lock during the call).
        /// </summary>
        public Datos Datos { get; }
        /// <summary>
        /// The JSON body of a POST; ValueKind Undefined when there is none.
        /// </summary>
        public JsonElement CuerpoJson { get; }
        /// <summary>
        /// User checked from the Usuario/Password headers (null in GetVersionAPI and GetAcceso).
        /// </summary>
        public UsuarioSYDALOR Usuario { get; internal set; }
        /// <summary>
        /// Status code of the answer; 200 unless a method sets another.
        /// </summary>
        public int CodigoHttp { get; set; } = 200;

        internal Peticion(HttpContext http, Datos datos, JsonElement cuerpo)
        {
            Http = http;
            Datos = datos;
            CuerpoJson = cuerpo;
            _query = LeerQuery(http.Request.QueryString.Value);
        }

        /// <summary>
        /// Query value by key (case-insensitive), decoded and trimmed; "" when missing. The app
        /// does not URL-encode its values, so '+' is kept as is.
        /// </summary>
        public string Q(string clave)
        {
            return _query.TryGetValue(clave, out string valor) ? valor : "";
        }

        /// <summary>
        /// Header value, "" when missing.
        /// </summary>
        public string Cabecera(string nombre)
        {
            return Http.Request.Headers.TryGetValue(nombre, out var valor) ? valor.ToString() : "";
        }

        /// <summary>
        /// Terminal id (header IdentDispositivo).
        /// </summary>
        public string Terminal => Cabecera("IdentDispositivo");

        /// <summary>
        /// Raw IDEmpresa header as a number (0 when missing or not a number).
        /// </summary>
        public int IDEmpresa => int.TryParse(Cabecera("IDEmpresa"), out int id) ? id : 0;

        /// <summary>
        /// The company selected by the IDEmpresa header; throws FalloApi (answered as
        /// IsSuccess=false) when none is selected or the user has no access to it.
        /// </summary>
        public Empresa Empresa => _empresa ?? throw new FalloApi(_errorEmpresa ?? "No se ha seleccionado empresa.");

        /// <summary>
        /// The JSON body deserialized to T (case-insensitive names); throws FalloApi when there is
        /// no body or it does not fit.
        /// </summary>
        public T Cuerpo<T>()
        {
            if (CuerpoJson.ValueKind == JsonValueKind.Undefined)
            {
                throw new FalloApi("La petición no trae datos (cuerpo JSON vacío).");
            }
            try
            {
                return CuerpoJson.Deserialize<T>(Datos.OpcionesLectura);
            }
            catch (JsonException ex)
            {
                throw new FalloApi("Los datos enviados no son válidos: " + ex.Message);
            }
        }

        internal void ElegirEmpresa()
        {
            int id = IDEmpresa;
            if (id <= 0)
            {
                _errorEmpresa = "No se ha seleccionado empresa.";
                return;
            }
            Empresa e = Datos.BuscarEmpresa(id);
            if (e == null)
            {
                _errorEmpresa = "La empresa " + id + " no existe.";
            }
            else if (Usuario != null && !Usuario.Empresas.Contains(id))
            {
                _errorEmpresa = "El usuario " + Usuario.Usuario + " no tiene acceso a la empresa " + id + " (" + e.NombreEmpresa + ")";
            }
            else
            {
                _empresa = e;
            }
        }

        private static Dictionary<string, string> LeerQuery(string query)
        {
            Dictionary<string, string> valores = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(query))
            {
                return valores;
            }
            foreach (string parte in query.TrimStart('?').Split('&'))
            {
                if (parte == "")
                {
                    continue;
                }
                int igual = parte.IndexOf('=');
                string clave = igual < 0 ? parte : parte.Substring(0, igual);
                string valor = igual < 0 ? "" : parte.Substring(igual + 1);
                clave = Uri.UnescapeDataString(clave).Trim();
                if (!valores.ContainsKey(clave))
                {
                    valores[clave] = Uri.UnescapeDataString(valor).Trim();
                }
            }
            return valores;
        }
    }
}
