/*
 * Code and description of a reason for blocking a Matricula; the only constructor takes both, in
 * that order.
 */
namespace TorvaRen.SYDALOR.Models.Stocks
{
    public class RazonesBloqueoMatricula
    {
        public string CodigoBloqueo { get; set; }
        public string Descripcion { get; set; }

        public RazonesBloqueoMatricula(string id, string n)
        {
            CodigoBloqueo = id;
            Descripcion = n;
        }
    }
}
