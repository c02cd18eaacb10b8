/*
 * Holds the data for one submenu entry as an item that can be bound to the user interface. The
 * entry carries image strings, a title, a colour, a target Page, and a page name and title. Each
 * setter stores the new value and then raises PropertyChanged with that property's name, so
 * bindings that show the entry refresh. Old and new values are not compared, so assigning an
 * unchanged value still raises the event.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Views
{
    public class SubMenus : INotifyPropertyChanged
    {
        private string image;
        public string Image
        {
            get { return image; }
            set
            {
                image = value;
                OnPropertyChanged("Image");
            }
        }
        private string imageIcon;
        public string ImageIcon
        {
            get { return imageIcon; }
            set
            {
                imageIcon = value;
                OnPropertyChanged("ImageIcon");
            }
        }
        private string imageTitle;
        public string ImageTitle
        {
            get { return imageTitle; }
            set
            {
                imageTitle = value;
                OnPropertyChanged("ImageTitle");
            }
        }
        private Color colorImagen;
        public Color ColorImagen
        {
            get { return colorImagen; }
            set
            {
                colorImagen = value;
                OnPropertyChanged("ColorImagen");
            }
        }

        /// <summary>
        /// The item holds a reference to this Page instance until the property is reassigned.
        /// </summary>
        private Page paginaItem;
        public Page PaginaItem
        {
            get { return paginaItem; }
            set
            {
                paginaItem = value;
                OnPropertyChanged("PaginaItem");
            }
        }
        private string nombrePagina;
        public string NombrePagina
        {
            get { return nombrePagina; }
            set
            {
                nombrePagina = value;
                OnPropertyChanged("NombrePagina");
            }
        }
        private string tituloPagina;
        public string TituloPagina
        {
            get { return tituloPagina; }
            set
            {
                tituloPagina = value;
                OnPropertyChanged("TituloPagina");
            }
        }
        /// <summary>
        /// Bindings match on the name text, so it must equal the property name exactly. When
        /// nothing is subscribed, the null check makes this call do nothing.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;


    }
}
