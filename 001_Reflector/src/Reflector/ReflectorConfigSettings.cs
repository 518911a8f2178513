using Squirrels;
using SquirrelsWPFObjects;
using System;
using System.Configuration;

namespace Reflector {
  /// <summary>
  /// Debugging switches read from the application's appSettings. Each property reads its key on
  /// first access and caches the result for the rest of the process, so edits to the config file
  /// take effect only after a restart.
  /// </summary>
  public class ReflectorConfigSettings : SquirrelsConfigSettings {

    /// <summary>Applies a debugging timer to the app.  The timer interval
    /// defaults to 15 seconds, and you can optionally add a number of
    /// seconds to DebugTimerInterval.</summary>
    public static double DebugTimerInterval {
      get {
        // The Loaded flag, not the cached value, decides whether to read again. A key that yields
        // NaN is therefore read only once.
        if (_DebugTimerIntervalLoaded == false) {
          _DebugTimerInterval = GetConfigValueAsDouble("DebugTimerInterval");
          _DebugTimerIntervalLoaded = true;
        }
        return _DebugTimerInterval;
      }
    }

    /// <summary>Disables the air play connection completely.</summary>
    public static bool DisableAirPlay {
      get {
        if (_DisableAirPlayLoaded == false) {
          _DisableAirPlay = GetConfigValueAsBool("DisableAirPlay");
          _DisableAirPlayLoaded = true;
        }
        return _DisableAirPlay;
      }
    }

    /// <summary>Disables the normal operation of always on top in the UI.  Normally App is
    /// always on top of other windows.  This is useful for recording the UI so you can
    /// see how it behaves while recording.</summary>
    public static bool DisableAlwaysOnTop {
      get {
        if (_DisableAlwaysOnTopLoaded == false) {
          _DisableAlwaysOnTop = GetConfigValueAsBool("DisableAlwaysOnTop");
          _DisableAlwaysOnTopLoaded = true;
        }
        return _DisableAlwaysOnTop;
      }
    }

    /// <summary>Disables the zero-conf connection for GoogleCast.</summary>
    public static bool DisableGoogleCast {
      get {
        if (_DisableGoogleCastLoaded == false) {
          _DisableGoogleCast = GetConfigValueAsBool("DisableGoogleCast");
          _DisableGoogleCastLoaded = true;
        }
        return _DisableGoogleCast;
      }
    }

    /// <summary>Disables the option to launch at login.  Disables the button, and
    /// any internal settings that would otherwise enable it.</summary>
    public static bool DisableLaunchAtLogin {
      get {
        if (_DisableLaunchAtLoginLoaded == false) {
          _DisableLaunchAtLogin = GetConfigValueAsBool("DisableLaunchAtLogin");
          _DisableLaunchAtLoginLoaded = true;
        }
        return _DisableLaunchAtLogin;
      }
    }

    /// <summary>
    /// Reads the DisableMiracast key. It is false unless the config sets it.
    /// </summary>
    public static bool DisableMiracast {
      get {
        if (_DisableMiracastLoaded == false) {
          _DisableMiracast = GetConfigValueAsBool("DisableMiracast");
          _DisableMiracastLoaded = true;
        }
        return _DisableMiracast;
      }
    }

    /// <summary>Seconds without activity before the Ditto receiver screen dims.
    /// NaN (not set) leaves the default of 10 minutes.</summary>
    public static double DittoScreenDimInterval {
      get {
        if (_DittoScreenDimIntervalLoaded == false) {
          // A NaN result is the unset case described above. The field also starts as NaN before
          // loading.
          _DittoScreenDimInterval = GetConfigValueAsDouble("DittoScreenDimInterval");
          _DittoScreenDimIntervalLoaded = true;
        }
        return _DittoScreenDimInterval;
      }
    }

    /// <summary>
    /// Switch for the debugging timer. Its interval comes from DebugTimerInterval.
    /// </summary>
    public static bool EnableDebugTimer {
      get {
        if (_EnableDebugTimerLoaded == false) {
          _EnableDebugTimer = GetConfigValueAsBool("EnableDebugTimer");
          _EnableDebugTimerLoaded = true;
        }
        return _EnableDebugTimer;
      }
    }

    /// <summary>Turns on decoded frame logging.  Reflector outputs a number of
    /// success/error statistics on a periodic basis.  Enabling this will
    /// output additional details to the log.</summary>
    public static bool EnableDecodedFrameLogging {
      get {
        if (_EnableDecodedFrameLoggingLoaded == false) {
          _EnableDecodedFrameLogging = GetConfigValueAsBool("EnableDecodedFrameLogging");
          _EnableDecodedFrameLoggingLoaded = true;
        }
        return _EnableDecodedFrameLogging;
      }
    }

