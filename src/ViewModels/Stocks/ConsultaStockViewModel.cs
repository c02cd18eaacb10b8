/*
 * Holds one bindable collection of ArticuloStock, DataGridStock, which starts empty and raises a
 * change notice when replaced.
 */
using TorvaRen.SYDALOR.Models.Stocks;
using System.Collections.ObjectModel;

namespace TorvaRen.SYDALOR.ViewModels.Stocks
{
    public class ConsultaStockViewModel : BaseViewModel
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
        public ConsultaStockViewModel() : base()
        {
            // Assigns the field directly, so no change notice fires; a view reads the empty
            // collection when it first binds.
            dataGridStock = new ObservableCollection<ArticuloStock>();
        }
    }
    
}
