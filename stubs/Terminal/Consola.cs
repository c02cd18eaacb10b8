// Stand-in for the handheld itself: the Android head that starts the app (Forms.Init, the activity
// that creates App, calls SendStart and shows MainPage), the renderer's page life cycle (Appearing
// and Disappearing as pages come and go), the alert and action sheet dialogs, the soft keyboard and
// the barcode scanner. A person or a test drives it with one command a line (Ejecutar); after each
// command it waits for the app's pending work and returns the screen as text (Consola.Pantalla.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Terminal
{
    public sealed partial class Consola : IDisposable
    {
        public const string Ayuda =
@"Órdenes (una por línea; <control> es el x:Name, el texto de ayuda o el texto que se ve; con espacios, entre comillas):
  escribir <control> <texto>    teclea el texto en una entrada, caja numérica, combo, interruptor (si/no), fecha...
  intro [<control>]             pulsa Intro/Hecho en el control (o en el que tiene el foco)
  tocar <nombre o texto> [N]    toca un botón, botón de imagen, elemento de la barra o elemento tocable (con N: el del elemento N de una lista)
  elegir [<lista>] <N>          elige el elemento N de una lista, combo, autocompletar o selector
  doble [<lista>] <N>           doble toque en el elemento N
  mantener [<lista>] <N>        pulsación larga en el elemento N (lista o rejilla)
  deslizar [<lista>] <N>        desliza el elemento N y muestra sus botones
  menu [<entrada>]              abre el menú lateral (y elige la entrada, por texto o número)
  atras                         botón Atrás del terminal
  responder <botón>             contesta la alerta (texto del botón, o su número)
  escanear <código>             lee un código: la cámara si está abierta, si no el lector (teclea en el foco + Intro)
  red si|no                     el terminal gana o pierde el acceso a la red
  esperar [<segundos>]          espera el tiempo dado y a que la app termine lo pendiente
  ver                           vuelve a mostrar la pantalla
  salir                         termina
  ayuda                         esta ayuda
(también en inglés: type, enter, tap, pick, doubletap, longpress, swipe, menu, back, answer, scan, network, wait, show, quit, help)";

        readonly BucleUI _bucle;
        readonly TextWriter _consolaOriginal;
        readonly SalidaApp _salidaApp;
        readonly TextWriter _salidaInstalada;
        readonly List<Page> _visibles = new List<Page>();
        readonly List<object> _dialogos = new List<object>();
        readonly List<string> _errores = new List<string>();
        readonly ConditionalWeakTable<VisualElement, object> _enganchados = new ConditionalWeakTable<VisualElement, object>();
        TaskCompletionSource<string> _camara;
        VisualElement _foco;
        string _hud;
        int _erroresMostrados;

        /// <summary>The running app (Application.Current).</summary>
        public Application App { get; private set; }

        /// <summary>How long a command waits for the app to settle.</summary>
        public TimeSpan EsperaMaxima { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>True once "salir" was given or the app asked to quit.</summary>
        public bool Terminada { get; private set; }

        /// <summary>Unhandled exceptions of the app, oldest first.</summary>
        public IReadOnlyList<string> Errores { get { lock (_errores) return _errores.ToList(); } }

        /// <summary>What the app wrote to the console during the last command.</summary>
        public string SalidaConsola => _salidaApp.Recoger(false);

        // The app's own part (Consola.App.cs): the services its platform head registers, and the App.
        private partial void RegistrarServiciosApp();
        private partial Application CrearApp();

        /// <summary>Starts the app as the handheld does and waits until its first screen has settled.</summary>
        public Consola()
        {
            _bucle = new BucleUI();
            _bucle.ExcepcionNoControlada += AnotarExcepcion;
            _consolaOriginal = Console.Out;
            _salidaApp = new SalidaApp(_consolaOriginal);
            Console.SetOut(_salidaApp);
            _salidaInstalada = Console.Out;
            try
            {
                _bucle.Invocar(Arrancar);
            }
            catch
            {
                Dispose();
                throw;
            }
            Esperar();
        }

        void Arrancar()
        {
            // The app's private data folder always exists on the handheld.
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            HttpClient.DefaultProxy = new RedLocal();
            Device.PlatformServices = new ServiciosPlataforma(_bucle, () => Terminada = true);
            Device.Info = new InfoDispositivo();
            // The idiom is always Phone and the flow direction always left-to-right here, whatever
            // the screen size or language; on Android, Forms.Init derives both from the device's
            // configuration.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Ticker.SetDefault(new TickerTerminal(_bucle));
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new RecursosSistema());
            RegistrarServiciosApp();

            // Alerts and action sheets are only queued here, oldest first, and stay on screen
            // until a responder or atras command settles them; an Android head shows each one at
            // once as a native dialog for the user to dismiss.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (pagina, alerta) => _dialogos.Add(alerta));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (pagina, hoja) => _dialogos.Add(hoja));

            App = CrearApp();
            App.DescendantAdded += (s, e) => Enganchar(e.Element);
            foreach (var elemento in App.Descendants())
                Enganchar(elemento);
            App.SendStart();
            ActualizarPaginas();
            _bucle.DespuesDeCadaTrabajo += ActualizarPaginas;
        }

        /// <summary>Runs one command and returns the screen after the app has settled.</summary>
        public string Ejecutar(string comando)
        {
            _salidaApp.Recoger(true);
            string aviso = null;
            var (verbo, resto) = Partir(comando);
            try
            {
                switch (verbo)
                {
                    case "":
                    case "ver":
                    case "show":
                        break;
                    case "ayuda":
                    case "help":
                    case "?":
                        aviso = Ayuda;
                        break;
                    case "salir":
                    case "quit":
                    case "exit":
                        Terminada = true;
                        return "(terminal apagada)\n";
                    case "esperar":
                    case "wait":
                        if (resto.Length > 0)
                            Thread.Sleep(TimeSpan.FromSeconds(double.Parse(resto.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture)));
                        break;
                    default:
                        aviso = _bucle.Invocar(() => Despachar(verbo, resto));
                        break;
                }
            }
            catch (ErrorOrden ex)
            {
                aviso = "?? " + ex.Message;
            }
            catch (FormatException)
            {
                aviso = "?? esperar: se esperaba un número de segundos";
            }
            catch (Exception ex)
            {
                AnotarExcepcion(ex);
            }
            bool calma = Esperar();
            var pantalla = Pantalla();
            var sb = new StringBuilder();
            if (aviso != null)
                sb.AppendLine(aviso);
            if (!calma)
                sb.AppendLine("(la app sigue ocupada)");
            sb.Append(pantalla);
            return sb.ToString();
        }

        /// <summary>Waits until the app's pending work has finished or it waits for the user. False on timeout.</summary>
        public bool Esperar(TimeSpan? maximo = null) =>
            _bucle.EsperarCalma(maximo ?? EsperaMaxima, () => _dialogos.Count > 0 || _camara != null);

        /// <summary>The screen as it is now.</summary>
        public string Pantalla() => _bucle.Invocar(Dibujar);

        /// <summary>Runs a function on the UI thread (to read page state in a test).</summary>
        public T EnHiloUI<T>(Func<T> funcion) => _bucle.Invocar(funcion);

        string Despachar(string verbo, string resto)
        {
            switch (verbo)
            {
                case "escribir":
                case "type":
                    {
                        var (control, texto) = PartirReferencia(resto);
                        Escribir(BuscarControl(control), texto);
                        return null;
                    }
                case "intro":
                case "enter":
                    Intro(resto.Length > 0 ? BuscarControl(Desentrecomillar(resto)) : (_foco ?? throw new ErrorOrden("ningún control tiene el foco")));
                    return null;
                case "tocar":
                case "tap":
                    Tocar(Desentrecomillar(resto));
                    return null;
                case "elegir":
                case "pick":
                    Elemento(resto, Accion.Elegir);
                    return null;
                case "doble":
                case "doubletap":
                    Elemento(resto, Accion.Doble);
                    return null;
                case "mantener":
                case "longpress":
                    Elemento(resto, Accion.Mantener);
                    return null;
                case "deslizar":
                case "swipe":
                    Elemento(resto, Accion.Deslizar);
                    return null;
                case "menu":
                case "menú":
                    Menu(Desentrecomillar(resto));
                    return null;
                case "atras":
                case "atrás":
                case "back":
                    return Atras();
                case "responder":
                case "answer":
                    Responder(Desentrecomillar(resto));
                    return null;
                case "escanear":
                case "scan":
                    Escanear(resto);
                    return null;
                case "red":
                case "network":
                    Xamarin.Essentials.Connectivity.SendConnectivityChanged(LeerSiNo(resto) ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None);
                    return null;
                default:
                    throw new ErrorOrden("orden desconocida: " + verbo + " (ayuda: help)");
            }
        }

        // ---------------------------------------------------------------- page life cycle

        /// <summary>The pages a renderer would have on screen, outermost first.</summary>
        List<Page> CadenaVisible()
        {
            var cadena = new List<Page>();
            var modales = App.NavigationProxy.ModalStack;
            var raiz = modales.Count > 0 ? modales[modales.Count - 1] : App.MainPage;
            void Agregar(Page p)
            {
                if (p == null || cadena.Contains(p))
                    return;
                cadena.Add(p);
                switch (p)
                {
                    case FlyoutPage flyout:
                        Agregar(flyout.Flyout);
                        Agregar(flyout.Detail);
                        break;
                    case IPageContainer<Page> contenedor:
                        Agregar(contenedor.CurrentPage);
                        break;
                }
            }
            Agregar(raiz);
            return cadena;
        }

        /// <summary>Sends Disappearing to the pages that left the screen and Appearing to those that came.</summary>
        void ActualizarPaginas()
        {
            if (App == null)
                return;
            for (int vuelta = 0; vuelta < 100; vuelta++)
            {
                var cadena = CadenaVisible();
                var sale = _visibles.LastOrDefault(p => !cadena.Contains(p));
                if (sale != null)
                {
                    _visibles.Remove(sale);
                    if (_foco != null && EsDe(_foco, sale))
                        _foco = null;
                    sale.SendDisappearing();
                    continue;
                }
                var entra = cadena.FirstOrDefault(p => !_visibles.Contains(p));
                if (entra != null)
                {
                    _visibles.Add(entra);
                    entra.IsPlatformEnabled = true;
                    entra.SendAppearing();
                    continue;
                }
                break;
            }
        }

        static bool EsDe(Element e, Element ancestro)
        {
            for (var p = e; p != null; p = p.Parent)
                if (p == ancestro)
                    return true;
            return false;
        }

        // ---------------------------------------------------------------- focus (the soft keyboard)

        void Enganchar(Element elemento)
        {
            if (elemento is VisualElement ve && !_enganchados.TryGetValue(ve, out _))
            {
                _enganchados.Add(ve, null);
                ve.FocusChangeRequested += CambioDeFoco;
            }
        }

        void CambioDeFoco(object sender, VisualElement.FocusRequestArgs e)
        {
            var ve = (VisualElement)sender;
            if (e.Focus)
                DarFoco(ve);
            else if (_foco == ve)
                QuitarFoco();
            // Every focus request succeeds here, for any visual element, even one with nothing to
            // type into; an Android renderer reports whether its native view actually took the
            // focus.
            e.Result = true;
        }

        void DarFoco(VisualElement ve)
        {
            if (_foco == ve)
                return;
            QuitarFoco();
            _foco = ve;
            ve.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        void QuitarFoco()
        {
            var anterior = _foco;
            _foco = null;
            anterior?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        // ---------------------------------------------------------------- dialogs, HUD, camera

        internal void MostrarHud(string mensaje) => EnBucle(() => _hud = mensaje);

        internal void QuitarHud() => EnBucle(() => _hud = null);

        void EnBucle(Action accion)
        {
            if (_bucle.EnElHilo) accion();
            else _bucle.Post(accion);
        }

        internal Task<string> AbrirCamara() => _bucle.Invocar(() =>
        {
            _camara?.TrySetResult(null);
            _camara = new TaskCompletionSource<string>();
            return _camara.Task;
        });

        void Responder(string respuesta)
        {
            if (_dialogos.Count == 0)
                throw new ErrorOrden("no hay ninguna alerta que responder");
            var dialogo = _dialogos[0];
            var botones = Botones(dialogo);
            string elegido = null;
            if (int.TryParse(respuesta, out int n) && n >= 1 && n <= botones.Count)
                elegido = botones[n - 1];
            else
                elegido = botones.FirstOrDefault(b => Igual(b, respuesta));
            if (elegido == null)
                throw new ErrorOrden("la alerta no tiene el botón «" + respuesta + "»: " + string.Join(", ", botones.Select(b => "[" + b + "]")));
            _dialogos.RemoveAt(0);
            if (dialogo is AlertArguments alerta)
                alerta.SetResult(alerta.Accept != null && elegido == alerta.Accept);
            else
                ((ActionSheetArguments)dialogo).SetResult(elegido);
        }

        static List<string> Botones(object dialogo)
        {
            var botones = new List<string>();
            if (dialogo is AlertArguments alerta)
            {
                if (alerta.Accept != null) botones.Add(alerta.Accept);
                botones.Add(alerta.Cancel);
            }
            else if (dialogo is ActionSheetArguments hoja)
            {
                if (hoja.Destruction != null) botones.Add(hoja.Destruction);
                botones.AddRange(hoja.Buttons ?? Enumerable.Empty<string>());
                if (hoja.Cancel != null) botones.Add(hoja.Cancel);
            }
            return botones;
        }

        void Escanear(string codigo)
        {
            if (codigo.Length == 0)
                throw new ErrorOrden("escanear: falta el código");
            if (_camara != null)
            {
                var camara = _camara;
                _camara = null;
                camara.SetResult(codigo);
                return;
            }
            // The handheld's scanner is a keyboard: it types the code where the focus is and presses Enter.
            if (!(_foco is InputView entrada))
                throw new ErrorOrden("escanear: ningún campo de texto tiene el foco (y la cámara no está abierta)");
            // The scanned code is appended to the field's current text rather than replacing it,
            // as a keyboard-wedge scanner types after whatever is already there, and then Intro
            // fires Completed as a real Enter would.
            entrada.SetValueFromRenderer(InputView.TextProperty, (entrada.Text ?? "") + codigo);
            Intro(entrada);
        }

        string Atras()
        {
            if (_dialogos.Count > 0)
            {
                var dialogo = _dialogos[0];
                _dialogos.RemoveAt(0);
                if (dialogo is AlertArguments alerta)
                    alerta.SetResult(false);
                else
                    ((ActionSheetArguments)dialogo).SetResult(((ActionSheetArguments)dialogo).Cancel);
                return null;
            }
            if (_camara != null)
            {
                var camara = _camara;
                _camara = null;
                camara.SetResult(null);
                return null;
            }
            var flyout = CadenaVisible().OfType<FlyoutPage>().FirstOrDefault();
            if (flyout != null && flyout.IsPresented)
            {
                flyout.IsPresented = false;
                return null;
            }
            var modales = App.NavigationProxy.ModalStack;
            if (modales.Count > 0)
            {
                var arriba = modales[modales.Count - 1];
                // If the top modal page does not handle Back, it is popped without animation
                // feedback; an Android head pops it the same way, but through the activity's back
                // handling.
                if (!arriba.SendBackButtonPressed())
                    _ = App.MainPage.Navigation.PopModalAsync();
                return null;
            }
            if (!App.MainPage.SendBackButtonPressed())
                return "(Atrás en la primera pantalla: Android dejaría la app en segundo plano; sigue aquí)";
            return null;
        }

        // ---------------------------------------------------------------- helpers

        void AnotarExcepcion(Exception ex)
        {
            lock (_errores) _errores.Add(ex.ToString());
        }

        static (string, string) Partir(string comando)
        {
            comando = (comando ?? "").Trim();
            int espacio = comando.IndexOf(' ');
            if (espacio < 0)
                return (comando.ToLowerInvariant(), "");
            return (comando.Substring(0, espacio).ToLowerInvariant(), comando.Substring(espacio + 1).Trim());
        }

        /// <summary>Splits "control text" where the control may be quoted.</summary>
        static (string, string) PartirReferencia(string resto)
        {
            if (resto.StartsWith("\""))
            {
                int fin = resto.IndexOf('"', 1);
                if (fin > 0)
                    return (resto.Substring(1, fin - 1), Desentrecomillar(resto.Substring(fin + 1).Trim()));
            }
            int espacio = resto.IndexOf(' ');
            if (espacio < 0)
                return (resto, "");
            return (resto.Substring(0, espacio), Desentrecomillar(resto.Substring(espacio + 1).Trim()));
        }

        static string Desentrecomillar(string s) =>
            s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s;

        static bool Igual(string a, string b) =>
            a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.CurrentCultureIgnoreCase);

        public void Dispose()
        {
            _bucle.DespuesDeCadaTrabajo -= ActualizarPaginas;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
            _bucle.Dispose();
            if (Console.Out == _salidaInstalada)
                Console.SetOut(_consolaOriginal);
        }

        sealed class ErrorOrden : Exception
        {
            public ErrorOrden(string mensaje) : base(mensaje) { }
        }

        /// <summary>Console.Out while the app runs: passes everything through and keeps the last command's part.</summary>
        sealed class SalidaApp : TextWriter
        {
            readonly TextWriter _destino;
            readonly StringBuilder _recogido = new StringBuilder();

            public SalidaApp(TextWriter destino)
            {
                _destino = destino;
            }

            public override Encoding Encoding => _destino.Encoding;

            public override void Write(char value)
            {
                lock (_recogido) _recogido.Append(value);
                _destino.Write(value);
            }

            public override void Write(string value)
            {
                lock (_recogido) _recogido.Append(value);
                _destino.Write(value);
            }

            public override void Flush() => _destino.Flush();

            public string Recoger(bool vaciar)
            {
                lock (_recogido)
                {
                    var texto = _recogido.ToString();
                    if (vaciar) _recogido.Clear();
                    return texto;
                }
            }
        }
    }
}
