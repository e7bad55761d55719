// Stand-in for the maker's WpfUtils library (see README.md): the base of a window's view model.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace WpfUtils.Windows.BaseViewModels
{
    public abstract class BaseWindowViewModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string WindowTitle { get; set; }

        /// <summary>The window that shows this view model, set when it is shown.</summary>
        public virtual Window CurrentWindow { get; set; }

        /// <summary>While false, the window stays open.</summary>
        public virtual bool CanCloseWindow { get; set; } = true;

        protected void OnPropertyChanged([CallerMemberName] string property_name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property_name));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);
    }
}
