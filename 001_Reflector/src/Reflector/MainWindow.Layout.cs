/*
 * Arranges the open device windows, and optionally the main control window, across all monitors,
 * and implements the callbacks the server wrapper makes into the UI. The layout pass works in five
 * stages. It reads the control window's geometry and snaps it to its nearest screen edge. It
 * builds one usable rectangle per screen in WPF units, shrunk by the control window and the client
 * name bar. It describes each visible device window's current and desired size, hands both lists
 * to ServerWrapper.ComputeLayouts, and writes each entry's bestRect back to its window. Shared
 * state is DeviceWindow.OpenDeviceWindows, the static IsUpdatingLayout flag and each window's
 * InProcessOfManuallySettingValue flag, which together stop a move made here from starting a
 * nested pass. Other members push frame and recording settings to the server, track the global
 * recording state, keep the webcam dictionary in step with the server's enumeration, and read or
 * write registry values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Linq;
using RFServerWrapper;
using Squirrels;
using Microsoft.Win32;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SquirrelsWPFObjects;
using System.Drawing;
using System.Security.Cryptography;
using SquirrelsWPFUpdater;
using SquirrelsWPFControls;
using System.Windows.Media.TextFormatting;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IRFServerWrapperCallback, ISQLicenseValidationCallback
    {
        #region ControlWindow Default Device Window Layout Parsers

        /// <summary>
        /// Lays out every visible device window in one synchronous pass; forceArrange is logged and
        /// passed to ComputeLayouts, which returns its results in each entry's bestRect. All WPF
        /// property reads and writes go through UiThreadDispatcher.Invoke, which blocks until the
        /// UI thread has run the lambda, so locals captured inside are filled in by the next line.
        /// If a tracked window vanishes or is busy being set mid-pass, the pass ends without
        /// computing or applying any layout.
        /// </summary>
        private static void UpdateDeviceWindowLayoutDoLayout(bool forceArrange)
        {
            // With no device windows there is nothing to arrange, so this returns before the flag
            // is raised or anything is measured.
            if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1)
                return;

            Logger.V(TAG, "[UX] [DVCLAYOUT] Updating window layout" + (forceArrange ? " with forced arrangement" : ""));
            // Raised for the whole pass; it is cleared at the end and on each exit taken after the
            // screen loop.
            IsUpdatingLayout = true;

            var windows = new List<RFWinLayoutDevice>();
            var screens = new List<RFWinLayoutScreen>();
            // Taken once and indexed in step with the screens list built below, so screens[i]
            // always describes allScreens[i]; the screen lookup for each device window depends on
            // that pairing.
            var allScreens = System.Windows.Forms.Screen.AllScreens;
            if (allScreens == null)
                return;

            // Zero means the control window was not snapped; the screen loop treats any value of
            // zero or below as no reservation for the control window.
            int mainWindowDirection = 0;
            System.Windows.Forms.Screen controlWindowScreen = null;
            // NaN sentinels let the check after the dispatcher call tell a value that was never
            // read apart from a real coordinate.
            double controlWindowWidth = double.NaN;
            double controlWindowHeight = double.NaN;
            // Subtracted from the height of every screen rectangle, whether or not the control
            // window is on that screen.
            double clientNameBarPopupHeight = 0;

            if (ReflectorSettings.IncludeControlWindowInAutoLayout)
            {
                var controlWindowIsLoadedAndVisible = false;
                // IsLoaded and WindowState belong to the UI thread, so they are read there; a
                // minimized or unloaded control window is left out of the layout entirely.
                UiThreadDispatcher.Invoke(() =>
                {
                    if (MainWindowInstance.IsLoaded &&
                        MainWindowInstance.WindowState != System.Windows.WindowState.Minimized)
                    {
                        controlWindowIsLoadedAndVisible = true;
                    }
                });

                if (controlWindowIsLoadedAndVisible)
                {
                    double controlWindowLeft = double.NaN;
                    double controlWindowTop = double.NaN;
                    System.Drawing.Rectangle? screenWorkingAreaWpfUnits = null;
                    // All geometry is gathered in one dispatcher call so position, size and screen
                    // describe the same moment. The working area is converted to WPF units so it
                    // can be compared with Left, Top and ActualWidth, which are already in those
                    // units.
                    UiThreadDispatcher.Invoke(() =>
                    {
                        controlWindowLeft = MainWindowInstance.Left;
                        controlWindowTop = MainWindowInstance.Top;
                        controlWindowWidth = MainWindowInstance.ActualWidth;
                        controlWindowHeight = MainWindowInstance.ActualHeight;
                        controlWindowScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(MainWindowInstance).Handle);
                        if (controlWindowScreen != null)
                        {
                            screenWorkingAreaWpfUnits = SquirrelsConversion.ConvertWinFormsScreenRectangleToWpfUnitsRectangle(controlWindowScreen.WorkingArea, MainWindowInstance);
                        }
                    });

                    Logger.V(TAG, "[UX] [DVCLAYOUT]  BEFORE ControlWindow");
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      window.Left                         = " + controlWindowLeft.ToString());
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      window.Top                          = " + controlWindowTop.ToString());
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      window.ActualWidth                  = " + controlWindowWidth.ToString());
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      window.ActualHeight                 = " + controlWindowHeight.ToString());

                    // If any value is missing, clearing controlWindowScreen makes the screen loop
                    // give every screen its full area, exactly as if the option were off.
                    if (double.IsNaN(controlWindowLeft) || double.IsNaN(controlWindowTop) || double.IsNaN(controlWindowWidth) || double.IsNaN(controlWindowHeight) || controlWindowScreen == null || screenWorkingAreaWpfUnits == null)
                    {
                        Logger.E(TAG, "[UX] [DVCLAYOUT] Unable to get current control window properties.  Will not adjust its layout.");
                        controlWindowScreen = null;
                    }
                    else
                    {
                        Logger.V(TAG, "[UX] [DVCLAYOUT]      controlWindowScreen.Left            = " + screenWorkingAreaWpfUnits.Value.Left.ToString());
                        Logger.V(TAG, "[UX] [DVCLAYOUT]      controlWindowScreen.Top             = " + screenWorkingAreaWpfUnits.Value.Top.ToString());
                        Logger.V(TAG, "[UX] [DVCLAYOUT]      controlWindowScreen.Right           = " + screenWorkingAreaWpfUnits.Value.Right.ToString());
                        Logger.V(TAG, "[UX] [DVCLAYOUT]      controlWindowScreen.Bottom          = " + screenWorkingAreaWpfUnits.Value.Bottom.ToString());
                        Logger.V(TAG, "[UX] [DVCLAYOUT]      controlWindowScreen.Width           = " + screenWorkingAreaWpfUnits.Value.Width.ToString());
                        Logger.V(TAG, "[UX] [DVCLAYOUT]      controlWindowScreen.Height          = " + screenWorkingAreaWpfUnits.Value.Height.ToString());

                        // True when the working area is taller than it is wide; the control window
                        // is then snapped to the top or bottom edge, otherwise to the left or
                        // right. Example: a 1080 x 1920 working area takes the vertical branch,
                        // and a 1920 x 1080 one takes the horizontal branch.
                        var taskbarIsOnTop = (screenWorkingAreaWpfUnits.Value.Height > screenWorkingAreaWpfUnits.Value.Width);
                        if (taskbarIsOnTop)
                        {
                            // topDiff is the gap above the window and bottomDiff the gap below it.
                            // The window snaps to the nearer edge, and a tie goes to TOP. Example:
                            // area 0..1920, window top 100, height 400 gives topDiff 100 and
                            // bottomDiff 1420, so TOP.
                            var topDiff = Math.Abs(screenWorkingAreaWpfUnits.Value.Top - controlWindowTop);
                            var bottomDiff = Math.Abs(screenWorkingAreaWpfUnits.Value.Bottom - controlWindowTop - controlWindowHeight);

                            Logger.V(TAG, "[UX] [DVCLAYOUT]      diffTop                             = " + topDiff.ToString());
                            Logger.V(TAG, "[UX] [DVCLAYOUT]      diffBottom                          = " + bottomDiff.ToString());

                            if (topDiff > bottomDiff)
                                mainWindowDirection = (int)SquirrelsWPFObjects.FormsAutoLayout.MainWindowDirection.MAIN_WINDOW_DIRECTION_BOTTOM;
                            else
                                mainWindowDirection = (int)SquirrelsWPFObjects.FormsAutoLayout.MainWindowDirection.MAIN_WINDOW_DIRECTION_TOP;
                        }
                        else
                        {
                            // The same nearest-edge rule on the horizontal axis, with a tie going
                            // to LEFT. Example: area 0..1920, window left 1500, width 400 gives
                            // leftDiff 1500 and rightDiff 20, so RIGHT.
                            var leftDiff = Math.Abs(screenWorkingAreaWpfUnits.Value.Left - controlWindowLeft);
                            var rightDiff = Math.Abs(screenWorkingAreaWpfUnits.Value.Right - controlWindowLeft - controlWindowWidth);

                            Logger.V(TAG, "[UX] [DVCLAYOUT]      diffLeft                            = " + leftDiff.ToString());
                            Logger.V(TAG, "[UX] [DVCLAYOUT]      diffRight                           = " + rightDiff.ToString());

                            if (leftDiff > rightDiff)
                                mainWindowDirection = (int)SquirrelsWPFObjects.FormsAutoLayout.MainWindowDirection.MAIN_WINDOW_DIRECTION_RIGHT;
                            else
                                mainWindowDirection = (int)SquirrelsWPFObjects.FormsAutoLayout.MainWindowDirection.MAIN_WINDOW_DIRECTION_LEFT;
                        }

                        Logger.V(TAG, "[UX] [DVCLAYOUT]      mainWindowDirection                 = " + mainWindowDirection.ToString());

                        // Only the coordinate on the snapped axis moves, and the size is kept.
                        // RIGHT and BOTTOM place the far edge 2 units past the working area's
                        // edge. Example: Right 1920 and width 400 give left 1522.
                        switch (mainWindowDirection)
                        {
                            case (int)SquirrelsWPFObjects.FormsAutoLayout.MainWindowDirection.MAIN_WINDOW_DIRECTION_LEFT:
                                controlWindowLeft = screenWorkingAreaWpfUnits.Value.Left;
                                break;
                            case (int)SquirrelsWPFObjects.FormsAutoLayout.MainWindowDirection.MAIN_WINDOW_DIRECTION_TOP:
                                controlWindowTop = screenWorkingAreaWpfUnits.Value.Top;
                                break;
                            case (int)SquirrelsWPFObjects.FormsAutoLayout.MainWindowDirection.MAIN_WINDOW_DIRECTION_RIGHT:
                                controlWindowLeft = (screenWorkingAreaWpfUnits.Value.Right + 2) - controlWindowWidth;
                                break;
                            case (int)SquirrelsWPFObjects.FormsAutoLayout.MainWindowDirection.MAIN_WINDOW_DIRECTION_BOTTOM:
                                controlWindowTop = (screenWorkingAreaWpfUnits.Value.Bottom + 2) - controlWindowHeight;
                                break;
                        }

                        // Carries the unchanged width and height, so applying it only moves the
                        // window.
                        var windowPosition = new SquirrelsWPFObjects.WindowPosition(controlWindowLeft, controlWindowTop, controlWindowWidth, controlWindowHeight);

                        bool applyLocationResult = false;
                        // Raised just before and lowered just after the synchronous Invoke, so it
                        // covers exactly the position change made by ApplyPositionToWindow.
                        MainWindowInstance.InProcessOfManuallySettingValue = true;
                        UiThreadDispatcher.Invoke(() =>
                        {
                            applyLocationResult = windowPosition.ApplyPositionToWindow(MainWindowInstance);
                        });
                        MainWindowInstance.InProcessOfManuallySettingValue = false;

                        // A failed apply is only logged. The direction found above still holds, so
                        // the screen loop reserves space as if the window had moved.
                        if (applyLocationResult == true)
                        {
                            Logger.V(TAG, "[UX] [DVCLAYOUT]  AFTER ControlWindow");
                            Logger.V(TAG, "[UX] [DVCLAYOUT]      window.Left                         = " + controlWindowLeft.ToString());
                            Logger.V(TAG, "[UX] [DVCLAYOUT]      window.Top                          = " + controlWindowTop.ToString());
                        }
                        else
                        {
                            Logger.E(TAG, "[UX] [DVCLAYOUT] Unable to apply layout to control window.");
                        }
                    }
                }
            }

            //  Reflector 4.0 - Account for client name bar popup height
            if (ReflectorSettings.ShowClientName == DeviceWindow.ShowClientNameOptions.Always || ReflectorSettings.ShowClientName == DeviceWindow.ShowClientNameOptions.OnHover)
            {
                // The name bar options tested here reserve 35 units below every window area; any
                // other option leaves the reservation at 0.
                Logger.V(TAG, "[UX] [DVCLAYOUT]  Reserving client name bar popup height: " + 35d.ToString());
                clientNameBarPopupHeight = 35d;
            }

            //  Reflector 4.0 - Pass complete screen bounds and working areas and let SquirrelsWPFObjects do the math!
            for (int index = 0; index < System.Windows.Forms.Screen.AllScreens.Length; index++)
            {
                RFWinLayoutScreen layoutScreen = new RFWinLayoutScreen();
                System.Drawing.Rectangle screenFrame = MainWindowInstance.IsFullScreen ? allScreens[index].Bounds : allScreens[index].WorkingArea;

                // A temporary HwndSource is created one pixel inside the screen's top-left corner,
                // so its transform is taken from a point inside that monitor rather than on an
                // edge it shares with a neighbour.
                HwndSourceParameters parameters = new HwndSourceParameters();
                parameters.SetPosition(screenFrame.X + 1, screenFrame.Y + 1);
                HwndSource source = null;
                System.Windows.Point topLeft = new System.Windows.Point(0, 0);
                System.Windows.Point widthHeight = new System.Windows.Point(0, 0);

                UiThreadDispatcher.Invoke(() =>
                {
                    source = new HwndSource(parameters);

                    // Screen layout in WPF device units is not horizontally aligned with layout in regular pixels coordinates. 
                    // However following data transformation with WPF source.CompositionTarget fix the problem with coordinates.

                    topLeft = source.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(screenFrame.X, screenFrame.Y));
                    // TransformFromDevice turns device pixels into WPF units. Width and height are
                    // passed as a point so they get the same scaling. Example: at 150% scaling,
                    // 2880 x 1620 pixels become 1920 x 1080 units.
                    widthHeight = source.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(screenFrame.Width, screenFrame.Height));
                    // Only the transform was needed, so the source is released straight away on
                    // the UI thread that created it.
                    source.Dispose();
                });

                // A screen gets its full area, minus only the name bar, when there is no snapped
                // control window, the control window is on another monitor, or no direction was
                // chosen.
                if (controlWindowScreen == null || allScreens[index].Equals(controlWindowScreen) == false || mainWindowDirection <= 0)
                {
                    //  No control window or screens don't match or auto main window layout not enabled
                    layoutScreen.rect.x = topLeft.X;
                    layoutScreen.rect.y = topLeft.Y;
                    layoutScreen.rect.width = widthHeight.X;
                    layoutScreen.rect.height = widthHeight.Y - clientNameBarPopupHeight;
                }
                else
                {
                    switch (mainWindowDirection)
                    {
                        // LEFT: the usable area starts after the control window and narrows by its
                        // width. Example: screen x 0, width 1920, control width 400 gives x 400
                        // and width 1520.
                        case (int)SquirrelsWPFObjects.FormsAutoLayout.MainWindowDirection.MAIN_WINDOW_DIRECTION_LEFT:
                            layoutScreen.rect.x = topLeft.X + controlWindowWidth;
                            layoutScreen.rect.y = topLeft.Y;
                            layoutScreen.rect.width = widthHeight.X - controlWindowWidth;
                            layoutScreen.rect.height = widthHeight.Y - clientNameBarPopupHeight;
                            break;
                        // TOP: the area starts below the control window, and its height loses both
                        // the control window and the name bar reservation. Example: height 1080,
                        // control height 200, name bar 35 gives y 200 and height 845.
                        case (int)SquirrelsWPFObjects.FormsAutoLayout.MainWindowDirection.MAIN_WINDOW_DIRECTION_TOP:
                            layoutScreen.rect.x = topLeft.X;
                            layoutScreen.rect.y = topLeft.Y + controlWindowHeight;
                            layoutScreen.rect.width = widthHeight.X;
                            layoutScreen.rect.height = widthHeight.Y - controlWindowHeight - clientNameBarPopupHeight;
                            break;
                        // RIGHT and BOTTOM keep the origin and only shrink the width or height,
                        // since the control window sits at the far edge.
                        case (int)SquirrelsWPFObjects.FormsAutoLayout.MainWindowDirection.MAIN_WINDOW_DIRECTION_RIGHT:
                            layoutScreen.rect.x = topLeft.X;
                            layoutScreen.rect.y = topLeft.Y;
                            layoutScreen.rect.width = widthHeight.X - controlWindowWidth;
                            layoutScreen.rect.height = widthHeight.Y - clientNameBarPopupHeight;
                            break;
                        case (int)SquirrelsWPFObjects.FormsAutoLayout.MainWindowDirection.MAIN_WINDOW_DIRECTION_BOTTOM:
                            layoutScreen.rect.x = topLeft.X;
                            layoutScreen.rect.y = topLeft.Y;
                            layoutScreen.rect.width = widthHeight.X;
                            layoutScreen.rect.height = widthHeight.Y - controlWindowHeight - clientNameBarPopupHeight;
                            break;
                    }
                }

                screens.Add(layoutScreen);

                Logger.V(TAG, "[UX] [DVCLAYOUT]  Screen " + index.ToString());
                Logger.V(TAG, "[UX] [DVCLAYOUT]      screen.x                    = " + layoutScreen.rect.x.ToString());
                Logger.V(TAG, "[UX] [DVCLAYOUT]      screen.y                    = " + layoutScreen.rect.y.ToString());
                Logger.V(TAG, "[UX] [DVCLAYOUT]      screen.width                = " + layoutScreen.rect.width.ToString());
                Logger.V(TAG, "[UX] [DVCLAYOUT]      screen.height               = " + layoutScreen.rect.height.ToString());
            }

            // Checked again because windows may have closed while the screens were measured; this
            // exit clears the flag.
            if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1)
            {
                Logger.V(TAG, "[UX] [DVCLAYOUT] Not updating window layout.  No open device windows.");
                IsUpdatingLayout = false;
                return;
            }

            // A snapshot of the keys lets the dictionary change during the loop; each key is
            // looked up again before use.
            var contexts = DeviceWindow.OpenDeviceWindows.Keys.ToList();
            for (int index = 0; index < contexts.Count; index++)
            {
                // If any window disappeared, the whole pass ends here, so the engine never
                // receives a partial list.
                if (!DeviceWindow.OpenDeviceWindows.ContainsKey(contexts[index]))
                {
                    IsUpdatingLayout = false;
                    return;     //  We're done if it's not there
                }

                var window = DeviceWindow.OpenDeviceWindows[contexts[index]];
                // Hidden clients and audio-only clients are not given to the engine and keep their
                // current placement.
                if (window.Device.ClientIsVisibleAndIsNotStreamingAudioOnly)
                {
                    // A window that is being set by code right now ends the whole pass, so a
                    // resize made by the apply loop below cannot start a nested layout.
                    if (window.InProcessOfManuallySettingValue)
                    {
                        IsUpdatingLayout = false;
                        return;     //  Prevent recursion
                    }

                    RFWinLayoutDevice layoutWin = new RFWinLayoutDevice();
                    layoutWin.context = contexts[index];

                    // Current placement is read on the UI thread and becomes currentRect.
                    // desiredRect starts at the origin and carries only the wanted size.
                    double left = double.NaN, top = double.NaN, width = double.NaN, height = double.NaN;
                    UiThreadDispatcher.Invoke(() =>
                    {
                        left = window.Left;
                        top = window.Top;
                        width = window.ActualWidth;
                        height = window.ActualHeight;
                    });

                    Logger.V(TAG, "[UX] [DVCLAYOUT]  BEFORE " + index.ToString());
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      window.Left                         = " + left.ToString());
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      window.Top                          = " + top.ToString());
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      window.ActualWidth                  = " + width.ToString());
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      window.ActualHeight                 = " + height.ToString());
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      window.IsFrameShown                 = " + window.IsFrameShown.ToString());
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      window.SelectedDeviceFrame          = " + (window.SelectedDeviceFrame == null ? "[null]" : window.SelectedDeviceFrame.ToString()));
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      window scale mode                   = " + window.SelectedDeviceScaling.Scaling.ToString());
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      window.BoundingSize                 = " + window.BoundingSize.ToString());

                    layoutWin.currentRect.x = left;
                    layoutWin.currentRect.y = top;
                    layoutWin.currentRect.width = width;
                    layoutWin.currentRect.height = height;
                    layoutWin.desiredRect.x = 0;
                    layoutWin.desiredRect.y = 0;

                    //  Build frame/no frame extend values
                    double desiredRectWidth = window.Device.ClientCurrentWidth;
                    double desiredRectHeight = window.Device.ClientCurrentHeight;
                    // With a frame shown, the client height is divided by the frame image's extent
                    // minus its insets and the result is added to the height. Landscape uses width
                    // and horizontal insets, portrait uses height and vertical insets. Width is
                    // then rebuilt from AspectRatio so both dimensions stay in proportion.
                    if (window.IsFrameShown && window.SelectedDeviceFrame != null)
                    {
                        if (window.IsOrientationLandscape)
                        {
                            desiredRectHeight += window.Device.ClientCurrentHeight / (window.SelectedDeviceFrame.FrameImageSource.Width - window.SelectedDeviceFrame.InsetMarginsTotalWidth);
                        }
                        else
                        {
                            desiredRectHeight += window.Device.ClientCurrentHeight / (window.SelectedDeviceFrame.FrameImageSource.Height - window.SelectedDeviceFrame.InsetMarginsTotalHeight);
                        }

                        desiredRectWidth = window.AspectRatio * desiredRectHeight;
                    }

                    Logger.V(TAG, "[UX] [DVCLAYOUT]      desiredRect.width                   = " + desiredRectWidth.ToString() + " (before boundingsize)");
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      desiredRect.height                  = " + desiredRectHeight.ToString() + " (before boundingsize)");

                    // A positive BoundingSize scales the rectangle so its larger side equals
                    // BoundingSize and keeps the ratio. Example: 1080 x 1920 with BoundingSize 960
                    // gives factor 0.5, so 540 x 960. Zero or less keeps the natural size.
                    if (window.BoundingSize > 0)
                    {
                        var greaterDimension = Math.Max(desiredRectHeight, desiredRectWidth);
                        var boundingFactor = window.BoundingSize / greaterDimension;
                        desiredRectHeight *= boundingFactor;
                        desiredRectWidth *= boundingFactor;
                    }

                    layoutWin.desiredRect.height = desiredRectHeight;
                    layoutWin.desiredRect.width = desiredRectWidth;

                    Logger.V(TAG, "[UX] [DVCLAYOUT]      desiredRect.width                   = " + layoutWin.desiredRect.width.ToString());
                    Logger.V(TAG, "[UX] [DVCLAYOUT]      desiredRect.height                  = " + layoutWin.desiredRect.height.ToString());

                    // bestRect is seeded with the current placement and read back as the engine's
                    // result after ComputeLayouts.
                    layoutWin.bestRect = layoutWin.currentRect;
                    // Emphasized devices are weighted 2 and others 1. The window's scaling mode is
                    // passed through, and fixedScale is always 1 here.
                    layoutWin.emphasizeFactor = window.Device.IsDeviceEmphasized ? 2 : 1;
                    layoutWin.scaleMode = window.SelectedDeviceScaling.Scaling;
                    layoutWin.fixedScale = 1;

                    // Screen.FromHandle returns the monitor that holds the largest part of the
                    // window.
                    System.Windows.Forms.Screen windowScreen = null;
                    UiThreadDispatcher.Invoke(() =>
                    {
                        windowScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
                    });

                    layoutWin.screen = null;
                    // The matching screen rectangle is found by index through the paired lists. If
                    // nothing matches, screen stays null.
                    for (int j = 0; j < screens.Count; j++)
                    {
                        if (allScreens[j].Equals(windowScreen))
                        {
                            layoutWin.screen = screens[j];
                            break;
                        }
                    }

                    windows.Add(layoutWin);
                }
            }
            // This runs only after every visible window was described without an early exit.
            // Results come back in each entry's bestRect.
            ServerWrapper.ComputeLayouts(windows, screens, forceArrange);

            // Each window is looked up again by its context, because the dictionary or a window's
            // visibility may have changed while the engine ran. Missing or no longer visible
            // windows are skipped.
            for (int index = 0; index < windows.Count; index++)
            {
                DeviceWindow window = null;
                if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.ContainsKey(windows[index].context))
                {
                    window = DeviceWindow.OpenDeviceWindows[windows[index].context];
                }
                if (window != null && window.Device.ClientIsVisible)
                {
                    try
                    {
                        var left = windows[index].bestRect.x;
                        var top = windows[index].bestRect.y;
                        var width = windows[index].bestRect.width;
                        var height = windows[index].bestRect.height;
                        // Raised around the setters so the check in the collection loop sees it if
                        // this move or resize starts another pass before it completes.
                        window.InProcessOfManuallySettingValue = true;
                        UiThreadDispatcher.Invoke(() =>
                        {
                            // The name bar state is refreshed before moving. UpdateLayout forces
                            // measure and arrange now, so UpdateMinMaxSizes sees the new size
                            // rather than the old one.
                            window.RefreshClientNameBarVisibility(false, true);

                            window.Left = left;
                            window.Top = top;
                            window.Width = width;
                            window.Height = height;
                            window.UpdateLayout();

                            window.UpdateMinMaxSizes(false);
                        });
                        window.InProcessOfManuallySettingValue = false;

                        Logger.V(TAG, "[UX] [DVCLAYOUT]  AFTER " + index.ToString());
                        Logger.V(TAG, "[UX] [DVCLAYOUT]      window.Left                         = " + left.ToString());
                        Logger.V(TAG, "[UX] [DVCLAYOUT]      window.Top                          = " + top.ToString());
                        Logger.V(TAG, "[UX] [DVCLAYOUT]      window.Width                        = " + width.ToString());
                        Logger.V(TAG, "[UX] [DVCLAYOUT]      window.Height                       = " + height.ToString());
                    }
                    catch (Exception ex)
                    {
                        // On failure the flag is lowered and the error logged. The loop still runs
                        // the fade-in and header steps for this window and goes on to the next
                        // one.
                        window.InProcessOfManuallySettingValue = false;
                        Logger.E(TAG, "[UX] [DVCLAYOUT] Exception while updating device window " + index.ToString() + " with layout engine: " + ex.Message);
                    }

                    // A window hidden during the update is faded in after its first placement, and
                    // the flag is cleared so the fade runs only once.
                    if (window.IsHiddenForUiUpdate)
                    {
                        UiThreadDispatcher.Invoke(() =>
                        {
                            window.FadeIn();
                        });
                        window.IsHiddenForUiUpdate = false;
                    }

                    //  Reflector 3.1 - Calculate proper thickness when this window is resizing
                    window.UpdateHeaderPositionAsync();
                    // Set after the placement attempt even if setting the window's bounds threw.
                    window.HasBeenLaidOutInitially = true;

                    // In Always mode the name bar is shown again once the window has its new size.
                    if (ReflectorSettings.ShowClientName == DeviceWindow.ShowClientNameOptions.Always)
                    {
                        window.RefreshClientNameBarVisibility(true);
                    }
                }
            }
            IsUpdatingLayout = false;
        }

        /// <summary>
        /// Builds a label of the form "type name[ ratio]: colour name", or "No Frame" when no frame
        /// is shown or the device type is DeviceTypeNone, and sends it for clientIndex. A shown
        /// frame with a null Frame object is labelled with the Unknown colour.
        /// </summary>
        internal static void UpdateServerWithSelectedFrame(Device device, int clientIndex)
        {
            var selectedFrameText = "No Frame";
            if (device.IsFrameShown)
            {
                var frameColorValue = device.Frame != null ? device.Frame.FrameColor : DeviceFrame.FrameColors.Unknown;
                var deviceType = Device.GetDeviceTypeWithClientDeviceType(device.ClientConnectionDeviceType);
                var castRatioText = "";
                if (Device.IsCastDeviceType(deviceType))
                {
                    // Only cast device types get a ratio, and the ratio is added with a leading
                    // space only when its string is non-empty.
                    var castRatioString = Device.GetCastRatioString(Device.GetCastDeviceRatioByClientDeviceType(device.ClientConnectionDeviceType));
                    if (castRatioString != null && castRatioString.Length > 0)
                    {
                        castRatioText = " " + castRatioString;
                    }
                }

                selectedFrameText = deviceType != Device.DeviceTypes.DeviceTypeNone ? Device.GetDeviceTypeName(deviceType, false) + castRatioText + ": " + DeviceFrame.GetFrameColorName(frameColorValue) : "No Frame";
            }

            // The same text is sent to the server and stored in the server wrapper's frame
            // dictionary under the same client index.
            ServerWrapper.SendClientFrameSelected(selectedFrameText, clientIndex);
            ServerWrapper.AddFrameToFrameDictionary(clientIndex, selectedFrameText);
        }

        /// <summary>
        /// Sends the recording size, frame rate and background colour to the server. When both size
        /// arguments are non-null they are used as given for every resolution setting, Automatic
        /// included. If either is null, the preset size for ReflectorSettings.RecordingResolution
        /// is used. Convert.ToInt32 accepts boxed numbers or numeric strings and throws on other
        /// values.
        /// </summary>
        internal static void UpdateServerWithRecordingSettings(Object widthValue, Object heightValue)
        {
            //  Don't pass arbitrary size to server in Automatic mode
            var width = 0;
            var height = 0;
            // Stays 0 if the frame-rate setting matches no case below.
            var recordingFrameRate = (float)0;

            bool usePresetResolution = false;
            if (widthValue != null && heightValue != null)
            {
                width = Convert.ToInt32(widthValue);
                height = Convert.ToInt32(heightValue);
                usePresetResolution = false;
            }
            else
            {
                usePresetResolution = true;
            }

            // Preset sizes apply only when no explicit size was given. A resolution value with no
            // case here leaves the size at 0 x 0.
            switch (ReflectorSettings.RecordingResolution)
            {
                case ReflectorSettings.RFRecordingResolution.RFRecordingFourEightyP:
                    if (usePresetResolution == true)
                    {
                        width = 640;
                        height = 480;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingSevenTwentyP:
                    if (usePresetResolution == true)
                    {
                        width = 1280;
                        height = 720;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingTenEightyP:
                    if (usePresetResolution == true)
                    {
                        width = 1920;
                        height = 1080;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingFourK:
                    if (usePresetResolution == true)
                    {
                        width = 3840;
                        height = 2160;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone4s:
                    if (usePresetResolution == true)
                    {
                        width = 640;
                        height = 960;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone5:
                    if (usePresetResolution == true)
                    {
                        width = 640;
                        height = 1136;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone6:
                    if (usePresetResolution == true)
                    {
                        width = 750;
                        height = 1334;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone6Plus:
                    if (usePresetResolution == true)
                    {
                        width = 1080;
                        height = 1920;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone11:
                    if (usePresetResolution == true)
                    {
                        width = 828;
                        height = 1792;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone11Pro:
                    if (usePresetResolution == true)
                    {
                        width = 1125;
                        height = 2436;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone11ProMax:
                    if (usePresetResolution == true)
                    {
                        width = 1242;
                        height = 2688;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone12Pro:
                    if (usePresetResolution == true)
                    {
                        width = 1170;
                        height = 2532;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone12ProMax:
                    if (usePresetResolution == true)
                    {
                        width = 1284;
                        height = 2778;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingiPad:
                    if (usePresetResolution == true)
                    {
                        width = 900;
                        height = 1200;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingiPadAir:
                    if (usePresetResolution == true)
                    {
                        width = 2360;
                        height = 1640;
                    }
                    break;
                case ReflectorSettings.RFRecordingResolution.RFRecordingiPadPro:
                    if (usePresetResolution == true)
                    {
                        width = 2732;
                        height = 2048;
                    }
                    break;
                // Automatic deliberately sends 0 x 0 instead of a concrete size.
                case ReflectorSettings.RFRecordingResolution.RFRecordingAutomatic:
                    if (usePresetResolution == true)
                    {
                        width = 0;
                        height = 0;
                    }
                    break;
            }
            // Maps the frame-rate setting to a number. 29.97 is stored as a float, so it goes to
            // the server only as accurately as a float holds it.
            switch (ReflectorSettings.RecordingFrameRate)
            {
                case ReflectorSettings.RFRecordingFrameRate.RFRecordingFifteenFramesPerSecond:
                    recordingFrameRate = 15;
                    break;
                case ReflectorSettings.RFRecordingFrameRate.RFRecordingThirtyFramesPerSecond:
                    recordingFrameRate = 30;
                    break;
                case ReflectorSettings.RFRecordingFrameRate.RFRecordingSixtyFramesPerSecond:
                    recordingFrameRate = 60;
                    break;
                case ReflectorSettings.RFRecordingFrameRate.RFRecordingTwentyFourFramesPerSecond:
                    recordingFrameRate = 24;
                    break;
                case ReflectorSettings.RFRecordingFrameRate.RFRecordingTwentyNinePointNineSevenFramesPerSecond:
                    recordingFrameRate = 29.97f;
                    break;
            }

            // ColorConverter accepts colour names or hex strings and throws if the setting cannot
            // be parsed. Only the red, green and blue parts are sent, so alpha is dropped.
            var backgroundColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ReflectorSettings.RecordingBackground);
            Logger.V(TAG, "[UX] [MNWND] Setting recording width x height: " + width + " x " + height);
            Logger.V(TAG, "[UX] [MNWND] Setting recording fps: " + recordingFrameRate);
            // The resolution setting is passed as its integer value next to the resolved width and
            // height, and mode and quality are each passed in two argument positions.
            ServerWrapper.SetRecordingProperties((int)ReflectorSettings.RecordingMode, (int)ReflectorSettings.RecordingQuality, width, height, recordingFrameRate, (int)ReflectorSettings.RecordingResolution, (int)ReflectorSettings.RecordingMode, (int)ReflectorSettings.RecordingQuality);
            ServerWrapper.SetRecordingBackgroundColor(backgroundColor.R, backgroundColor.G, backgroundColor.B);
        }

        /// <summary>
        /// The global state is recording if any open device window is recording. The button text
        /// changes only when that state flips, so repeated calls with no change do nothing. It sets
        /// a control directly, so it has to run on the UI thread.
        /// </summary>
        private static void UpdateRecordingState()
        {
            //  Update state
            var isRecording = false;
            foreach (var eachWindow in DeviceWindow.OpenDeviceWindows.Values)
            {
                if (eachWindow.Device.IsRecording)
                {
                    isRecording = true;
                    break;
                }
            }
            if (IsRecording == isRecording)
                return;

            IsRecording = isRecording;

            //  Update UI
            if (IsRecording)
            {
                MainWindowInstance.RecordButtonTextBlock.Text = "Stop";
            }
            else
            {
                MainWindowInstance.RecordButtonTextBlock.Text = "Record All";
            }
        }

        /// <summary>
        /// Brings the WebcamDevices dictionary into step with the server's list and updates the
        /// webcam buttons. It sets controls directly, so it has to run on the UI thread, as the
        /// device-change callback arranges.
        /// </summary>
        internal static void UpdateWebcamDevices()
        {
            // One timestamp marks this refresh. Every device seen now gets exactly this value, and
            // any entry whose LastUpdated differs was not reported and is removed.
            DateTime now = System.DateTime.Now;
            List<RFWinWebcamDevice> enumeratedDevices = ServerWrapper.GetWebcamDevices();
            if (enumeratedDevices != null && enumeratedDevices.Count > 0)
            {
                foreach (RFWinWebcamDevice eachDevice in enumeratedDevices)
                {
                    // New ids are added. Known ids keep their existing object and only have name,
                    // bus and timestamp updated, so references held elsewhere stay valid. A
                    // duplicate id in the list just updates the same entry twice.
                    if (!WebcamDevices.ContainsKey(eachDevice.Id))
                    {
                        eachDevice.LastUpdated = now;
                        WebcamDevices.Add(eachDevice.Id, eachDevice);
                    }
                    else
                    {
                        RFWinWebcamDevice existingDevice = WebcamDevices[eachDevice.Id];
                        existingDevice.Name = eachDevice.Name;
                        existingDevice.Bus = eachDevice.Bus;
                        existingDevice.LastUpdated = now;
                    }
                }

                // Stale entries are collected first and removed afterwards, because removing from
                // a dictionary while enumerating its Values throws.
                var invalidKeys = new List<RFWinWebcamDevice>();
                foreach (RFWinWebcamDevice eachTrackedDevice in WebcamDevices.Values)
                {
                    if (eachTrackedDevice.LastUpdated != now)
                    {
                        invalidKeys.Add(eachTrackedDevice);
                    }
                }
                if (invalidKeys.Count > 0)
                {
                    foreach (RFWinWebcamDevice deviceToRemove in invalidKeys)
                    {
                        WebcamDevices.Remove(deviceToRemove.Id);
                    }
                }

                if (enumeratedDevices != null)
                {
                    // The selection button is hidden when exactly one webcam exists and shown when
                    // there are several. The webcam button is enabled in both cases.
                    if (enumeratedDevices.Count == 1)     //  Only one webcam
                    {
                        MainWindowInstance.WebcamSelectionButton.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        MainWindowInstance.WebcamSelectionButton.Visibility = Visibility.Visible;
                    }
                    MainWindowInstance.WebcamButton.IsEnabled = true;
                }
                MainWindowInstance.WebcamButton.ToolTip = "Enable webcam";

                return;
            }
            else
            {
                // A null or empty list clears the whole dictionary, hides the selection button and
                // disables the webcam button.
                Logger.I(TAG, "No webcam devices");
                WebcamDevices.Clear();
                MainWindowInstance.WebcamSelectionButton.Visibility = Visibility.Hidden;
                MainWindowInstance.WebcamButton.IsEnabled = false;
                MainWindowInstance.WebcamButton.ToolTip = "No webcam detected";
            }
        }

        #endregion

        #region MainWindow Class Overrides

        #region Initializations

        /// <summary>
        /// Returns true only when the HKLM value exists, is stored as a 32-bit integer and equals
        /// 1. A missing key, missing value, value of another type, or any exception while reading
        /// gives false. The key is closed as soon as the value is read.
        /// </summary>
        public bool IsMiracastProjectToEnabled()
        {
            bool miracastPlayToEnabled = false;

            try
            {
                RegistryKey miracastPlayToKey = Registry.LocalMachine.OpenSubKey(MiracastPlayToReceiverKey);
                object regValue = null;
                if (miracastPlayToKey != null)
                {
                    regValue = miracastPlayToKey.GetValue(MiracastPlayToReceiverAutoEnabledValue);
                    miracastPlayToKey.Close();
                }

                if (regValue != null && regValue is Int32)
                {
                    miracastPlayToEnabled = (Int32)regValue == 1;
                }
            }
            catch (Exception ex)
            {
                Logger.E(TAG, "Failed to read Miracast Project To settings: " + ex);
            }

            return miracastPlayToEnabled;
        }

        #endregion

        #region IRFServerWrapperCallback Interface Overrides

        /// <summary>
        /// Returns every value under keyPath as name to string, with each value turned into text
        /// through ToString. Only the two root names tested here are recognised, compared
        /// case-sensitively; any other root gives an empty dictionary, as does a missing key.
        /// </summary>
        public Dictionary<String, String> RFServerWrapperGetRegistry(String rootKey, String keyPath)
        {
            Dictionary<String, String> result = new Dictionary<string, string>();
            if (rootKey.Equals(@"HKEY_LOCAL_MACHINE"))
            {
                //  All of this is done to maintain compatibility with Native code consumption
                Dictionary<String, Object> registryValues = SquirrelsWindowsRegistry.GetAllValues(RegistryRootKeys.HKEY_LOCAL_MACHINE, keyPath);
                if (registryValues != null)
                {
                    foreach (String eachValueName in registryValues.Keys)
                    {
                        Object eachValue = registryValues[eachValueName];
                        result.Add(eachValueName, eachValue.ToString());
                    }
                }
            }
            if (rootKey.Equals(@"HKEY_CURRENT_USER"))
            {
                //  All of this is done to maintain compatibility with Native code consumption
                Dictionary<String, Object> registryValues = SquirrelsWindowsRegistry.GetAllValues(RegistryRootKeys.HKEY_CURRENT_USER, keyPath);
                if (registryValues != null)
                {
                    foreach (String eachValueName in registryValues.Keys)
                    {
                        Object eachValue = registryValues[eachValueName];
                        result.Add(eachValueName, eachValue.ToString());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes one REG_DWORD value and returns 1 on success. It returns 0 for any other value
        /// type, an unrecognised root, or a failed write.
        /// </summary>
        public int RFServerWrapperSetRegistry(String rootKey, String keyPath, String valueType, String valueName, Byte[] valueArray)
        {
            int result = 0;
            if (rootKey.Equals(@"HKEY_LOCAL_MACHINE") && valueType.Equals(@"REG_DWORD"))
            {
                // BitConverter reads the first four bytes in the machine's byte order, which is
                // little-endian on x86 and x64. An array shorter than four bytes throws.
                var intValue = BitConverter.ToInt32(valueArray, 0);
                if (SquirrelsWindowsRegistry.Write(RegistryRootKeys.HKEY_LOCAL_MACHINE, keyPath, valueName, intValue, Microsoft.Win32.RegistryValueKind.DWord) == true)      //  Reg.DWord
                {
                    result = 1;
                }
            }
            if (rootKey.Equals(@"HKEY_CURRENT_USER") && valueType.Equals(@"REG_DWORD"))
            {
                var intValue = BitConverter.ToInt32(valueArray, 0);
                if (SquirrelsWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, keyPath, valueName, intValue, Microsoft.Win32.RegistryValueKind.DWord) == true)      //  Reg.DWord
                {
                    result = 1;
                }
            }

            return result;
        }

        public void RFServerWrapperHasVoiceRating(int voiceRating)
        {
            // Posted asynchronously at DataBind priority, so the server thread does not wait.
            // Every open device window gets the same rating.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => 
            {
                if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count() > 0)
                {
                    foreach (DeviceWindow eachWindow in DeviceWindow.OpenDeviceWindows.Values)
                    {
                        eachWindow.SetVolumeLevel(voiceRating, 15d);
                    }
                }
            }));
        }

        public void RFServerWrapperAudioInputDeviceUpdated()
        {
            // Unlike the other callbacks, this uses a synchronous Invoke on this window's
            // dispatcher, so the calling thread waits until the audio input list has been
            // refreshed.
            this.Dispatcher.Invoke(new Action(() =>
            {                
               UpdateAudioInputDevices();
            }));
        }

        public void RFServerWrapperSystemDeviceStateChanged()
        {
            // The webcam refresh is posted to the UI thread because UpdateWebcamDevices sets
            // button properties directly.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                UpdateWebcamDevices();
            }));
        }
        #endregion

        #endregion
    }
}
