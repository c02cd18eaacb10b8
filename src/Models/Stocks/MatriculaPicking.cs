/*
 * Holds one Matricula code returned in ResponseMatriculaPicking.
 */
namespace TorvaRen.SYDALOR.Models.Stocks
{
    public class MatriculaPicking
    {
        public string CodMatricula { get; set; }
    }
}
