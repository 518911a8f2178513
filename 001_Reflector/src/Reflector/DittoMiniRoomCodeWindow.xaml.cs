/*
 * Shows a small draggable window holding a room code, sizes it to fit that code, and keeps it on a
 * monitor. Setting RoomCode or loading the window restores the position saved in the key/value
 * store; if no saved position can be applied, the window goes to the top-right corner of the
 * screen under its current position. Drags are snapped back inside a monitor's working area. A
 * position tracker started in the constructor and stopped on closing calls SaveWindowPosition,
 * which stores Left, Top, Width and Height as one comma-separated string.
 */
using SquirrelsWPFObjects;
using Squirrels;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Threading;
using System;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Input;

namespace Reflector {
  /// <summary>
  /// Interaction logic for DittoMiniRoomCodeWindow.xaml
  /// </summary>
  public partial class DittoMiniRoomCodeWindow : Window {

    private const String TAG = "RoomCodeMini";

    /// <summary>
    /// Set only by a left press that does not start on a Button, and cleared on mouse up;
    /// MainGrid_MouseMove drags only while it is set.
    /// </summary>
    private bool                    IsMouseDown                                 = false;

    private String                    _RoomCode;
    /// <summary>
    /// Last monitor matched by UpdateCurrentScreen or WindowIsVisibleOnScreens; it stays null until
    /// one matches, and the default-position and clamping code then does nothing.
    /// </summary>
    private System.Windows.Forms.Screen _CurrentScreen;

    public String RoomCode {
      set {
        _RoomCode = value;
        RoomCodeText.Text = _RoomCode;
        UpdateRoomCodeWindowSizing();
      }

      get {
        return _RoomCode;
      }
    }

    internal System.Windows.Forms.Screen CurrentScreen {
      get {
        return _CurrentScreen;
      }
    }

    public DittoMiniRoomCodeWindow() {
      InitializeComponent();
      // TrackSize is turned off because the width is computed from the content by
      // UpdateRoomCodeWindowSizing, not restored.
      SquirrelsWPFWindowPositionTracker.BeginTrackingWindowPosition(this, SaveWindowPosition).TrackSize = false;
    }

    private void UpdateRoomCodeWindowSizing() {
      // The 1920x400 bound caps how much space the grid may request.
      Size size = new Size();
      size.Width = 1920;
      size.Height = 400;
      MainGrid.Measure(size);
      Logger.I(TAG, "Measure: {" + MainGrid.DesiredSize.Width + ", " + MainGrid.DesiredSize.Height + "}");
      Logger.I(TAG, "UpdateRoomCodeWindowSizing()");
      // Width is the grid's measured width plus room for two close buttons and 10 DIPs; a 300-wide
      // grid with a 24-wide button gives 300 + 48 + 10 = 358.
      this.Width          = MainGrid.DesiredSize.Width + CloseButton.DesiredSize.Width * 2 + 10;
      // Re-placing the window after a width change keeps the default right-edge alignment
      // accurate.
      LoadSavedWindowPosition();
    }


    private void SetDefaultWindowPosition() {
      UpdateCurrentScreen();
      if (_CurrentScreen == null)
        return;
      System.Drawing.Rectangle workingArea = CurrentScreen.WorkingArea;
      HwndSourceParameters sourceParams = new HwndSourceParameters();
      // A temporary HwndSource created just inside this monitor supplies that monitor's
      // device-to-DIP transform, so pixel coordinates can be compared with WPF's Left and Top.
      sourceParams.SetPosition(workingArea.X + 1, workingArea.Y + 1);
      using (HwndSource src = new HwndSource(sourceParams))
      {
        Point workingAreaPosition = new Point(0, 0);
        Point workingAreaSize = new Point(0, 0);
        workingAreaPosition = src.CompositionTarget.TransformFromDevice.Transform(new Point(workingArea.X, workingArea.Y));
        workingAreaSize = src.CompositionTarget.TransformFromDevice.Transform(new Point(workingArea.Width, workingArea.Height));
        double x = workingAreaPosition.X;
        double y = workingAreaPosition.Y;
        // Places the window at the top-right: if the transform halves values, a 3840-pixel-wide
        // area at 0 becomes 1920 DIPs, and a 358-wide window gets Left 1562, Top at the area's
        // top.
        x = workingAreaPosition.X + workingAreaSize.X - Width;
        y = workingAreaPosition.Y;
        Left = x;
        Top = y;
      }
    }


