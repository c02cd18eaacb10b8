namespace TorvaRen.SYDALOR.Interfaces
{
    /// <summary>
    /// Busy indicator of the platform, registered with DependencyService by each platform head
    /// and used through HUD.
    /// </summary>
    public interface IHUDProvider
    {
        void DisplayProgress(string message);

        void Dismiss();
    }
}
