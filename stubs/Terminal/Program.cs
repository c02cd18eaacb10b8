// Stand-in for the handheld: the console is its screen, keyboard and scanner. Each line read from
// stdin (typed, or piped) is one command; the screen is printed after each. See Consola.Ayuda.
using System;

namespace Terminal
{
    static class Program
    {
        static int Main()
        {
            var pantalla = Console.Out;
            bool interactiva = !Console.IsInputRedirected;
            using (var consola = new Consola())
            {
                pantalla.WriteLine("Terminal SYDALOR (escriba «ayuda» para ver las órdenes)");
                pantalla.Write(consola.Pantalla());
                while (!consola.Terminada)
                {
                    if (interactiva)
                        pantalla.Write("> ");
                    var linea = Console.ReadLine();
                    if (linea == null)
                        break;
                    if (!interactiva)
                        pantalla.WriteLine("> " + linea);
                    pantalla.Write(consola.Ejecutar(linea));
                    pantalla.Flush();
                }
            }
            return 0;
        }
    }
}
