using System.Threading.Tasks;

namespace TorvaRen.SYDALOR.Interfaces
{
    /// <summary>
    /// Barcode reading with the device camera; registered with DependencyService by the platform.
    /// </summary>
    public interface ICodeScanning
    {
        /// <summary>
        /// Returns the code read, or null or an empty string when nothing was read. usarCamaraFrontal
        /// false reads with the back camera.
        /// </summary>
        Task<string> ScanAsync(bool usarCamaraFrontal);
    }
}
