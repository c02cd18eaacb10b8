// Stand-in for the SYDALOR ASMX service: core calls (login, API version, global parameters).
using System.Globalization;

namespace TorvaRen.SYDALOR.Api
{
    public static partial class Metodos
    {
        public const string VersionAPI = "1.0.0";

        /// <summary>
        /// Login: checks the Usuario/Password headers and answers the user, the companies and the
        /// screens of the user's group (ResponseUsuario). The last login shown is the previous
        /// one; this login becomes the new last login.
        /// </summary>
        public static object GetAcceso(Peticion p)
        {
            UsuarioSYDALOR u = Servidor.Autenticar(p.Datos, p.Cabecera("Usuario"), p.Cabecera("Password"));
            GrupoUsuario grupo = p.Datos.BuscarGrupo(u.IDGrupo);

            var usuarios = new[]
            {
                new
                {
                    u.IDUsuario,
                    u.Usuario,
                    u.NombreUsuario,
                    u.IDGrupo,
                    DescGrupo = grupo?.DescGrupo ?? "",
                    UltimoLogin = u.UltimoLogin?.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
                    u.IDOperario,
                    u.Activo,
                },
            };
            var empresas = u.Empresas
                .Select(id => p.Datos.BuscarEmpresa(id))
                .Where(e => e != null)
                .Select(e => new { e.IDBaseDatos, e.NombreEmpresa })
                .ToList();
            var pantallas = p.Datos.Pantallas
                .Where(s => grupo != null && grupo.Pantallas.Any(c => Texto.Igual(c, s.ClaveKey)))
                .Select(s => new { s.IDPantalla, s.DescEnSYDALOR, s.Tipo, s.ClaveKey })
                .ToList();

            u.UltimoLogin = Datos.Ahora;

            return new
            {
                IsSuccess = true,
                Message = "Bienvenido, " + u.NombreUsuario,
                Usuarios = usuarios,
                EmpresasUsuario = empresas,
                PantallasUsuario = pantallas,
            };
        }

        /// <summary>
        /// Version of the service, in Message.
        /// </summary>
        public static object GetVersionAPI(Peticion p)
        {
            return new { IsSuccess = true, Message = VersionAPI };
        }

        /// <summary>
        /// Global parameters of the selected company (ResponseParametro).
        /// </summary>
        public static object GetParametrosGlobales(Peticion p)
        {
            Empresa e = p.Empresa;
            return new
            {
                IsSuccess = true,
                Message = "",
                Parametros = e.Parametros
                    .OrderBy(x => x.Key, StringComparer.Ordinal)
                    .Select(x => new { IDParametro = x.Key, Valor = x.Value ?? "" })
                    .ToList(),
            };
        }
    }
}
