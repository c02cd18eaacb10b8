/*
 * Builds the list of sub-menu entries for one application section. The constructor creates an
 * empty collection and fills it at once by calling GetMenusSeccion with the requested section. The
 * filled list is then exposed through SubMenusInfo. A candidate entry is appended only when
 * Utils.GetPantallaDisponible accepts its screen code. The list therefore holds only the screens
 * that pass that check, in the order they appear in the code. Titles and icon paths are resolved
 * through Utils while the instance is being built, so a change made later in those sources needs a
 * new instance to show up.
 */
using System;
using System.Collections.ObjectModel;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Services;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;
using TorvaRen.SYDALOR.Views;

namespace TorvaRen.SYDALOR.ViewModels
{
    /// <summary>
    /// Holds one section's menu entries and a selection collection; the class itself adds entries
    /// only while the constructor runs.
    /// </summary>
    public class SubMenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing list that GetMenusSeccion fills; it must exist before that call, because every
        /// branch appends to this field directly rather than through the property.
        /// </summary>
        private ObservableCollection<SubMenus> subMenusInfo;
        public Command subMenuSelectedCommand;
        /// <summary>
        /// Starts as an empty collection, so SelectedItems is not null unless a caller assigns null
        /// through the setter.
        /// </summary>
        private ObservableCollection<Object> _selectedItems = new ObservableCollection<object>();

        /// <summary>
        /// Selects which group of entries GetMenusSeccion builds; each of the five values has its
        /// own branch there.
        /// </summary>
        public enum SubMenuType
        {
            Stock,
            Compras,
            Ventas,
            Fabricacion,
            Administrador
        }

        /// <summary>
        /// Order matters here: the collection is created before GetMenusSeccion runs, otherwise the
        /// first Add would throw a NullReferenceException. A section value that matches no branch,
        /// such as an integer cast to the enum outside the five names, leaves the list empty.
        /// </summary>
        public SubMenuViewModel(SubMenuType seccionMenu)
        {
            subMenusInfo = new ObservableCollection<SubMenus>();
            GetMenusSeccion(seccionMenu);
        }

