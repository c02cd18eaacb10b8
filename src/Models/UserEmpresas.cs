/*
 * SQLite row that maps an IDBaseDatos key to its NombreEmpresa.
 */
using SQLite;

namespace TorvaRen.SYDALOR.Models
{
    public class UserEmpresas
    {
        [PrimaryKey]
        public int IDBaseDatos { get; set; }
       
        public string NombreEmpresa { get; set; }



    }    
}
