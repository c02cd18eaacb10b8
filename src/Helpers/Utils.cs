using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Services;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Helpers
{
    /// <summary>
    /// Shared helpers: data of the signed-in session and of the device, the user's screens, the
    /// global parameters and the reading of scanned codes. Session, screens and parameters come
    /// from the local store (DataService).
    /// </summary>
    public static class Utils
    {
        #region Sesion y dispositivo

        /// <summary>
        /// "usuario" or "password" of the stored user, as typed at login; an empty string when no
        /// user is stored or the field is unknown.
        /// </summary>
        public static string GetDatUsuarioSesion(string campo)
        {
            User usuario = new DataService().First<User>();
            if (usuario == null || campo == null)
                return string.Empty;

            switch (campo.ToLowerInvariant())
            {
                case "usuario":
                    return usuario.Usuario ?? string.Empty;
                case "password":
                    return usuario.Password ?? string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Company (database) selected by the stored user; 0 when none is selected.
        /// </summary>
        public static int GetEmpresaSeleccionadaUsuario()
        {
            User usuario = new DataService().First<User>();
            return usuario == null ? 0 : usuario.IDBaseDatos;
        }

        public static bool GetTieneEmpresaSeleccionada()
        {
            return GetEmpresaSeleccionadaUsuario() > 0;
        }

        /// <summary>
        /// Identifier of this terminal: the device's machine name, the same on every call.
        /// </summary>
        public static string GetIdentDispositivo()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Version of the app assembly running on the terminal.
        /// </summary>
        public static string GetVersionDispositivo()
        {
            return typeof(Utils).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Image path for the platform: UWP keeps its images in the Assets folder, the other
        /// platforms take the plain file name.
        /// </summary>
        public static string GetRutaIconPlataforma(string fichero)
        {
            if (Device.RuntimePlatform == Device.UWP)
                return "Assets/" + fichero;

            return fichero;
        }

        #endregion

        #region Pantallas del usuario

        /// <summary>
        /// True when the user's screens include clave with that Tipo (1 menu section, 2 screen).
        /// </summary>
        public static bool GetPantallaDisponible(string clave, int tipo)
        {
            return new DataService().Select<UserPantallas>().Any(p => p.ClaveKey == clave && p.Tipo == tipo);
        }

        /// <summary>
        /// Caption of the screen clave; an empty string when the user does not have it.
        /// </summary>
        public static string GetDescPantallaDisponible(string clave)
        {
            UserPantallas pantalla = new DataService().Select<UserPantallas>().FirstOrDefault(p => p.ClaveKey == clave);
            return pantalla?.DescEnSYDALOR ?? string.Empty;
        }

        #endregion

        #region Parametros globales

        /// <summary>
        /// Value of a global parameter as synchronized; null when it is not stored.
        /// </summary>
        public static string GetValorParametroGlobal(string idParametro)
        {
            if (idParametro == null)
                return null;

            return new DataService().Find<ParametrosGlobales>(idParametro)?.Valor;
        }

        public static bool GetGestionPorMatriculaActiva()
        {
            return GetValorParametroGlobal(Configuracion.cnPARAM_GestionPorMatriculas) == "1";
        }

        public static bool GetRecomendacionUbicacionActiva()
        {
            return GetValorParametroGlobal(Configuracion.cnPARAM_VisibleUbicacionRecomendada) == "1";
        }

        public static string GetLotePorDefectoRecepcionCompra()
        {
            return GetValorParametroGlobal(Configuracion.cnPARAM_LotePorDefectoRecepcionCompra) ?? string.Empty;
        }

        /// <summary>
        /// Days ahead of today up to which manufacturing orders are shown; 0 when not set.
        /// </summary>
        public static int GetOrdenesFabricacionFiltroDiasDesdeHoy()
        {
            return GetDias(Configuracion.cnPARAM_OrdenesFabFiltroDiasDesdeHoy);
        }

        /// <summary>
        /// Offset in days from today from which manufacturing orders are shown, as the parameter
        /// holds it (negative for days back), for DateTime.AddDays; 0 when not set.
        /// </summary>
        public static int GetOrdenesFabricacionFiltroDiasAtrasDesdeHoy()
        {
            return GetDias(Configuracion.cnPARAM_OrdenesFabFiltroDiasAtrasDesdeHoy);
        }

        private static int GetDias(string idParametro)
        {
            int dias;
            return int.TryParse(GetValorParametroGlobal(idParametro), NumberStyles.Integer, CultureInfo.InvariantCulture, out dias) ? dias : 0;
        }

        #endregion

        #region Matriculas

        /// <summary>
        /// True when the code read is a pallet label: it starts with the label prefix of the
        /// global parameter IBPREMATR. Without a prefix set, any code read counts as a label.
        /// </summary>
        public static bool GetEsLeidaMatricula(string codigo)
        {
            string sCodigo = QuitarSaltosLinea(codigo);
            if (sCodigo == string.Empty)
                return false;

            string prefijo = GetValorParametroGlobal(Configuracion.cnPARAM_PrefijoCodigoMatriculaLector);
            if (string.IsNullOrEmpty(prefijo))
                return true;

            return sCodigo.StartsWith(prefijo, StringComparison.Ordinal) && sCodigo.Length > prefijo.Length;
        }

        /// <summary>
        /// The label number as stored: the code without line breaks and without the IBPREMATR
        /// prefix.
        /// </summary>
        public static string GetMatriculaLimpia(string codigo)
        {
            string sCodigo = QuitarSaltosLinea(codigo);

            string prefijo = GetValorParametroGlobal(Configuracion.cnPARAM_PrefijoCodigoMatriculaLector);
            if (!string.IsNullOrEmpty(prefijo) && sCodigo.StartsWith(prefijo, StringComparison.Ordinal))
                sCodigo = sCodigo.Substring(prefijo.Length);

            return sCodigo;
        }

        private static string QuitarSaltosLinea(string codigo)
        {
            if (codigo == null)
                return string.Empty;

            return codigo.Replace("\r", string.Empty).Replace("\n", string.Empty).Trim();
        }

        #endregion

        #region Codigos de barras GS1-128

        /// <summary>
        /// Fixed data length of the GS1 application identifiers with fixed-length data.
        /// </summary>
        private static readonly Dictionary<string, int> AIFijos = new Dictionary<string, int>
        {
            { "00", 18 }, { "01", 14 }, { "02", 14 }, { "03", 14 },
            { "11", 6 }, { "12", 6 }, { "13", 6 }, { "15", 6 }, { "16", 6 }, { "17", 6 },
            { "20", 2 }, { "402", 17 },
            { "410", 13 }, { "411", 13 }, { "412", 13 }, { "413", 13 }, { "414", 13 }, { "415", 13 }, { "416", 13 }, { "417", 13 },
        };

        /// <summary>
        /// Maximum data length of the GS1 application identifiers with variable-length data; the
        /// data ends at a group separator (FNC1) or at the end of the code.
        /// </summary>
        private static readonly Dictionary<string, int> AIVariables = new Dictionary<string, int>
        {
            { "10", 20 }, { "21", 20 }, { "22", 20 }, { "30", 8 }, { "37", 8 },
            { "240", 30 }, { "241", 30 }, { "250", 30 }, { "251", 30 }, { "254", 20 },
            { "400", 30 }, { "401", 30 }, { "403", 30 }, { "420", 20 }, { "421", 12 }, { "422", 3 },
            { "90", 30 }, { "91", 90 }, { "92", 90 }, { "93", 90 }, { "94", 90 }, { "95", 90 }, { "96", 90 }, { "97", 90 }, { "98", 90 }, { "99", 90 },
        };

        private const char cnSeparadorGS1 = '\u001d';

        /// <summary>
        /// Part of a GS1-128 code for the application identifier ai ("01" item, "10" lot). The code
        /// may come with the identifiers in brackets, "(01)...(10)...", or as scanned, with group
        /// separators after variable-length parts. For "01" a code that is not GS1-128, or lacks
        /// the part, gives the whole code; for any other identifier an empty string.
        /// </summary>
        public static Task<string> GetTrozoCodigoBarras(string codigo, string ai)
        {
            string sCodigo = QuitarSaltosLinea(codigo);
            if (sCodigo.StartsWith("]C1", StringComparison.Ordinal))
                sCodigo = sCodigo.Substring(3);

            Dictionary<string, string> partes = sCodigo.StartsWith("(", StringComparison.Ordinal)
                ? PartesConParentesis(sCodigo)
                : PartesGS1(sCodigo);

            string parte;
            if (partes != null && partes.TryGetValue(ai, out parte))
                return Task.FromResult(parte);

            return Task.FromResult(ai == "01" ? sCodigo : string.Empty);
        }

        /// <summary>
        /// "(ai)data(ai)data..."; null when the code does not have that form.
        /// </summary>
        private static Dictionary<string, string> PartesConParentesis(string codigo)
        {
            var partes = new Dictionary<string, string>();
            int pos = 0;
            while (pos < codigo.Length)
            {
                if (codigo[pos] != '(')
                    return null;

                int cierre = codigo.IndexOf(')', pos);
                if (cierre < 0)
                    return null;

                string ai = codigo.Substring(pos + 1, cierre - pos - 1);
                int siguiente = codigo.IndexOf('(', cierre);
                if (siguiente < 0)
                    siguiente = codigo.Length;

                partes[ai] = codigo.Substring(cierre + 1, siguiente - cierre - 1).TrimEnd(cnSeparadorGS1);
                pos = siguiente;
            }
            return partes;
        }

        /// <summary>
        /// Identifiers and data one after another, as scanned; null when a part does not follow the
        /// GS1 rules, so the code is not GS1-128.
        /// </summary>
        private static Dictionary<string, string> PartesGS1(string codigo)
        {
            var partes = new Dictionary<string, string>();
            int pos = 0;
            while (pos < codigo.Length)
            {
                if (codigo[pos] == cnSeparadorGS1)
                {
                    pos++;
                    continue;
                }

                string ai = null;
                int largo = 0;
                bool fijo = false;
                for (int digitos = 2; digitos <= 4 && ai == null; digitos++)
                {
                    if (pos + digitos > codigo.Length)
                        break;

                    string candidato = codigo.Substring(pos, digitos);
                    if (AIFijos.TryGetValue(candidato, out largo))
                    {
                        ai = candidato;
                        fijo = true;
                    }
                    else if (AIVariables.TryGetValue(candidato, out largo))
                    {
                        ai = candidato;
                    }
                    else if (digitos == 4 && EsAIMedida(candidato))
                    {
                        // 31nn-36nn: measures with six digits of data.
                        ai = candidato;
                        largo = 6;
                        fijo = true;
                    }
                }

                if (ai == null)
                    return null;

                pos += ai.Length;
                string dato;
                if (fijo)
                {
                    if (pos + largo > codigo.Length)
                        return null;

                    dato = codigo.Substring(pos, largo);
                    if ((ai.Length == 2 || EsAIMedida(ai)) && !dato.All(char.IsDigit))
                        return null;

                    pos += largo;
                }
                else
                {
                    int fin = codigo.IndexOf(cnSeparadorGS1, pos);
                    if (fin < 0)
                        fin = codigo.Length;
                    if (fin - pos > largo || fin == pos)
                        return null;

                    dato = codigo.Substring(pos, fin - pos);
                    pos = fin;
                }

                partes[ai] = dato;
            }
            return partes.Count > 0 ? partes : null;
        }

        private static bool EsAIMedida(string ai)
        {
            return ai.Length == 4 && ai.All(char.IsDigit) && ai[0] == '3' && ai[1] >= '1' && ai[1] <= '6';
        }

        #endregion

        #region Otros

        /// <summary>
        /// The value, or valorSiNulo when it is null (as Access's Nz).
        /// </summary>
        public static object Nz(object valor, object valorSiNulo)
        {
            return valor ?? valorSiNulo;
        }

        /// <summary>
        /// Service answer text made ready for JsonConvert. The service answers plain JSON, so the
        /// text is taken as it comes.
        /// </summary>
        public static string RemplazaCadenaNullJson(string json)
        {
            return json;
        }

        #endregion
    }
}
