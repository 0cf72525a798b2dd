using System.ComponentModel;

namespace BrideBex.Helpers
{
    /// <summary>
    /// Base class for bindable objects: raises PropertyChanged for a named property.
    /// </summary>
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Base class for view models.
    /// </summary>
    public class ViewModel : NotificationObject
    {
    }
}

namespace BrideBex.DataDiagnostics.Helpers
{
    /// <summary>
    /// The DataDiagnostics views import only this namespace; it is the suite's NotificationObject.
    /// </summary>
    public class NotificationObject : BrideBex.Helpers.NotificationObject
    {
    }
}
