using TorvaRen.SYDALOR.Models.Stocks;
using System.Collections.ObjectModel;

namespace TorvaRen.SYDALOR.ViewModels.Stocks
{
    /// <summary>
    /// Stock rows shown for one pallet.
    /// </summary>
    public class VerMatriculaViewModel : BaseViewModel
    {

        ObservableCollection<ArticuloStock> dataGridStock;
        public ObservableCollection<ArticuloStock> DataGridStock
        {
            get
            {
                return dataGridStock;
            }
            set
            {
                dataGridStock = value;
                OnPropertyChanged("DataGridStock");
            }

        }
        public VerMatriculaViewModel() : base()
        {
            // Starts empty, not null, so the grid binds to a valid collection.
            dataGridStock = new ObservableCollection<ArticuloStock>();
        }

    }
}
