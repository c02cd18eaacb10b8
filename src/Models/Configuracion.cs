/*
 * SQLite row keyed by integer ID, holding the API base URL and the API version.
 */
using SQLite;

namespace TorvaRen.SYDALOR.Models
{
    public class Configuracion
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string UrlAPI { get; set; }

        public string VersionAPI { get; set; }

    }
}
