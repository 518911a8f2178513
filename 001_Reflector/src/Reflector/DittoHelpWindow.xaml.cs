/*
 * Shows a help dialog with a message and optional email, phone and web buttons. Each button
 * appears only when its value is not blank. The constructor turns each contact value into display
 * text and a link. The email and phone buttons open a popup with the display text, a clickable
 * link and a Copy menu. The web button opens its link directly. All links go through
 * Process.Start, and a failure is logged and reported in a message dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Diagnostics;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DittoHelpWindow.xaml
    /// </summary>
    public partial class DittoHelpWindow : Window
    {
        const string TAG = "DittoHelpWindow";

        /// <summary>
        /// ShowPopupLink sets this, and PopupLinkButton_Click reads it, so the popup opens
        /// whichever link was shown last.
        /// </summary>
        string CurrentPopupLink;

        string HelpDeskEmail;
        string HelpDeskEmailLink;

        string HelpDeskPhone;
        string HelpDeskPhoneLink;

        string HelpDeskURL;

        

        public DittoHelpWindow(string helpInfoMessage, string helpDeskEmail, string helpDeskPhone, string helpDeskURL)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [DTHLPNWND] New help window");

            InitializeComponent();

            
            InfoMessageText.Text = helpInfoMessage;

            // Everything starts hidden. ButtonGrid becomes visible as soon as any one contact
            // value is present.
            ButtonGrid.Visibility = Visibility.Collapsed;

            EmailButton.Visibility = Visibility.Collapsed;
            PhoneButton.Visibility = Visibility.Collapsed;
            URLButton.Visibility = Visibility.Collapsed;
                
            if (String.IsNullOrWhiteSpace(helpDeskEmail) == false)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [DTHLPNWND] Email option");

                ButtonGrid.Visibility = Visibility.Visible;
                EmailButton.Visibility = Visibility.Visible;

                var helpDeskEmailLinkPrefix = "mailto:";
                // Any "mailto:" prefix is removed, ignoring case, and then added back in lower
                // case. The shown text never has the prefix, and the link always has exactly one.
                if (helpDeskEmail.StartsWith(helpDeskEmailLinkPrefix, StringComparison.CurrentCultureIgnoreCase))
                {
                    helpDeskEmail = helpDeskEmail.Substring(helpDeskEmailLinkPrefix.Length, helpDeskEmail.Length - helpDeskEmailLinkPrefix.Length);
                }

                HelpDeskEmail = helpDeskEmail;
                HelpDeskEmailLink = helpDeskEmailLinkPrefix + helpDeskEmail;
            }


            if (String.IsNullOrWhiteSpace(helpDeskPhone) == false)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [DTHLPNWND] Phone option");

                ButtonGrid.Visibility = Visibility.Visible;
                PhoneButton.Visibility = Visibility.Visible;

                var helpDeskPhoneLinkPrefix = "tel:";

                // hack;
                // dont display prefix "tel:" text
                if (helpDeskPhone.StartsWith(helpDeskPhoneLinkPrefix, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Removing the prefix keeps "tel:" out of the displayed number.
                    helpDeskPhone = helpDeskPhone.Substring(helpDeskPhoneLinkPrefix.Length, helpDeskPhone.Length - helpDeskPhoneLinkPrefix.Length);
                }

                HelpDeskPhone = helpDeskPhone;

                // Spaces, brackets and dashes are removed only from the link. For example,
                // "tel:(12) 34-56" displays as "(12) 34-56" and links to "tel:123456".
                helpDeskPhone = helpDeskPhone.Replace(" ", "");
                helpDeskPhone = helpDeskPhone.Replace("(", "");
                helpDeskPhone = helpDeskPhone.Replace(")", "");
                helpDeskPhone = helpDeskPhone.Replace("-", "");

                HelpDeskPhoneLink = helpDeskPhoneLinkPrefix + helpDeskPhone;
            }


            
            if (String.IsNullOrWhiteSpace(helpDeskURL) == false)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [DTHLPNWND] URL option");

                ButtonGrid.Visibility = Visibility.Visible;

                URLButton.Visibility = Visibility.Visible;

                if (helpDeskURL.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) == false && helpDeskURL.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase) == false)
                {
                    helpDeskURL = "http://" + helpDeskURL;
                }


                HelpDeskURL = helpDeskURL;
            }
        }

        private void EmailButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [DTHLPNWND] User clicked email button");

            ShowPopupLink(true, HelpDeskEmail, HelpDeskEmailLink);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [DTHLPNWND] User clicked OK button");

            Close();
        }

        private void PhoneButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [DTHLPNWND] User clicked phone button");

            ShowPopupLink(true, HelpDeskPhone, HelpDeskPhoneLink);
        }

        private void PopupCloseButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [DTHLPNWND] User clicked close popup");

            ShowPopupLink(false);
        }

        private void PopupLinkButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [DTHLPNWND] User clicked popup link");

            ProcessLink(CurrentPopupLink);
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [DTHLPNWND] User clicked Settings button");

            // The menu is rebuilt from MainWindow.GetContextMenu on every click and then opened if
            // it is closed.
            SettingsButton.ContextMenu = MainWindow.GetContextMenu();
            if (SettingsButton.ContextMenu.IsOpen == false)
            {
                SettingsButton.ContextMenu.IsOpen = true;
            }
        }

        private void URLButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [DTHLPNWND] User clicked URL button");

            ProcessLink(HelpDeskURL);
        }

        /// <summary>
        /// Any exception from Process.Start is caught here. The link and message are logged, and a
        /// modal message owned by this window is shown.
        /// </summary>
        private void ProcessLink(string link)
        {
            try
            {
                Process.Start(link);
            }
            catch (Exception ex)
            {
                Squirrels.Logger.E(TAG, "[UX] [DT] [DTHLPNWND] ERROR.  Unable to process link: " + link);
                Squirrels.Logger.E(TAG, "[UX] [DT] [DTHLPNWND] Exception: " + ex.Message);
                SquirrelsWPFControls.MessageWindow.ShowDialog("Unable to open link.  Please try again.  If problem persists, please contact your IT administrator.", this);
            }
        }

        /// <summary>
        /// This passes false, null and null, so the popup is hidden and its text and link are
        /// cleared.
        /// </summary>
        private void ShowPopupLink(bool show)
        {
            ShowPopupLink(false, null, null);
        }

        private void ShowPopupLink(bool show, string displayLink, string link)
        {
            CurrentPopupLink = link;
            PopupLinkText.Text = displayLink;

            // Each call builds a new context menu. Its Copy item copies the display text, not the
            // link, and the lambda captures that text for this call.
            ContextMenu popupButtonContextMenu = new ContextMenu();
            MenuItem copyMenuItem = new MenuItem();
            copyMenuItem.Header = "Copy";

            copyMenuItem.Click += (object s, RoutedEventArgs e) =>
            {
                Clipboard.SetText(displayLink);
            };

            popupButtonContextMenu.Items.Add(copyMenuItem);

            PopupLinkButton.ContextMenu = popupButtonContextMenu;


            // The same method both shows and hides the popup, so the stored link and text always
            // match the last call.
            if (show == true)
            {
                PopupGrid.Visibility = Visibility.Visible;
            }
            else
            {
                PopupGrid.Visibility = Visibility.Collapsed;
            }
        }
    }
}
