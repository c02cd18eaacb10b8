namespace TorvaRen.SYDALOR.Interfaces
{
    /// <summary>
    /// Version of the installed app, as the platform knows it; registered with DependencyService.
    /// </summary>
    public interface IVersion
    {
        string VersionApp { get; }
    }
}
