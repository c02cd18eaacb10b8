/*
 * SQLite row for one user, keyed by IDUsuario. It holds login credentials, group, selected
 * IDBaseDatos, a remember-me flag, and last login and last synchronization times stored as
 * strings.
 */
using SQLite;

namespace TorvaRen.SYDALOR.Models
{
    public class User
    {
        [PrimaryKey]
        public int IDUsuario { get; set; }
        public string Usuario { get; set; }

        public string Password { get; set; }

        public string NombreUsuario { get; set; }

        public string? UltimoLogin { get; set; }

        public int IDGrupo { get; set; }

        public string DescGrupo { get; set; }

        public bool IsRecuerdame { get; set; }

        public int IDBaseDatos { get; set; }

        public string FechaUltimaSincronizacion { get; set; }

       

    }    
}
