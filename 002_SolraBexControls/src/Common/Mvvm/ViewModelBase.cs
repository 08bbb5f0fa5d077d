using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolraBex.Common.Mvvm
{
    /// <summary>Base of the view models: raises PropertyChanged when a property takes a new value.</summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores the value and raises PropertyChanged; an equal value changes nothing.</summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string strPropertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(strPropertyName));
            }
            return true;
        }
    }
}
