namespace TorvaRen.SYDALOR.Models
{
    /// <summary>
    /// Entries of the side menu; RootPage opens one page per value.
    /// </summary>
    public enum MenuType
    {
        Dashboard,
        Stock,
        Compras,
        Ventas,
        Fabricacion,
        Administrador,
        Ajustes,
        Sincronizar,
        Logout
    }
}
