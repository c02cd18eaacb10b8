/*
 * SQLite table of global parameters, with each string Valor keyed by its string IDParametro.
 */
using SQLite;

namespace TorvaRen.SYDALOR.Models
{
    public class ParametrosGlobales
    {
        [PrimaryKey]
        public string IDParametro { get; set; }


        public string Valor { get; set; }


    }
}