    /// <summary>Outputs additional session stats logging.</summary>
    public static bool EnableStatsLogging {
      get {
        if (_EnableStatsLoggingLoaded == false) {
          _EnableStatsLogging = GetConfigValueAsBool("EnableStatsLogging");
          _EnableStatsLoggingLoaded = true;
        }
        return _EnableStatsLogging;
      }
    }

    /// <summary>Disables all Paddle functionality.  Reflector will not
    /// communicate with Paddle APIs.  Do not use unless you are
    /// debugging Reflector and do not want it to be useable.</summary>
    public static bool FakePaddleUnusable {
      get {
        if (_FakePaddleUnusableLoaded == false) {
          _FakePaddleUnusable = GetConfigValueAsBool("FakePaddleUnusable");
          _FakePaddleUnusableLoaded = true;
        }
        return _FakePaddleUnusable;
      }
    }

    /// <summary>Controls the logging of remembered device details on Reflector
    /// startup.  When logged, it may contain the PINs used to connect to
    /// devices that had been paired, so keep this logging off in
    /// production releases.</summary>
    public static bool LogRememberedDevices {
      get {
        if (_LogRememberedDevicesLoaded == false) {
          _LogRememberedDevices = GetConfigValueAsBool("LogRememberedDevices");
          _LogRememberedDevicesLoaded = true;
        }
        return _LogRememberedDevices;
      }
    }

    /// <summary>Controls the logging of command line settings on Reflector
    /// startup.</summary>
    public static bool LogStartup {
      get {
        if (_LogStartupLoaded == false) {
          _LogStartup = GetConfigValueAsBool("LogStartup");
          _LogStartupLoaded = true;
        }
        return _LogStartup;
      }
    }

    /// <summary>Control the addition of debug buttons in the Connect and Pairing
    /// screens.</summary>
    public static bool ShowDebugButtons {
      get {
        if (_ShowDebugButtonsLoaded == false) {
          _ShowDebugButtons = GetConfigValueAsBool("ShowDebugButtons");
          _ShowDebugButtonsLoaded = true;
        }
        return _ShowDebugButtons;
      }
    }

    /// <summary>Control the display of debug menu options.</summary>
    public static bool ShowDebugMenuOptions {
      get {
        if (_ShowDebugMenuOptionsLoaded == false) {
          _ShowDebugMenuOptions = GetConfigValueAsBool("ShowDebugMenuOptions");
          _ShowDebugMenuOptionsLoaded = true;
        }
        return _ShowDebugMenuOptions;
      }
    }

    /// <summary>In case debugging information is needed, the device window background can be
    /// made visible.  Normally, this would cause throughput problems, because the app
    /// is filling a 4k display with pixels each time.  There's a newer flag to only
    /// add a border around the edge of the black background for fullscreen reflection
    /// that will only illuminate the edge of the window.  The advantage is that it is
    /// still easy to reach, and stable throughput allows for it to stay on without
    /// degrading user experience.</summary>
    public static bool ShowDeviceWindowBackground {
      get {
        if (_ShowDeviceWindowBackgroundLoaded == false) {
          _ShowDeviceWindowBackground = GetConfigValueAsBool("ShowDeviceWindowBackground");
          _ShowDeviceWindowBackgroundLoaded = true;
        }
        return _ShowDeviceWindowBackground;
      }
    }

    /// <summary>Adds a 3x3 grid to the device window title bar that lets you test
    /// positioning the device title bar in each position (with the exception of the
    /// center top which would not fit).</summary>
    public static bool ShowDeviceWindowClientNameBarPositionGrid {
      get {
        if (_ShowDeviceWindowClientNameBarPositionGridLoaded == false) {
          _ShowDeviceWindowClientNameBarPositionGrid = GetConfigValueAsBool("ShowDeviceWindowClientNameBarPositionGrid");
          _ShowDeviceWindowClientNameBarPositionGridLoaded = true;
        }
        return _ShowDeviceWindowClientNameBarPositionGrid;
      }
    }

    /// <summary>Show an orange border around the device window in the background.  This
    /// will make the window visible so you can grab the window and move it to a
    /// more suitable location.</summary>
    public static bool ShowDeviceWindowMoveBorders {
      get {
        if (_ShowDeviceWindowMoveBordersLoaded == false) {
          _ShowDeviceWindowMoveBorders = GetConfigValueAsBool("ShowDeviceWindowMoveBorders");
          _ShowDeviceWindowMoveBordersLoaded = true;
        }
        return _ShowDeviceWindowMoveBorders;
      }
    }

