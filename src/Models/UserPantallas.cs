/*
 * SQLite row for one screen entry, keyed by IDPantalla, with its DescEnSYDALOR text, Tipo and
 * ClaveKey.
 */
using SQLite;

namespace TorvaRen.SYDALOR.Models
{
    public class UserPantallas
    {

        [PrimaryKey]
        public int IDPantalla { get; set; }

        public string DescEnSYDALOR { get; set; }

        public int Tipo { get; set; }

        public string ClaveKey { get; set; }

    }    
}