        public ObservableCollection<object> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                _selectedItems = value;
            }
        }

        /// <summary>
        /// Returns the same instance that GetMenusSeccion filled, so any code bound to it sees the
        /// built entries without a notification.
        /// </summary>
        public ObservableCollection<SubMenus> SubMenusInfo
        {
            get { return subMenusInfo; }
            set { subMenusInfo = value; }
        }

        /// <summary>
        /// The five section checks are separate ifs, but an enum value equals at most one name, so
        /// at most one branch runs per call. Every entry follows one pattern.
        /// Utils.GetPantallaDisponible is called with the screen code and 2, and on true a SubMenus
        /// is appended. Its ImageTitle and TituloPagina both come from
        /// Utils.GetDescPantallaDisponible for that same code, so the description is looked up
        /// twice per entry. NombrePagina holds the page name as a string, and PaginaItem is left
        /// null.
        /// </summary>
        private void GetMenusSeccion(SubMenuType seccionMenu)
        {
            // Stock has the longest list: up to eleven entries, three of which also depend on a
            // global parameter.
            if (seccionMenu == SubMenuType.Stock)
            {
                // Entries are appended in code order, so moving a block moves its entry in the
                // list; for example, if only STK_AJUS and STK_CS pass, the list has two items with
                // AjustePage first.
                if (Utils.GetPantallaDisponible("STK_INV", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("Inventario.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("STK_INV"),
                        ColorImagen = Color.Black,
                        NombrePagina = "InventarioPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("STK_INV"),
                        PaginaItem = null,
                    });
                }

                // Uses the same icon file as the previous entry; only the code, page name and
                // title differ.
                if (Utils.GetPantallaDisponible("STK_INVCIE", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("Inventario.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("STK_INVCIE"),
                        ColorImagen = Color.Black,
                        NombrePagina = "InventarioCiegoPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("STK_INVCIE"),
                        PaginaItem = null,
                    });
                }

                // The first four Stock entries use black for ColorImagen; from the STK_CS entry
                // on, the rest of this branch uses blue.
                if (Utils.GetPantallaDisponible("STK_AJUS", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("ajustesinventario.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("STK_AJUS"),
                        ColorImagen = Color.Black,
                        NombrePagina = "AjustePage",
                        TituloPagina = Utils.GetDescPantallaDisponible("STK_AJUS"),
                        PaginaItem = null,
                    });
                }

                if (Utils.GetPantallaDisponible("STK_TEA", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("transfalmacenes.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("STK_TEA"),
                        ColorImagen = Color.Black,
                        NombrePagina = "TransferenciaAlmacenesPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("STK_TEA"),
                        PaginaItem = null,
                    });
                }

                // STK_CS and STK_CMAT share consultastock.png, so those two entries differ only in
                // title and page name.
                if (Utils.GetPantallaDisponible("STK_CS", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("consultastock.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("STK_CS"),
                        ColorImagen = Color.Blue,
                        NombrePagina = "ConsultaStockPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("STK_CS"),
                        PaginaItem = null,
                    });
                }

                if (Utils.GetPantallaDisponible("STK_CSU", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("consultastockubicacion.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("STK_CSU"),
                        ColorImagen = Color.Blue,
                        NombrePagina = "ConsultaStockUbicacionPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("STK_CSU"),
                        PaginaItem = null,
                    });
                }

                // The three entries inside are added only when the global parameter IBGXM equals
                // the string "1". Any other value, including null, fails this ordinal comparison
                // and skips all three, whatever their screen availability.
                if (Utils.GetValorParametroGlobal("IBGXM") == "1")
                {
                    // Checked only after the parameter test passes, so availability of these three
                    // codes is not queried when IBGXM is not "1".
                    if (Utils.GetPantallaDisponible("STK_CMAT", 2))
                    {
                        subMenusInfo.Add(new SubMenus
                        {
                            ImageIcon = "",
                            Image = Utils.GetRutaIconPlataforma("consultastock.png"),
                            ImageTitle = Utils.GetDescPantallaDisponible("STK_CMAT"),
                            ColorImagen = Color.Blue,
                            NombrePagina = "VerMatriculaPage",
                            TituloPagina = Utils.GetDescPantallaDisponible("STK_CMAT"),
                            PaginaItem = null,
                        });
                    }

                    if (Utils.GetPantallaDisponible("STK_BLQM", 2))
                    {
                        subMenusInfo.Add(new SubMenus
                        {
                            ImageIcon = "",
                            Image = Utils.GetRutaIconPlataforma("bloqueomatricula.png"),
                            ImageTitle = Utils.GetDescPantallaDisponible("STK_BLQM"),
                            ColorImagen = Color.Blue,
                            NombrePagina = "BloqueoMatriculaPage",
                            TituloPagina = Utils.GetDescPantallaDisponible("STK_BLQM"),
                            PaginaItem = null,
                        });
                    }

                    if (Utils.GetPantallaDisponible("STK_DBLQM", 2))
                    {
                        subMenusInfo.Add(new SubMenus
                        {
                            ImageIcon = "",
                            Image = Utils.GetRutaIconPlataforma("desbloqueomatricula.png"),
                            ImageTitle = Utils.GetDescPantallaDisponible("STK_DBLQM"),
                            ColorImagen = Color.Blue,
                            NombrePagina = "DesbloqueoMatriculaPage",
                            TituloPagina = Utils.GetDescPantallaDisponible("STK_DBLQM"),
                            PaginaItem = null,
                        });
                    }
                }

                // Follows the parameter-gated group, so when that group is skipped this entry
                // comes directly after STK_CSU.
                if (Utils.GetPantallaDisponible("STK_CRUBIC", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("crearubicaciones.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("STK_CRUBIC"),
                        ColorImagen = Color.Blue,
                        NombrePagina = "CrearNuevaUbicacionPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("STK_CRUBIC"),
                        PaginaItem = null,
                    });
                }

                // Last entry of the Stock branch; when all eleven checks pass, it sits at index
                // 10.
                if (Utils.GetPantallaDisponible("STK_SOLTRANS", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("transfTiendas.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("STK_SOLTRANS"),
                        ColorImagen = Color.Blue,
                        NombrePagina = "GestionTransferenciaPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("STK_SOLTRANS"),
                        PaginaItem = null,
                    });
                }
            }

            // Compras has a single possible entry, so a failing COM_REC check leaves the list
            // empty; it reuses the transfalmacenes.png icon.
            if (seccionMenu == SubMenuType.Compras)
            {
                if (Utils.GetPantallaDisponible("COM_REC", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("transfalmacenes.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("COM_REC"),
                        ColorImagen = Color.Black,
                        NombrePagina = "RecepcionComprasPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("COM_REC"),
                        PaginaItem = null,
                    });
                }
            }

            // Ventas yields zero, one or two entries, with VEN_PV before VEN_EXPV when both pass.
            if (seccionMenu == SubMenuType.Ventas)
            {
                if (Utils.GetPantallaDisponible("VEN_PV", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("pedidosventa.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("VEN_PV"),
                        ColorImagen = Color.Black,
                        NombrePagina = "PedidosVentaPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("VEN_PV"),
                        PaginaItem = null,
                    });
                }

                if (Utils.GetPantallaDisponible("VEN_EXPV", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("expediciones.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("VEN_EXPV"),
                        ColorImagen = Color.Black,
                        NombrePagina = "ExpedicionesVentaPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("VEN_EXPV"),
                        PaginaItem = null,
                    });
                }
            }

            // Both Fabricacion entries use the same icon and black for ColorImagen.
            if (seccionMenu == SubMenuType.Fabricacion)
            {
                if (Utils.GetPantallaDisponible("FAB_ORD", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("consultaordenfabricacion.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("FAB_ORD"),
                        ColorImagen = Color.Black,
                        NombrePagina = "OrdenesFabricacionPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("FAB_ORD"),
                        PaginaItem = null,
                    });
                }

                // Requires both the screen check and the global parameter IBOFPREMAT equal to "1".
                // Because of &&, the parameter is read only when the screen check returns true.
                if (Utils.GetPantallaDisponible("FAB_ORDDMAT", 2) && Utils.GetValorParametroGlobal("IBOFPREMAT") == "1")
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("consultaordenfabricacion.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("FAB_ORDDMAT"),
                        ColorImagen = Color.Black,
                        NombrePagina = "OrdenesFabricacionDevMatePage",
                        TituloPagina = Utils.GetDescPantallaDisponible("FAB_ORDDMAT"),
                        PaginaItem = null,
                    });
                }
            }

            // Both Administrador entries use usuario2.png and blue, with ADM_LSUSER before
            // ADM_CRUSER when both pass.
            if (seccionMenu == SubMenuType.Administrador)
            {
                if (Utils.GetPantallaDisponible("ADM_LSUSER", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("usuario2.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("ADM_LSUSER"),
                        ColorImagen = Color.Blue,
                        NombrePagina = "ListadoUsuariosPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("ADM_LSUSER"),
                        PaginaItem = null,
                    });
                }

                if (Utils.GetPantallaDisponible("ADM_CRUSER", 2))
                {
                    subMenusInfo.Add(new SubMenus
                    {
                        ImageIcon = "",
                        Image = Utils.GetRutaIconPlataforma("usuario2.png"),
                        ImageTitle = Utils.GetDescPantallaDisponible("ADM_CRUSER"),
                        ColorImagen = Color.Blue,
                        NombrePagina = "NuevoUsuarioPage",
                        TituloPagina = Utils.GetDescPantallaDisponible("ADM_CRUSER"),
                        PaginaItem = null,
                    });
                }
            }
        }
    }
}
