/*
 * Offers a fixed list of three layout scale modes from RFServerWrapper, each with a display name
 * and a keyboard shortcut. The list is built on the first read of AllDeviceScalings and cached in
 * a static field. The constructor is private, so the three listed instances are the only ones.
 */
namespace Reflector;

using System.Collections.ObjectModel;
using SquirrelsWPFObjects;

public class DeviceScaling : SquirrelsBaseClass
{
    #region Class Definitions
    static bool AllDeviceScalingInitialized = false;
    static ObservableCollection<DeviceScaling> _AllDeviceScalings;

    RFServerWrapper.RFWinLayoutScaleMode _Scaling;
    #endregion

    #region Properties

    public static ObservableCollection<DeviceScaling> AllDeviceScalings
    {
        get
        {
            // The flag is set inside GetAllDeviceScalings, so only the first read builds the list.
            if (!AllDeviceScalingInitialized)
            {
                _AllDeviceScalings = GetAllDeviceScalings();
            }

            return _AllDeviceScalings;
        }
    }

    private static ObservableCollection<DeviceScaling> GetAllDeviceScalings()
    {
        // The flag is set before the list is returned; a later call returns the cached field.
        if (AllDeviceScalingInitialized) { return _AllDeviceScalings; }
        AllDeviceScalingInitialized = true;
        return new ObservableCollection<DeviceScaling>(){
            new DeviceScaling(RFServerWrapper.RFWinLayoutScaleMode.RFWinLayoutScaleModeStretch),
            new DeviceScaling(RFServerWrapper.RFWinLayoutScaleMode.RFWinLayoutScaleModeActual),
            new DeviceScaling(RFServerWrapper.RFWinLayoutScaleMode.RFWinLayoutScaleModeHalf)
        };
    }

    public string KeyboardShortcut
    {
        get {
            switch (Scaling)
            {
                case RFServerWrapper.RFWinLayoutScaleMode.RFWinLayoutScaleModeActual: return "Alt+2";
                case RFServerWrapper.RFWinLayoutScaleMode.RFWinLayoutScaleModeHalf: return "Alt+3";
                // Default covers Stretch and any mode not listed.
                default: return "Alt+1";
            }
        }
    }

    public string Name
    {
        get {
            switch (Scaling)
            {
                case RFServerWrapper.RFWinLayoutScaleMode.RFWinLayoutScaleModeActual: return "Default Size";
                case RFServerWrapper.RFWinLayoutScaleMode.RFWinLayoutScaleModeHalf: return "Best for High DPI";
                default: return "Fill Screen";
            }
        }
    }

    public RFServerWrapper.RFWinLayoutScaleMode Scaling
    {
        get { return _Scaling; }
    }

    public double ScalingModifier
    {
        get {
            // Stretch returns -1 as a marker rather than a ratio.
            if (Scaling == RFServerWrapper.RFWinLayoutScaleMode.RFWinLayoutScaleModeStretch) { return -1; }
            // Other modes give 1.0 divided by the mode's integer value. The division is done in
            // double, so a mode whose value is 2 gives 0.5, not 0.
            return 1.0 / (int)Scaling;
        }
    }
    #endregion

    #region Constructor
    private DeviceScaling (RFServerWrapper.RFWinLayoutScaleMode scaling)
    {
        _Scaling = scaling;
    }
    #endregion

    #region Methods
    public override string ToString()
    {
        return $"Name: {Name}";
    }
    #endregion
}
