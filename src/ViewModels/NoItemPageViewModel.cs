/*
 * Holds the image, title and text for the page shown when a requested page is not found, with
 * fixed Spanish defaults set in the constructor. Each setter raises PropertyChanged on every
 * assignment, even when the value is unchanged.
 */
namespace TorvaRen.SYDALOR.ViewModels
{
    public class NoItemPageViewModel : BaseViewModel
    {
        private string imagePath;
        private string header;
        private string content;

        public NoItemPageViewModel()
        {
            imagePath = "NoItem.svg";
            header = "PAGINA NO ENCONTRADA";
            content = "No se ha encontrado la pagina solicitada" ;
        }

        public string ImagePath
        {
            get { return imagePath; }
            set
            {
                imagePath = value;
                OnPropertyChanged("ImagePath");
            }
        }

        public string Header
        {
            get { return header; }
            set
            {
                header = value;
                OnPropertyChanged("Header");
            }
        }

        public string Content
        {
            get { return content; }
            set
            {
                content = value;
                OnPropertyChanged("Content");
            }
        }

    }
}
