// Stand-in for the handheld's UI thread (the Android main looper): one thread that runs, in order,
// everything posted to it through its SynchronizationContext, Device.BeginInvokeOnMainThread and
// Device.StartTimer. It also counts the async void methods in flight, so a caller can wait until
// the app's pending work has settled.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Terminal
{
    public sealed class BucleUI : SynchronizationContext, IDisposable
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> _cola = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly CancellationTokenSource _apagado = new CancellationTokenSource();
        readonly Thread _hilo;
        int _operaciones;
        long _trabajos;
        volatile bool _ocupado;

        /// <summary>Raised on the loop thread with every exception that escapes a work item.</summary>
        public event Action<Exception> ExcepcionNoControlada;

        /// <summary>Raised on the loop thread after every work item (the renderer's moment to look at the pages).</summary>
        public event Action DespuesDeCadaTrabajo;

        public BucleUI()
        {
            _hilo = new Thread(Bucle) { IsBackground = true, Name = "Terminal UI" };
            _hilo.Start();
        }

        public bool EnElHilo => Thread.CurrentThread == _hilo;

        /// <summary>Async void methods started and not yet finished.</summary>
        public int OperacionesPendientes => Volatile.Read(ref _operaciones);

        void Bucle()
        {
            SetSynchronizationContext(this);
            try
            {
                foreach (var trabajo in _cola.GetConsumingEnumerable(_apagado.Token))
                    Ejecutar(trabajo.Item1, trabajo.Item2);
            }
            catch (OperationCanceledException)
            {
                // Switched off: what was still queued is dropped.
            }
        }

        void Ejecutar(SendOrPostCallback accion, object estado)
        {
            _ocupado = true;
            try
            {
                accion(estado);
            }
            catch (Exception ex)
            {
                ExcepcionNoControlada?.Invoke(ex);
            }
            try
            {
                DespuesDeCadaTrabajo?.Invoke();
            }
            catch (Exception ex)
            {
                ExcepcionNoControlada?.Invoke(ex);
            }
            Interlocked.Increment(ref _trabajos);
            _ocupado = false;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            if (_cola.IsAddingCompleted)
                return;
            try { _cola.Add((d, state)); } catch (InvalidOperationException) { }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (EnElHilo) { d(state); return; }
            Invocar(() => d(state));
        }

        public override void OperationStarted() => Interlocked.Increment(ref _operaciones);
        public override void OperationCompleted() => Interlocked.Decrement(ref _operaciones);
        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action accion) => Post(_ => accion(), null);

        /// <summary>Runs the function on the loop thread and returns its result (its exception is rethrown here).</summary>
        public T Invocar<T>(Func<T> funcion)
        {
            if (EnElHilo) return funcion();
            if (_cola.IsAddingCompleted)
                throw new ObjectDisposedException(nameof(BucleUI));
            T resultado = default;
            Exception error = null;
            using (var hecho = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { resultado = funcion(); }
                    catch (Exception ex) { error = ex; }
                    finally { hecho.Set(); }
                });
                hecho.Wait(_apagado.Token);
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return resultado;
        }

        public void Invocar(Action accion) => Invocar<object>(() => { accion(); return null; });

        /// <summary>
        /// Waits until the queue is empty and no async void method is in flight, or, while the user is
        /// asked something (<paramref name="esperandoUsuario"/>), until nothing has run for a moment.
        /// False when <paramref name="maximo"/> passed first.
        /// </summary>
        public bool EsperarCalma(TimeSpan maximo, Func<bool> esperandoUsuario)
        {
            var limite = DateTime.UtcNow + maximo;
            long visto = -1;
            var quietoDesde = DateTime.UtcNow;
            while (DateTime.UtcNow < limite)
            {
                long trabajos = Interlocked.Read(ref _trabajos);
                bool libre = _cola.Count == 0 && !_ocupado;
                if (!libre || trabajos != visto)
                {
                    visto = trabajos;
                    quietoDesde = DateTime.UtcNow;
                }
                else
                {
                    var quieto = DateTime.UtcNow - quietoDesde;
                    if (OperacionesPendientes <= 0 && quieto >= TimeSpan.FromMilliseconds(30))
                        return true;
                    if (quieto >= TimeSpan.FromMilliseconds(300) && esperandoUsuario != null && esperandoUsuario())
                        return true;
                }
                Thread.Sleep(5);
            }
            return false;
        }

        public void Dispose()
        {
            _cola.CompleteAdding();
            _apagado.Cancel();
            if (!EnElHilo)
                _hilo.Join(TimeSpan.FromSeconds(5));
        }
    }
}
