/*
 * User account row exchanged with the service when users are listed or created. Two read-only
 * properties turn Activo into a label and a color for display, and JsonIgnore keeps both out of
 * serialized requests.
 */
using Newtonsoft.Json;
using System;

namespace TorvaRen.SYDALOR.Models.Administracion
{
    public class UsuariosSYDALOR
    {
        public int IDUsuario { get; set; }
        public string NombreUsuario { get; set; }
        public string Usuario { get; set; }
        public string Pass { get; set; }
        /// <summary>
        /// Stored as text here, while GruposUsuario.IDGrupo is an int, so matching a user to a
        /// group needs a conversion.
        /// </summary>
        public string IDGrupo { get; set; }
        public string IDOperario { get; set; }
        public bool Activo { get; set; }
        public DateTime? FechaCreacion { get; set; }
        public DateTime? UltimoLogin { get; set; }
        public String DescGrupo { get; set; }

        #region PROPIEDADES CALCULADAS

        [JsonIgnore]
        public string DescEstadoUsuario
        {
            get
            {
                if (Activo)
                {
                    return "ACTIVO";
                }
                else
                {
                    return "NO ACTIVO";
                }
            }

        }
        #endregion

        #region Propiedades Calculadas

        /// <summary>
        /// Green for active users and red otherwise; this is System.Drawing.Color, not the
        /// Xamarin.Forms Color used in PedidoVentaLinea.
        /// </summary>
        [JsonIgnore]
        public System.Drawing.Color ColorEstadoUsuario
        {
            get
            {
                if (Activo)
                {
                    return System.Drawing.Color.Green;
                }
                else
                {
                    return System.Drawing.Color.Red;
                }
            }
        }

        #endregion
    }
}
