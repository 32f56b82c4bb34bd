using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace POST.Models
{
    /// <summary>
    /// Raises PropertyChanged for bound views when a property really changes.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores value and, if it differs, notifies propertyNames (the calling property when none
        /// are given), so derived properties refresh too.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null, string[] propertyNames = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            foreach (var name in propertyNames ?? new[] { propertyName })
            {
                OnPropertyChanged(name);
            }
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