    /// <summary>Add a dashed border around the edge of the device window so it is still
    /// draggable, but visible when we're trying to debug strange round-trip condition
    /// bug.</summary>
    public static bool ShowFullscreenBackgroundWindowBorder {
      get {
        if (_ShowFullscreenBackgroundWindowBorderLoaded == false) {
          _ShowFullscreenBackgroundWindowBorder = GetConfigValueAsBool("ShowFullscreenBackgroundWindowBorder");
          _ShowFullscreenBackgroundWindowBorderLoaded = true;
        }
        return _ShowFullscreenBackgroundWindowBorder;
      }
    }

    /// <summary>Uses QA endpoints to debug workflows and API connections.</summary>
    public static bool UseQAEndpoints {
      get {
        if (_UseQAEndpointsLoaded == false) {
          _UseQAEndpoints = GetConfigValueAsBool("UseQAEndpoints");
          _UseQAEndpointsLoaded = true;
        }
        return _UseQAEndpoints;
      }
    }

    /// <summary>
    /// Each value has its own Loaded flag because false and NaN are also legitimate loaded results.
    /// Without the flag, an unset key would be read again on every access.
    /// </summary>
    private static Boolean _DebugTimerIntervalLoaded = false;
    private static Double _DebugTimerInterval = Double.NaN;

    private static Boolean _DisableAirPlayLoaded = false;
    private static Boolean _DisableAirPlay = false;

    private static Boolean _DisableAlwaysOnTopLoaded = false;
    private static Boolean _DisableAlwaysOnTop = false;

    private static Boolean _DisableGoogleCastLoaded = false;
    private static Boolean _DisableGoogleCast = false;

    private static Boolean _DisableLaunchAtLoginLoaded = false;
    private static Boolean _DisableLaunchAtLogin = false;

    private static Boolean _DisableMiracastLoaded = false;
    private static Boolean _DisableMiracast = false;

    private static Boolean _DittoScreenDimIntervalLoaded = false;
    private static Double _DittoScreenDimInterval = Double.NaN;

    private static Boolean _EnableDebugTimerLoaded = false;
    private static Boolean _EnableDebugTimer = false;

    private static Boolean _EnableDecodedFrameLoggingLoaded = false;
    private static Boolean _EnableDecodedFrameLogging = false;

    private static Boolean _EnableStatsLoggingLoaded = false;
    private static Boolean _EnableStatsLogging = false;

    private static Boolean _FakePaddleUnusableLoaded = false;
    private static Boolean _FakePaddleUnusable = false;

    private static Boolean _LogRememberedDevicesLoaded = false;
    private static Boolean _LogRememberedDevices = false;

    private static Boolean _LogStartupLoaded = false;
    private static Boolean _LogStartup = false;

    private static Boolean _ShowDebugButtonsLoaded = false;
    private static Boolean _ShowDebugButtons = false;

    private static Boolean _ShowDebugMenuOptionsLoaded = false;
    private static Boolean _ShowDebugMenuOptions = false;

    private static Boolean _ShowDeviceWindowBackgroundLoaded = false;
    private static Boolean _ShowDeviceWindowBackground = false;

    private static Boolean _ShowDeviceWindowClientNameBarPositionGridLoaded = false;
    private static Boolean _ShowDeviceWindowClientNameBarPositionGrid = false;

    private static Boolean _ShowDeviceWindowMoveBordersLoaded = false;
    private static Boolean _ShowDeviceWindowMoveBorders = false;

    private static Boolean _ShowFullscreenBackgroundWindowBorderLoaded = false;
    private static Boolean _ShowFullscreenBackgroundWindowBorder = false;

    private static Boolean _UseQAEndpointsLoaded = false;
    private static Boolean _UseQAEndpoints = false;

    /// <summary>
    /// A missing key falls back to false, so every switch in this class is off unless the config
    /// turns it on.
    /// </summary>
    private static bool GetConfigValueAsBool(String key) {
      return SquirrelsConfigSettings.GetConfigValueAsBool(ConfigurationManager.AppSettings, key, false);
    }

    /// <summary>
    /// There is no default argument here. The caller gets whatever the helper returns for a missing
    /// or unparsable key, which DebugTimerInterval caches as is.
    /// </summary>
    private static double GetConfigValueAsDouble(String key) {
      return SquirrelsConfigSettings.GetConfigValueAsDouble(ConfigurationManager.AppSettings, key);
    }

    private static String GetConfigValueAsString(String key) {
      return SquirrelsConfigSettings.GetConfigValueAsString(ConfigurationManager.AppSettings, key);
    }

  }
}