    private void UpdateCurrentScreen() {
      foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens.ToList()) {
        System.Drawing.Rectangle workingArea = screen.WorkingArea;
        HwndSourceParameters sourceParams = new HwndSourceParameters();
        sourceParams.SetPosition(workingArea.X + 1, workingArea.Y + 1);
        HwndSource src = new HwndSource(sourceParams);
        Point workingAreaPosition = new Point(0, 0);
        Point workingAreaSize = new Point(0, 0);
        workingAreaPosition = src.CompositionTarget.TransformFromDevice.Transform(new Point(workingArea.X, workingArea.Y));
        workingAreaSize = src.CompositionTarget.TransformFromDevice.Transform(new Point(workingArea.Width, workingArea.Height));
        src.Dispose();
        // The first monitor whose DIP working area contains the window's top-left corner wins; if
        // none does, _CurrentScreen keeps its previous value.
        if ((Left >= workingAreaPosition.X) && (Left < (workingAreaPosition.X + workingAreaSize.X)) && (Top >= workingAreaPosition.Y) && (Top < (workingAreaPosition.Y + workingAreaSize.Y))) {
          _CurrentScreen = screen;
          return;
        }
      }
    }


    private bool WindowIsVisibleOnScreens(Point pt) {
      bool success = false;
      foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens.ToList()) {
        System.Drawing.Rectangle workingArea = screen.WorkingArea;
        HwndSourceParameters sourceParams = new HwndSourceParameters();
        sourceParams.SetPosition(workingArea.X + 1, workingArea.Y + 1);
        HwndSource src = new HwndSource(sourceParams);
        Point workingAreaPosition = new Point(0, 0);
        Point workingAreaSize = new Point(0, 0);
        workingAreaPosition = src.CompositionTarget.TransformFromDevice.Transform(new Point(workingArea.X, workingArea.Y));
        workingAreaSize = src.CompositionTarget.TransformFromDevice.Transform(new Point(workingArea.Width, workingArea.Height));
        src.Dispose();
        // A full fit makes the result true; the loop continues, so a later matching monitor can
        // still overwrite _CurrentScreen.
        if ((pt.X >= workingAreaPosition.X) && (pt.Y >= workingAreaPosition.Y)
          && ((pt.X + Width) <= (workingAreaPosition.X + workingAreaSize.X)) && ((pt.Y + Height) <= (workingAreaPosition.Y + workingAreaSize.Y))) {
          _CurrentScreen = screen;
          success = true;
          continue;
        }
        // A monitor containing only the top-left point updates _CurrentScreen without counting as
        // visible, which gives GetClosestVisibleWindowPosition a monitor to clamp against.
        if ((pt.X >= workingAreaPosition.X) && (pt.Y >= workingAreaPosition.Y)
          && (pt.X <= (workingAreaPosition.X + workingAreaSize.X)) && (pt.Y <= (workingAreaPosition.Y + workingAreaSize.Y))) {
          _CurrentScreen = screen;
          continue;
        }
      }
      return success;
    }


    private Point GetClosestVisibleWindowPosition(Point pt) {
      Point closestPosition = new Point(0, 0);
      if (_CurrentScreen == null) {
        return closestPosition;
      }

      System.Drawing.Rectangle workingArea = _CurrentScreen.WorkingArea;
      HwndSourceParameters sourceParams = new HwndSourceParameters();
      sourceParams.SetPosition(workingArea.X + 1, workingArea.Y + 1);
      HwndSource src = new HwndSource(sourceParams);
      Point workingAreaPosition = new Point(0, 0);
      Point workingAreaSize = new Point(0, 0);
      workingAreaPosition = src.CompositionTarget.TransformFromDevice.Transform(new Point(workingArea.X, workingArea.Y));
      workingAreaSize = src.CompositionTarget.TransformFromDevice.Transform(new Point(workingArea.Width, workingArea.Height));
      src.Dispose();
      // Starts from the current Left and Top and replaces only the axes that stick out. Right and
      // bottom are checked last, so they win when the window is larger than the area. With an area
      // 0..1920, Width 358 and pt.X 1700, the right edge is 2058, so X becomes 1562.
      closestPosition = new Point(Left, Top);
      if (pt.X < workingAreaPosition.X)
        closestPosition.X = workingAreaPosition.X;
      if (pt.Y < workingAreaPosition.Y)
        closestPosition.Y = workingAreaPosition.Y;
      if (pt.X + Width > workingAreaPosition.X + workingAreaSize.X)
        closestPosition.X = workingAreaPosition.X + workingAreaSize.X - Width;
      if (pt.Y + Height > workingAreaPosition.Y + workingAreaSize.Y)
        closestPosition.Y = workingAreaPosition.Y + workingAreaSize.Y - Height;

      return closestPosition;
    }

    private void SaveWindowPosition(Window window, WindowPosition windowPosition) {
      Logger.I(TAG, "Save Window Position.");

      // Callbacks for other windows or without a position are ignored.
      if ((window != this) || (windowPosition == null))
        return;

      try {
        Logger.V(TAG, "[UX] [DT] [DTMNWND] Saving window position: " + windowPosition);
        String val = "" + windowPosition.Left + "," + windowPosition.Top + "," + windowPosition.Width + "," + windowPosition.Height;
        // Failures are logged and not rethrown, so a save error never interrupts the tracker.
        MainWindow.SetValueInKVStore("MiniRoomCodeWindowPosition", val);
      }
      catch (Exception ex) {
        Logger.E(TAG, "[UX] [DT] [DTMNWND] ERROR: Could not save ditto connect window position.  Exception: " + ex.Message);
      }
    }


    private void LoadSavedWindowPosition() {
      bool windowPositionNotApplied = true;
      WindowPosition windowPosition = null;

      windowPosition = WindowPosition.ParseFromString(MainWindow.GetKVStoreValue("MiniRoomCodeWindowPosition"));
      if (windowPosition != null) {
        // Only the saved Left and Top are used; the current measured size overrides the stored
        // size.
        windowPosition.Width = this.Width;
        windowPosition.Height = this.Height;
        Logger.I(TAG, "[UX] [DT] [DTMNWND] Applying saved position: " + windowPosition);
        if (windowPosition.ApplyPositionToWindow(this) == false) {
          Logger.E(TAG, "[UX] [DT] [DTMNWND] Unable to apply saved position.");
        }
        else {
          windowPositionNotApplied = false;
        }
      }
      if (windowPositionNotApplied)
        SetDefaultWindowPosition();
    }

    private void MainGrid_MouseDown(object sender, MouseButtonEventArgs e) {
      if (e.LeftButton == MouseButtonState.Pressed) {
        // Presses on a Button are skipped so the close button still receives its click rather than
        // starting a drag.
        if (e.OriginalSource is System.Windows.Controls.Button)
          return; 
        IsMouseDown = true;
      }
    }

    private void MainGrid_MouseMove(object sender, MouseEventArgs e) {
      if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed) {
        // DragMove returns after the drag ends, so the visibility check below sees the dropped
        // position.
        this.DragMove();
        Point pt = new Point(Left, Top);
        if (WindowIsVisibleOnScreens(pt) == false) {
          // Restore window to the closest visible point.
          Point newPt = GetClosestVisibleWindowPosition(pt);
          Left = newPt.X;
          Top = newPt.Y;
        }
      }
    }

    private void MainGrid_MouseUp(object sender, MouseButtonEventArgs e) {
      IsMouseDown = false;
    }


    private void Window_LocationChanged(object sender, EventArgs e) {
    }


    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
      // Tracking is stopped so the tracker no longer calls back for a window that is closing.
      SquirrelsWPFWindowPositionTracker.StopTrackingWindowPosition(this);
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e) {
      this.Close();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      // Applies the saved or default position once layout exists.
      LoadSavedWindowPosition();
    }

  }
}
