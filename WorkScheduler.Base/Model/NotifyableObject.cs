using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// Base of the notifying model classes: SetField stores a changed value, reports the old one
    /// to OnPropertyChanging and raises PropertyChanged.
    /// </summary>
    public abstract class NotifyableObject : INotifyPropertyChanged, IDisposable
    {
        protected NotifyableObject()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false, and raises nothing, when the value equals the stored one.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            OnPropertyChanging(field, propertyName);
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanging<T>(T oldValue, string? propertyName)
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            OnDispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnDispose(bool disposing)
        {
        }
    }
}
