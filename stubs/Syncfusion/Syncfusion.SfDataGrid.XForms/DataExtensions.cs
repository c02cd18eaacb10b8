// Stand-in for the ToObservableCollection extension of Syncfusion.Data.Extensions
// (Syncfusion.Data.Portable): copies a sequence into a new ObservableCollection.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Syncfusion.Data.Extensions
{
    public static class EnumerableExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }
}
