// Stand-in for what the app's Android head registers with DependencyService (the version of the
// installed app, the busy HUD, the camera barcode reader) and for the activity that creates App.
using System.Threading.Tasks;
using TorvaRen.SYDALOR.Interfaces;
using Xamarin.Forms;

namespace Terminal
{
    public sealed partial class Consola
    {
        private partial void RegistrarServiciosApp()
        {
            DependencyService.RegisterSingleton<IVersion>(new VersionTerminal());
            DependencyService.RegisterSingleton<IHUDProvider>(new HudTerminal(this));
            DependencyService.RegisterSingleton<ICodeScanning>(new CamaraTerminal(this));
        }

        private partial Application CrearApp() => new TorvaRen.SYDALOR.App();

        /// <summary>The installed app's version: the app assembly's, as x.y.z.</summary>
        sealed class VersionTerminal : IVersion
        {
            public string VersionApp => typeof(TorvaRen.SYDALOR.App).Assembly.GetName().Version.ToString(3);
        }

        /// <summary>The busy HUD: shown on the screen until dismissed.</summary>
        sealed class HudTerminal : IHUDProvider
        {
            readonly Consola _consola;

            public HudTerminal(Consola consola)
            {
                _consola = consola;
            }

            public void DisplayProgress(string message) => _consola.MostrarHud(message);

            public void Dismiss() => _consola.QuitarHud();
        }

        /// <summary>The camera reader: waits for the code the user gives it (escanear), null when cancelled (atras).</summary>
        sealed class CamaraTerminal : ICodeScanning
        {
            readonly Consola _consola;

            public CamaraTerminal(Consola consola)
            {
                _consola = consola;
            }

            public Task<string> ScanAsync(bool usarCamaraFrontal) => _consola.AbrirCamara();
        }
    }
}
