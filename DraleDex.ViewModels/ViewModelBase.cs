/*
 * Gives view models change notification: derived classes call OnPropertyChanged with a property
 * name and the event reaches any subscribed bindings.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DraleDex.ViewModels
{
    /// <summary>
    /// Shared base for all WPF view models. Implements
    /// <see cref="INotifyPropertyChanged"/> and exposes a protected
    /// <see cref="OnPropertyChanged"/> helper.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> with an explicit property name.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
