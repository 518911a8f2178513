/*
 * Progress window bound to a ProgressModel. The user cannot close it, and it reasserts Topmost
 * whenever it loses focus. SaveFile asks for a destination, replaces any existing file there and
 * copies the recording to it. ForceClose closes the window, or, while a save dialog is open, sets
 * a flag that SaveFile acts on once its save succeeds.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.ComponentModel;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for RecordingProgressWindow.xaml
    /// </summary>
    public partial class RecordingProgressWindow : Window
    {
        /// <summary>
        /// Serves as the DataContext, and callers update progress through it.
        /// </summary>
        public ProgressModel progressModel;
        /// <summary>
        /// Stays false until ForceClose runs, so every close attempt before that, including the
        /// user's, is cancelled.
        /// </summary>
        bool CanClose;

        /// <summary>
        /// Non-null only while SaveFile is running its dialog, which is how ForceClose knows to
        /// defer.
        /// </summary>
        System.Windows.Forms.SaveFileDialog SaveFileDialogInstance;
        bool WaitingOnSaveToClose;

        const string TAG = "RecordingProgress";

        public RecordingProgressWindow()
        {
            this.InitializeComponent();
            this.Icon = App.GetIcon();
            this.progressModel = new ProgressModel();

            this.progressModel.Total = 0;
            this.progressModel.Written = 0;
            this.DataContext = this.progressModel;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!CanClose)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Setting Topmost again on deactivation keeps the window above other windows after focus
        /// moves elsewhere.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            (sender as Window).Topmost = true;
        }

        /// <summary>
        /// While a save dialog is open, this only sets WaitingOnSaveToClose. SaveFile calls back
        /// here after a successful save, and a failed save returns first, so the window stays open.
        /// </summary>
        public void ForceClose()
        {
            Squirrels.Logger.V(TAG, "Tearing down recording progress window");

            if (SaveFileDialogInstance != null)
            {
                Squirrels.Logger.V(TAG, "  waiting on save file dialog before closing");
                WaitingOnSaveToClose = true;
            }
            else
            {
                this.CanClose = true;
                this.Close();
            }
        }

        public void SaveAuxiliaryFiles(string[] paths)
        {
        }

        /// <summary>
        /// path is the existing recording, and extension is given without a dot. For example, "mp4"
        /// gives DefaultExt ".mp4" and the MP4 filter, while any other extension gets no filter.
        /// </summary>
        public void SaveFile(string path, string extension)
        {
            Squirrels.Logger.V(TAG, "Prepare save-file dialog");
            SaveFileDialogInstance = new System.Windows.Forms.SaveFileDialog();
            SaveFileDialogInstance.AddExtension = true;
            SaveFileDialogInstance.DefaultExt = "." + extension;
            SaveFileDialogInstance.FileName = "Reflector Recording";
            SaveFileDialogInstance.OverwritePrompt = true;
            SaveFileDialogInstance.Title = "Save the recording file";
            SaveFileDialogInstance.AutoUpgradeEnabled = true;
            SaveFileDialogInstance.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            // Supporting specific recording file extensions, if they are MP4
            if (extension == "mp4")
            {
                SaveFileDialogInstance.Filter = "MP4 File (.mp4)|*.mp4";
            }

            Squirrels.Logger.V(TAG, "Show save-file dialog");
            // The window is shown and activated first, so it is in front while the modal dialog is
            // open.
            this.Show();
            this.Activate();
            System.Windows.Forms.DialogResult result = SaveFileDialogInstance.ShowDialog();
            Squirrels.Logger.V(TAG, $"Save file dialog closed. Result: {result.ToString()}");
            bool success = true;
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string newPath = SaveFileDialogInstance.FileName;
                // File.Copy below has no overwrite flag and would throw if the file exists, so an
                // existing target is deleted first. The dialog's overwrite prompt has already
                // asked the user.
                if (System.IO.File.Exists(newPath))
                {
                    try
                    {
                        System.IO.File.Delete(newPath);
                    }
                    catch (Exception ex)
                    {
                        SquirrelsWPFControls.MessageWindow m = new SquirrelsWPFControls.MessageWindow("Could not overwrite the existing file: " + ex.Message);
                        m.Owner = this;
                        m.ShowDialog();
                        success = false;
                    }
                }
                // Skipped when the delete failed, so the copy never runs onto a file that is still
                // there.
                if (success)
                {
                    try
                    {
                        System.IO.File.Copy(path, newPath);
                    }
                    catch (Exception ex)
                    {
                        SquirrelsWPFControls.MessageWindow m = new SquirrelsWPFControls.MessageWindow("Could not save the recording file: " + ex.Message);
                        m.Owner = this;
                        m.ShowDialog();
                        success = false;
                    }
                }
            }
            // Cleared for every result. A cancelled dialog leaves success true, so a deferred
            // close still goes ahead.
            SaveFileDialogInstance = null;

            if (!success)
                return;
            if (WaitingOnSaveToClose)
                ForceClose();
        }
    }
}
