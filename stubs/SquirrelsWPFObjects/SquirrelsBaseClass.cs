// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsBaseClass, the
// INotifyPropertyChanged base of DeviceFrame, DeviceScaling, ProgressModel and RFNetworkInterface.
using System.ComponentModel;

namespace SquirrelsWPFObjects
{
    /// <summary>Base class for bindable objects.</summary>
    public class SquirrelsBaseClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged for the named property.</summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
