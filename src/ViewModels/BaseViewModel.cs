using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.ViewModels
{
    /// <summary>
    /// Base of the view models: navigation, title and icon of the page, and the busy and
    /// no-records flags the pages bind.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Derived view models may raise it directly (PropertyChanged?.Invoke); bindings subscribe
        /// through INotifyPropertyChanged.
        /// </summary>
        protected PropertyChangedEventHandler PropertyChanged;

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { PropertyChanged += value; }
            remove { PropertyChanged -= value; }
        }

        public BaseViewModel()
        {
        }

        public BaseViewModel(INavigation navigation)
        {
            Navigation = navigation;
        }

        public INavigation Navigation { get; set; }

        private string title;
        public string Title
        {
            get { return title; }
            set { SetValue(ref title, value); }
        }

        private string icon;
        public string Icon
        {
            get { return icon; }
            set { SetValue(ref icon, value); }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetValue(ref isBusy, value); }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set { SetValue(ref isVisible, value); }
        }

        private bool sinRegistros;
        public bool SinRegistros
        {
            get { return sinRegistros; }
            set { SetValue(ref sinRegistros, value); }
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged for the calling property when it changed.
        /// </summary>
        protected void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
