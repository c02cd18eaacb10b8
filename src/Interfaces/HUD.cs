/*
 * Shows a progress overlay through App.CurrentApp.Hud after a 100 ms wait; a Dispose within that
 * time sets _cancel, so the display is skipped, and Dismiss runs in either case.
 */
using System;
using System.Threading.Tasks;

namespace TorvaRen.SYDALOR.Interfaces
{
    public class HUD : IDisposable
    {
        bool _cancel;

        public HUD(string message)
        {
            StartHUD(message);
        }

        async void StartHUD(string message)
        {
            await Task.Delay(100);
            if (_cancel)
            {
                _cancel = false;
                return;
            }
            _cancel = false;
            App.CurrentApp.Hud.DisplayProgress(message);
        }

        public void Dispose()
        {
            _cancel = true;
            App.CurrentApp.Hud.Dismiss();
        }

    }
}
