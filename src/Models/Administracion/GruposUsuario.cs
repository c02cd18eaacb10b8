/*
 * SQLite row for a user group, keyed by IDGrupo, with its description.
 */
using SQLite;

namespace TorvaRen.SYDALOR.Models.Administracion
{
    public class GruposUsuario
    {
        [PrimaryKey]
        public int IDGrupo { get; set; }
        public string DescGrupo { get; set; }
    }
}
