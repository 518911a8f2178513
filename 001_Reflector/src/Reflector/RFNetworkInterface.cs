/*
 * Presents a native network interface to data binding. Id and Name are read through the wrapped
 * object, while IsEnabled and IsPreferred are local flags seeded from the native IsIncluded and
 * IsPriority. Each setter raises a change notification.
 */
using RFServerWrapper;
using SquirrelsWPFObjects;
using System;

namespace Reflector {
  public class RFNetworkInterface : SquirrelsBaseClass {

    private Boolean                       _IsEnabled                                      = true;
    private Boolean                       _IsPreferred                                    = false;
    private RFWinNetworkInterface         _NativeInterface                                = null;

    public String Id {
      get {
        // Returns null when no native interface is set.
        if (NativeInterface != null)
          return NativeInterface.Id;
        return null;
      }
    }
    public Boolean IsEnabled {
      get {
        return _IsEnabled;
      }
      set {
        // Notifies even when the value is unchanged, and only the local flag is updated.
        _IsEnabled = value;
        NotifyPropertyChanged("IsEnabled");
      }
    }
    public Boolean IsPreferred {
      get {
        return _IsPreferred;
      }
      set {
        _IsPreferred = value;
        NotifyPropertyChanged("IsPreferred");
      }
    }
    public String Name {
      get {
        if (NativeInterface != null)
          return NativeInterface.Name;
        return null;
      }
    }
    public RFWinNetworkInterface NativeInterface {
      get {
        return _NativeInterface;
      }
      set {
        _NativeInterface = value;
        NotifyPropertyChanged("NativeInterface");
        // Id and Name are derived from the native object, so their notifications are raised here
        // too.
        NotifyPropertyChanged("Id");
        NotifyPropertyChanged("Name");
      }
    }

    public RFNetworkInterface(RFWinNetworkInterface nativeInterface) {
      NativeInterface = nativeInterface;
      // nativeInterface must not be null; these reads would throw.
      IsEnabled = nativeInterface.IsIncluded;
      IsPreferred = nativeInterface.IsPriority;
    }

  }
}
