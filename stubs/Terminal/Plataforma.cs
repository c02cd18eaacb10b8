// Stand-in for the platform half of Xamarin.Forms that an Android head (Forms.Init) supplies:
// IPlatformServices, Device.Info, the system resources (ISystemResourcesProvider) and the animation
// ticker. The handheld has no compositor here, so animations jump to their end on the next turn of
// the main loop and views have no native size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Terminal
{
    sealed class ServiciosPlataforma : IPlatformServices
    {
        readonly BucleUI _bucle;
        readonly Action _salir;

        public ServiciosPlataforma(BucleUI bucle, Action salir)
        {
            _bucle = bucle;
            _salir = salir;
        }

        public bool IsInvokeRequired => !_bucle.EnElHilo;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _bucle.Post(action);

        public Ticker CreateTicker() => new TickerTerminal(_bucle);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        // Android's sizes in sp for the named sizes.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var cliente = new HttpClient())
            {
                var respuesta = await cliente.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                respuesta.EnsureSuccessStatusCode();
                return await respuesta.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("La terminal no guarda Application.Properties.");

        public void OpenUriAction(Uri uri) => Console.WriteLine("[terminal] abrir " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _bucle.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => _salir();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));
    }

    /// <summary>A 5" phone held upright: 360x640 dp at 3x.</summary>
    sealed class InfoDispositivo : DeviceInfo
    {
        public InfoDispositivo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>The Device.Styles entries that the platform fills in.</summary>
    sealed class RecursosSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var recursos = new ResourceDictionary();
            recursos[Device.Styles.TitleStyleKey] = Estilo(24);
            recursos[Device.Styles.SubtitleStyleKey] = Estilo(16);
            recursos[Device.Styles.BodyStyleKey] = Estilo(16);
            recursos[Device.Styles.CaptionStyleKey] = Estilo(12);
            recursos[Device.Styles.ListItemTextStyleKey] = Estilo(16);
            recursos[Device.Styles.ListItemDetailTextStyleKey] = Estilo(14);
            return recursos;
        }

        static Style Estilo(double tamaño) =>
            new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = tamaño } } };
    }

    /// <summary>No animations on this screen: whatever is animating reaches its end on the next loop turn.</summary>
    sealed class TickerTerminal : Ticker
    {
        readonly BucleUI _bucle;
        bool _activo;

        public TickerTerminal(BucleUI bucle)
        {
            _bucle = bucle;
        }

        protected override void EnableTimer()
        {
            _activo = true;
            _bucle.Post(() =>
            {
                if (_activo)
                    SendFinish();
            });
        }

        protected override void DisableTimer()
        {
            _activo = false;
        }
    }

    /// <summary>
    /// The handheld's network as seen from this machine: only this machine is reachable. Any other
    /// host (such as the emulator's 10.0.2.2) is sent to a closed local port, so it fails at once
    /// instead of sending traffic out.
    /// </summary>
    sealed class RedLocal : IWebProxy
    {
        static readonly Uri Cerrado = new Uri("http://127.0.0.1:9");

        public ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination) => IsBypassed(destination) ? destination : Cerrado;

        public bool IsBypassed(Uri host) =>
            host.IsLoopback || (IPAddress.TryParse(host.DnsSafeHost, out var ip) && IPAddress.IsLoopback(ip));
    }
}
