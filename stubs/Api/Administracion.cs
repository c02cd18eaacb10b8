// Stand-in for the SYDALOR ASMX service: administration calls (user groups, terminal users,
// creating a user).
namespace TorvaRen.SYDALOR.Api
{
    #region Request bodies (the app's RequestUsuarioSYDALOR)
    public class PeticionUsuario
    {
        public List<UsuarioNuevo> Usuario { get; set; }
    }

    /// <summary>
    /// The app's UsuariosSYDALOR as sent by the create-user screen (IDGrupo travels as text).
    /// </summary>
    public class UsuarioNuevo
    {
        public string NombreUsuario { get; set; }
        public string Usuario { get; set; }
        public string Pass { get; set; }
        public string IDGrupo { get; set; }
        public string IDOperario { get; set; }
    }
    #endregion

    public static partial class Metodos
    {
        /// <summary>
        /// User groups of the application (ResponseGruposUsuario).
        /// </summary>
        public static object GetGruposAplicacion(Peticion p)
        {
            return new
            {
                IsSuccess = true,
                Message = "",
                Registros = p.Datos.Grupos.Select(g => new { g.IDGrupo, DescGrupo = g.DescGrupo ?? "" }).ToList(),
            };
        }

        /// <summary>
        /// Terminal users with group, last login and state; without Todos=1 only the active ones.
        /// </summary>
        public static object GetUsuariosLectoras(Peticion p)
        {
            return new
            {
                IsSuccess = true,
                Message = "",
                Registros = p.Datos.Usuarios
                    .Where(u => p.Q("Todos") == "1" || u.Activo)
                    .Select(u => new
                    {
                        u.IDUsuario,
                        NombreUsuario = u.NombreUsuario ?? "",
                        Usuario = u.Usuario ?? "",
                        IDGrupo = u.IDGrupo.ToString(),
                        IDOperario = u.IDOperario ?? "",
                        u.Activo,
                        u.FechaCreacion,
                        u.UltimoLogin,
                        DescGrupo = p.Datos.BuscarGrupo(u.IDGrupo)?.DescGrupo ?? "",
                    })
                    .ToList(),
            };
        }

        /// <summary>
        /// Creates the users sent, in the group chosen and with access to the company they were
        /// created in. The create screen has no state field (its Activo is the model's default), so
        /// a new user is created active and can sign in. An existing user name is refused.
        /// </summary>
        public static object SetCreacionUsuario(Peticion p)
        {
            Empresa e = p.Empresa;
            List<UsuarioNuevo> lista = p.Cuerpo<PeticionUsuario>().Usuario ?? new List<UsuarioNuevo>();
            if (lista.Count == 0)
            {
                throw new FalloApi("No se ha indicado ningún usuario.");
            }
            List<UsuarioSYDALOR> nuevos = new List<UsuarioSYDALOR>();
            foreach (UsuarioNuevo n in lista)
            {
                if (Texto.Vacio(n.NombreUsuario) || Texto.Vacio(n.Usuario) || string.IsNullOrEmpty(n.Pass))
                {
                    throw new FalloApi("El nombre, el usuario y la contraseña son obligatorios.");
                }
                if (p.Datos.BuscarUsuario(n.Usuario) != null || nuevos.Any(u => Texto.Igual(u.Usuario, n.Usuario)))
                {
                    throw new FalloApi("El usuario " + Texto.Limpio(n.Usuario) + " ya existe.");
                }
                GrupoUsuario grupo = int.TryParse(Texto.Limpio(n.IDGrupo), out int idGrupo) ? p.Datos.BuscarGrupo(idGrupo) : null;
                if (grupo == null)
                {
                    throw new FalloApi("El grupo de usuario «" + Texto.Limpio(n.IDGrupo) + "» no existe.");
                }
                nuevos.Add(new UsuarioSYDALOR
                {
                    IDUsuario = p.Datos.NuevoId(),
                    Usuario = Texto.Limpio(n.Usuario),
                    Password = n.Pass,
                    NombreUsuario = Texto.Limpio(n.NombreUsuario),
                    IDGrupo = grupo.IDGrupo,
                    IDOperario = Texto.Limpio(n.IDOperario),
                    Activo = true,
                    FechaCreacion = Datos.Ahora,
                    Empresas = new List<int> { e.IDBaseDatos },
                });
            }
            p.Datos.Usuarios.AddRange(nuevos);
            return new
            {
                IsSuccess = true,
                Message = nuevos.Count == 1
                    ? "Usuario " + nuevos[0].Usuario + " creado en el grupo " + p.Datos.BuscarGrupo(nuevos[0].IDGrupo).DescGrupo + "."
                    : nuevos.Count + " usuarios creados.",
            };
        }
    }
}
