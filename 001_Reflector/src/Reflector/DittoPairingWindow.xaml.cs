/*
 * Drives a WPF window that walks a receiver through pairing with an account, using four visible
 * states: Loading, ShowingPairingCode, Error and Success. Static MainWindow helpers do the pairing
 * requests, the registry checks and the portal launches, while this window only switches grids and
 * records LastAction. TryAgain reads LastAction to replay the step that failed. Other code pushes
 * results in through the internal methods (SetPairingCodeAndToken, ShowError, ShowSuccess,
 * SetRoomName). Entering Success starts a 10-second timer that closes the window; WasAutoClosed
 * then tells callers whether the close followed a successful pairing.
 */
using Squirrels;
using SquirrelsWPFObjects;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Reflector
{
    public partial class DittoPairingWindow : Window
    {
        /// <summary>
        /// Tag passed to every Logger call in this class, so its log lines can be filtered
        /// together.
        /// </summary>
        private const string TAG = "DittoPairing";

        /// <summary>
        /// Starts as Unknown, and SetWindowState refuses to set Unknown. The constructor's switch
        /// to Loading therefore always goes through, and Unknown is never seen again.
        /// </summary>
        private DittoPairingWindowState CurrentState = DittoPairingWindowState.Unknown;

        /// <summary>
        /// Each state other than Unknown maps to one fixed set of grid visibilities in
        /// SetWindowState.
        /// </summary>
        internal enum DittoPairingWindowState
        {
            Unknown,
            Loading,
            ShowingPairingCode,
            Error,
            Success
        }

        /// <summary>
        /// Records the last step the window attempted. TryAgain has one case for each value, so
        /// setting LastAction before a step decides what the Try Again button repeats.
        /// </summary>
        internal enum DittoPairingWindowLastAction
        {
            Idle,
            AutoPairing,
            GeneratingPairingCode,
            ManualPairing,
            LinkingToRoom,
            DeletedAfterAutoPairing
        }

        private string DeploymentCode = null;
        private string OrganizationId = null;
        /// <summary>
        /// The code is passed to the portal URL openers and copied to the clipboard. It is set
        /// through SetPairingCodeAndToken, or filled from the registry settings in
        /// AttemptToAutoPair when blank.
        /// </summary>
        private string PairingCode = null;
        private string PairingToken = null;
        /// <summary>
        /// Created in the constructor but started only on entering Success. Every tick handler
        /// stops it, so it fires at most once per start.
        /// </summary>
        private DispatcherTimer AutoCloseWindowTimer = null;

        /// <summary>
        /// Internal so the code that owns the window can read which step was running when the
        /// window closed or failed.
        /// </summary>
        internal DittoPairingWindowLastAction LastAction = DittoPairingWindowLastAction.Idle;
        /// <summary>
        /// Becomes true on Let's Go, on a timer tick, or on any close while in Success. A close
        /// from Loading, ShowingPairingCode or Error leaves it false.
        /// </summary>
        internal bool WasAutoClosed = false;

        public DittoPairingWindow()
        {
            InitializeComponent();

            // Set up context menu.
            {
                // The context menu is built in code and attached to GridAll, so a right-click
                // anywhere on that grid offers the About item.
                var contextMenu = new ContextMenu();
                var aboutMenuItem = new MenuItem() { Header = "About Ditto Windows Receiver" };
                aboutMenuItem.Click += AboutMenuItem_Click;
                contextMenu.Items.Add(aboutMenuItem);

                GridAll.ContextMenu = contextMenu;
            }
            AutoCloseWindowTimer = new DispatcherTimer();
            // Ten seconds is how long the Success screen stays up before AutoCloseWindowTimer_Tick
            // closes the window; the tick's log message assumes this value.
            AutoCloseWindowTimer.Interval = TimeSpan.FromSeconds(10);
            AutoCloseWindowTimer.Tick += AutoCloseWindowTimer_Tick;

            // Use the base portal URL for pairing and linking.  The portal will redirect to navigate to the correct user view.
            PairActivateHyperlinkText.Text = MainWindow.GetDittoAccountPortalFriendlyURL() + "/activate";
            // The visible link text uses the friendly URL plus "/activate", but both hyperlinks
            // actually navigate to the plain portal URL. new Uri throws UriFormatException if that
            // string is not a valid absolute URI, which would fail construction.
            String portalURL = MainWindow.GetDittoAccountPortalURL();
            PairActivateHyperlink.NavigateUri = new Uri( portalURL );
            PairedButNotLinkedHyperlink.NavigateUri = new Uri( portalURL );

            // Loading must be set before the message. The Loading branch restores the loading
            // message grid, and SetLoadingMessage then fills its text.
            SetWindowState(DittoPairingWindowState.Loading);
            SetLoadingMessage("LOADING...");
        }

        private void AboutMenuItem_Click( object sender, RoutedEventArgs e )
        {
            Logger.I(TAG, "[UX] [DT] [PAIRWND] User clicked About context menu item");

            MainWindow.OpenAboutWindow();
        }

        private void DebugButton_Click( object sender, RoutedEventArgs e )
        {
        }

        /// <summary>
        /// A close in Success counts as a successful pairing even when the user used the title bar,
        /// because the Success grid is only reached through ShowSuccess or SetWindowState(Success).
        /// </summary>
        private void DittoPairingWindow_Closing( object sender, CancelEventArgs e )
        {
            Logger.I( TAG, "[UX] [DT] [PAIRWND] [PAIR] Pairing window closing" );

            if( CurrentState == DittoPairingWindowState.Success )
            {
                Logger.I( TAG, "[UX] [DT] [PAIRWND] [PAIR] Closing because successfully paired" );

                // If the window was closed while in the Success state, most likely it means the user successfully paired.
                WasAutoClosed = true;
            }
        }

        private void NeedHelpButton_Click( object sender, RoutedEventArgs e )
        {
            Logger.I(TAG, "[UX] [DT] [PAIRWND] User clicked Need Help button");

            MainWindow.ShowDittoHelp(this);
        }

        /// <summary>
        /// The link is disabled only while the synchronous OpenPortalForUserToPairRoom call runs on
        /// the UI thread. This blocks a second click from queuing a duplicate launch during that
        /// call.
        /// </summary>
        private void PairActivateHyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e )
        {
            Logger.I( TAG, "[UX] [DT] [PAIRWND] User clicked Pair Activate hyperlink" );

            PairActivateHyperlink.IsEnabled = false;

            OpenPortalForUserToPairRoom();

            // Set this back to true because the jumplist can reopen this window.
            PairActivateHyperlink.IsEnabled = true;
        }

        private void PairedButNotLinkedHyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e )
        {
            Logger.I( TAG, "[UX] [DT] [PAIRWND] User clicked Paired-But-Not-Linked hyperlink" );

            PairedButNotLinkedHyperlink.IsEnabled = false;

            OpenPortalForUserToLinkRoom();

            // Set this back to true because the jumplist can reopen this window.
            PairedButNotLinkedHyperlink.IsEnabled = true;
        }


        /// <summary>
        /// Clipboard.SetText throws on a null code (before any code is set) or when another process
        /// holds the clipboard. The empty catch makes the click do nothing in those cases rather
        /// than crash the window.
        /// </summary>
        private void PairingCodeText_MouseDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            try
            {
                // Copy the code for the user so they don't have to read it and type it into the portal site.
                Clipboard.SetText( PairingCode );
            }
            catch( Exception )
            {
            }
        }

        /// <summary>
        /// The button is disabled only during the synchronous portal call and is always re-enabled
        /// afterwards, even if ShowError switched the window to Error.
        /// </summary>
        private void PairReceiverButton_Click( object sender, RoutedEventArgs e )
        {
            Logger.I( TAG, "[UX] [DT] [PAIRWND] [PAIR] User clicked Pair Receiver button" );

            PairReceiverButton.IsEnabled = false;

            OpenPortalForUserToPairRoom();

            PairReceiverButton.IsEnabled = true;
        }

        /// <summary>
        /// OpenPortal sets LastAction to Idle, so a later Try Again runs a status check instead of
        /// repeating a pairing step.
        /// </summary>
        private void ErrorGoToAccountPortalButton_Click( object sender, RoutedEventArgs e )
        {
            Logger.I( TAG, "[UX] [DT] [PAIRWND] [PAIR] User clicked Go To Account Portal button" );

            ErrorGoToAccountPortalButton.IsEnabled = false;

            OpenPortal();

            ErrorGoToAccountPortalButton.IsEnabled = true;
        }

        /// <summary>
        /// The new code is requested first, and the registry values are read afterwards. When
        /// pre-generated pairing info exists, those current values are stored as overrides for
        /// whichever of the deployment code or pairing code is present.
        /// </summary>
        private void GenerateNewPairingCodeButton_Click( object sender, RoutedEventArgs e )
        {
            Logger.I( TAG, "[UX] [DT] [PAIRWND] [PAIR] [AUTOPAIR] User clicked Generate New Pairing Code button" );

            GenerateNewPairingCodeButton.IsEnabled = false;

            GeneratePairingCode();

            // Update the mmc-generated settings.
            if( MainWindow.CheckIfHasPreGeneratedPairingInfo() )
            {
                if( MainWindow.CheckIfHasPreGeneratedDeploymentCodeInfo() )
                    MainWindow.SetOverridingPreGeneratedDeploymentCode( ReflectorRegistrySettings.DittoDeploymentCode );
                if( MainWindow.CheckIfHasPreGeneratedPairingCodeInfo() )
                    MainWindow.SetOverridingPreGeneratedPairingCode( ReflectorRegistrySettings.DittoPairingCode );
            }

            GenerateNewPairingCodeButton.IsEnabled = true;
        }

        private void LinkReceiverButton_Click( object sender, RoutedEventArgs e )
        {
            Logger.I( TAG, "[UX] [DT] [PAIRWND] User clicked Paired-But-Not-Linked button" );

            LinkReceiverButton.IsEnabled = false;

            OpenPortalForUserToLinkRoom();

            LinkReceiverButton.IsEnabled = true;
        }

        /// <summary>
        /// With no code yet, this behaves like Generate New Pairing Code. With a code, it re-shows
        /// the code (which leaves Error for ShowingPairingCode) and opens the pairing portal, which
        /// sets LastAction to ManualPairing.
        /// </summary>
        private void ErrorManuallyPairReceiverButton_Click( object sender, RoutedEventArgs e )
        {
            Logger.I( TAG, "[UX] [DT] [PAIRWND] [PAIR] [AUTOPAIR] User clicked Manually Pair Receiver button" );

            ErrorManuallyPairReceiverButton.IsEnabled = false;

            if( String.IsNullOrWhiteSpace( PairingCode ) )
            {
                Logger.E( TAG, "[UX] [DT] [PAIRWND] [PAIR] [AUTOPAIR] No pairing code, automatically generate one now" );

                GeneratePairingCode();

                // Update the mmc-generated settings.
                if( MainWindow.CheckIfHasPreGeneratedPairingInfo() )
                {
                    if( MainWindow.CheckIfHasPreGeneratedDeploymentCodeInfo() )
                        MainWindow.SetOverridingPreGeneratedDeploymentCode( ReflectorRegistrySettings.DittoDeploymentCode );
                    if( MainWindow.CheckIfHasPreGeneratedPairingCodeInfo() )
                        MainWindow.SetOverridingPreGeneratedPairingCode( ReflectorRegistrySettings.DittoPairingCode );
                }
            }
            else
            {
                // Update room information that triggers manual pairing when user clicks Link Receiver button.
                SetPairingCodeAndToken( PairingCode, PairingToken );

                // Alternatively, send the user to the room select modal screen.
                OpenPortalForUserToPairRoom();
            }

            ErrorManuallyPairReceiverButton.IsEnabled = true;
        }

        /// <summary>
        /// Whatever TryAgain does depends entirely on LastAction at the moment of the click.
        /// </summary>
        private void ErrorTryAgainButton_Click( object sender, RoutedEventArgs e )
        {
            Logger.I( TAG, "[UX] [DT] [PAIRWND] User clicked Try Again button" );

            ErrorTryAgainButton.IsEnabled = false;

            TryAgain();

            ErrorTryAgainButton.IsEnabled = true;
        }


        /// <summary>
        /// Stopping the timer before Close keeps a pending tick from calling Close again on a
        /// window that is already closed.
        /// </summary>
        private void SuccessLetsGoButton_Click( object sender, RoutedEventArgs e )
        {
            Logger.I( TAG, "[UX] [DT] [PAIRWND] User clicked Let's Go button" );

            SuccessLetsGoButton.IsEnabled = false;

            // If the user manually closes it then don't bother waiting until the timer elapses...
            AutoCloseWindowTimer.Stop();
            WasAutoClosed = true;

            Close();
        }

        /// <summary>
        /// Mirrors the Let's Go path: disable the button, stop the timer so it cannot tick again,
        /// mark the close as automatic, then close.
        /// </summary>
        private void AutoCloseWindowTimer_Tick( object sender, EventArgs e )
        {
            Logger.I( TAG, "[UX] [DT] [PAIRWND] Automatically closing pairing window 10 seconds after successfull pairing" );

            SuccessLetsGoButton.IsEnabled = false;

            AutoCloseWindowTimer.Stop();
            WasAutoClosed = true;

            Close();
        }

        /// <summary>
        /// A pre-generated deployment code takes precedence over a pre-generated pairing code. When
        /// neither is present, nothing is requested and no error is shown, so the window stays in
        /// Loading with the message below.
        /// </summary>
        internal void AttemptToAutoPair()
        {
            Logger.V(TAG, "[UX] [DT] [PAIRWND] [PAIR] [AUTOPAIR] Attempting to auto-pair receiver" );

            LastAction = DittoPairingWindowLastAction.AutoPairing;

            SetWindowState(DittoPairingWindowState.Loading);
            SetLoadingMessage("Adding receiver to your Ditto account...");
            
            bool autoPairFailed = false;

            if( MainWindow.CheckIfHasPreGeneratedDeploymentCodeInfo() )
            {
                if( !MainWindow.PairWithOrganizationDeploymentCode( ReflectorRegistrySettings.DittoOrganizationId, ReflectorRegistrySettings.DittoDeploymentCode, ReflectorRegistrySettings.DittoRoom, ReflectorRegistrySettings.DittoDeviceName ) )
                {
                    autoPairFailed = true;
                }
            }
            else if( MainWindow.CheckIfHasPreGeneratedPairingCodeInfo() )
            {
                // Registry values fill only blank fields, so a code and token already given
                // through SetPairingCodeAndToken win over the registry.
                if( String.IsNullOrWhiteSpace( PairingCode ) )
                    PairingCode = ReflectorRegistrySettings.DittoPairingCode;
                if( String.IsNullOrWhiteSpace( PairingToken ) )
                    PairingToken = ReflectorRegistrySettings.DittoPairingToken;
                if( !MainWindow.PairWithCode( PairingCode, PairingToken ) )
                {
                    autoPairFailed = true;
                }
            }

            if( autoPairFailed )
            {
                // Flags in order: Try Again shown, Go To Account Portal hidden, Generate New
                // Pairing Code hidden, Manually Pair Receiver shown. Try Again repeats
                // auto-pairing because LastAction is still AutoPairing.
                ShowError("Failed To Link To Room", "Contact support@receiver.example, or manually link this receiver to a room.", true, false, false, true);
            }
        }

        /// <summary>
        /// On success this only leaves the window in Loading with the generating message. Leaving
        /// Loading takes another call, such as SetPairingCodeAndToken or ShowError.
        /// </summary>
        internal void GeneratePairingCode()
        {
            Logger.V(TAG, "[UX] [DT] [PAIRWND] [PAIR] Generating pairing code");

            SetWindowState(DittoPairingWindowState.Loading);
            SetLoadingMessage("Generating pairing code");
            // LastAction is set before the request, so if the request fails, Try Again retries
            // generation.
            LastAction = DittoPairingWindowLastAction.GeneratingPairingCode;

            if (!MainWindow.RequestDittoGenerateRoomPairingCode())
            {
                ShowError("Failure to generate pairing code.");
                return;
            }
        }

        private void OpenPortal()
        {
            Logger.V( TAG, "[UX] [DT] [PAIRWND] [PAIR] [LINK] Opening portal" );

            LastAction = DittoPairingWindowLastAction.Idle;

            // On failure the short ShowError overload shows only Try Again. With LastAction now
            // Idle, that button runs a status check.
            if( !MainWindow.OpenPortalURL() )
                ShowError( "Failed To Open Account Portal" );
        }

        private void OpenPortalForUserToLinkRoom()
        {
            Logger.V( TAG, "[UX] [DT] [PAIRWND] [PAIR] [LINK] Opening linking portal" );

            // The following will automatically click in the Receiver view to finish linking into the room.
            LastAction = DittoPairingWindowLastAction.LinkingToRoom;

            // PairingCode can still be null here if no code has been set; it is passed through
            // unchanged.
            if( !MainWindow.OpenRoomLinkingURL( PairingCode ) )
                ShowError( "Failed To Open Account Portal" );
        }

        private void OpenPortalForUserToPairRoom()
        {
            Logger.V( TAG, "[UX] [DT] [PAIRWND] [PAIR] Opening pairing portal" );

            // The following will NOT automatically click in the Receiver view to pair the receiver to the room; the user must do this manually.
            LastAction = DittoPairingWindowLastAction.ManualPairing;

            if( !MainWindow.OpenRoomPairingURL( PairingCode ) )
                ShowError( "Failed To Open Account Portal" );
        }

        /// <summary>
        /// A blank or null message is ignored, leaving the current text and grids unchanged. A real
        /// message always hides the paired-but-not-linked grid so the text is visible.
        /// </summary>
        internal void SetLoadingMessage(string loadingMessage)
        {
            if (String.IsNullOrWhiteSpace( loadingMessage ) )
                return;

            Logger.V(TAG, "[UX] [DT] [PAIRWND] Showing loading message: " + loadingMessage);

            ShowPairedButNotLinkedMessage(false);
            LoadingMessageText.Text = loadingMessage;
        }
        /// <summary>
        /// Stores both values and formats the code for display. It switches to ShowingPairingCode,
        /// which does nothing to the grids if that state is already showing.
        /// </summary>
        internal void SetPairingCodeAndToken(string pairingCode, string pairingToken)
        {
            Logger.V(TAG, "[UX] [DT] [PAIRWND] [PAIR] Setting pairing code: " + pairingCode);

            this.PairingCode = pairingCode;
            this.PairingToken = pairingToken;
            PairingCodeText.Text = SquirrelsWPFExtendedFunctionality.ExpandText(PairingCode, 1);
            SetWindowState(DittoPairingWindowState.ShowingPairingCode);
        }

        /// <summary>
        /// Generally before showing the Success grid you need to provide the room name that the user needs to finish linking to.
        /// </summary>
        internal void SetRoomName(string roomName)
        {
            // Unlike ShowSuccess, this passes the name through
            // SquirrelsConversion.ConvertSpecialChars before display. It does not change the
            // window state.
            Logger.V(TAG, "[UX] [DT] [PAIRWND] Setting room name: " + roomName);

            SuccessRoomNameText.Text = SquirrelsConversion.ConvertSpecialChars(roomName);
        }

        /// <summary>
        /// Unknown is rejected, and a repeat of the current state is a no-op. Re-entering Success
        /// therefore does not restart the timer, and re-entering Loading does not reset the
        /// paired-but-not-linked message.
        /// </summary>
        internal void SetWindowState(DittoPairingWindowState state)
        {
            Logger.V(TAG, "[UX] [DT] [PAIRWND] [PAIR] Switching window state: " + state);

            if (state == DittoPairingWindowState.Unknown)
            {
                Logger.V(TAG, "[UX] [DT] [PAIRWND] [PAIR] Cannot be set to unknown state.");
                return;
            }
            if (CurrentState == state)
            {
                Logger.V(TAG, "[UX] [DT] [PAIRWND] [PAIR] Already in that state.  Not switching.");
                return;
            }

            // The new state is stored before the grids change, so the Closing handler sees Success
            // as soon as this switch begins.
            CurrentState = state;

            switch (CurrentState)
            {
                case DittoPairingWindowState.ShowingPairingCode:
                    WelcomeGrid.Visibility = Visibility.Visible;
                    ErrorHeaderGrid.Visibility = Visibility.Collapsed;
                    LoadingGrid.Visibility = Visibility.Collapsed;
                    PairingCodeGrid.Visibility = Visibility.Visible;
                    ErrorGrid.Visibility = Visibility.Collapsed;
                    SuccessGrid.Visibility = Visibility.Collapsed;
                    break;
                case DittoPairingWindowState.Error:
                    WelcomeGrid.Visibility = Visibility.Collapsed;
                    ErrorHeaderGrid.Visibility = Visibility.Visible;
                    LoadingGrid.Visibility = Visibility.Collapsed;
                    PairingCodeGrid.Visibility = Visibility.Collapsed;
                    ErrorGrid.Visibility = Visibility.Visible;
                    SuccessGrid.Visibility = Visibility.Collapsed;
                    break;
                case DittoPairingWindowState.Success:
                    WelcomeGrid.Visibility = Visibility.Visible;
                    ErrorHeaderGrid.Visibility = Visibility.Collapsed;
                    LoadingGrid.Visibility = Visibility.Collapsed;
                    PairingCodeGrid.Visibility = Visibility.Collapsed;
                    ErrorGrid.Visibility = Visibility.Collapsed;
                    SuccessGrid.Visibility = Visibility.Visible;

                    // Automatically close this window soon after the user has paired.  The Ditto website can also close this window when confirmation is received from the backend.
                    AutoCloseWindowTimer.Start();
                    break;
                // Only Loading reaches this branch, since Unknown returned earlier. It resets the
                // loading area to show the loading message rather than the paired-but-not-linked
                // message.
                default: // Loading
                    WelcomeGrid.Visibility = Visibility.Visible;
                    ErrorHeaderGrid.Visibility = Visibility.Collapsed;
                    LoadingGrid.Visibility = Visibility.Visible;
                    ShowPairedButNotLinkedMessage(false);
                    PairingCodeGrid.Visibility = Visibility.Collapsed;
                    ErrorGrid.Visibility = Visibility.Collapsed;
                    SuccessGrid.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Shorthand for an error with the default tip and only the Try Again button.
        /// </summary>
        internal void ShowError(string errorMessage)
        {
            ShowError(errorMessage, null, true, false, false, false);
        }

        /// <summary>
        /// A blank errorMessage is ignored, leaving the window state unchanged. Otherwise the texts
        /// are set, the window switches to Error, and each of the four buttons is shown or hidden.
        /// </summary>
        internal void ShowError(string errorMessage, string tipMessage, bool showTryAgainButton, bool showGoToAccountPortalButton, bool showGenerateNewPairingCodeButton, bool showManuallyPairReceiverButton)
        {
            if (String.IsNullOrWhiteSpace(errorMessage))
                return;

            Logger.V(TAG, "[UX] [DT] [PAIRWND] [PAIR] Showing error: " + Environment.NewLine + 
                "Error message: " + errorMessage + Environment.NewLine +
                "Tip message: " + (String.IsNullOrWhiteSpace(tipMessage) ? "[null]" : tipMessage));

            // Replaces a blank tip after logging, so the log shows "[null]" while the window shows
            // the default advice.
            if( String.IsNullOrWhiteSpace( tipMessage ) )
                tipMessage = "Please try again.  If the problem persists contact your IT administrator.";

            ErrorMessageText.Text = errorMessage;
            TipMessageText.Text = tipMessage;

            SetWindowState(DittoPairingWindowState.Error);

            // All four buttons are set on every call, so a button left visible by an earlier error
            // is hidden when the new call does not ask for it. This also works when the window is
            // already in Error.
            if (showTryAgainButton)
                ErrorTryAgainButton.Visibility = Visibility.Visible;
            else
                ErrorTryAgainButton.Visibility = Visibility.Collapsed;

            if (showGoToAccountPortalButton)
                ErrorGoToAccountPortalButton.Visibility = Visibility.Visible;
            else
                ErrorGoToAccountPortalButton.Visibility = Visibility.Collapsed;

            if (showGenerateNewPairingCodeButton)
                ErrorGenerateNewPairingCodeButton.Visibility = Visibility.Visible;
            else
                ErrorGenerateNewPairingCodeButton.Visibility = Visibility.Collapsed;

            if( showManuallyPairReceiverButton )
                ErrorManuallyPairReceiverButton.Visibility = Visibility.Visible;
            else
                ErrorManuallyPairReceiverButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The two grids are mutually exclusive: exactly one of the loading message and the
        /// paired-but-not-linked message is visible. The caller must put the window in Loading for
        /// either one to be seen.
        /// </summary>
        internal void ShowPairedButNotLinkedMessage( bool show )
        {
            if( show )
            {
                LoadingMessageGrid.Visibility = Visibility.Collapsed;
                PairedButNotLinkedMessageGrid.Visibility = Visibility.Visible;
            }
            else
            {
                LoadingMessageGrid.Visibility = Visibility.Visible;
                PairedButNotLinkedMessageGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This is used when the Last Action is Idle.
        /// </summary>
        internal void ShowSuccess( String roomName )
        {
            Logger.V(TAG, "[UX] [DT] [PAIRWND] [PAIR] Showing success: " + (String.IsNullOrWhiteSpace(roomName) ? "[null]" : roomName));

            SuccessRoomNameText.Text = roomName;

            SetWindowState(DittoPairingWindowState.Success);
        }

        /// <summary>
        /// Replays the step recorded in LastAction. Steps that fail call ShowError again, so a
        /// failing retry stays in Error with freshly set buttons.
        /// </summary>
        private void TryAgain()
        {
            Logger.V( TAG, "[UX] [DT] [PAIRWND] [PAIR] [AUTOPAIR] Trying again: " + LastAction );

            switch( LastAction )
            {
                case DittoPairingWindowLastAction.AutoPairing:
                    AttemptToAutoPair();
                    break;
                case DittoPairingWindowLastAction.GeneratingPairingCode:
                    GeneratePairingCode();
                    break;
                case DittoPairingWindowLastAction.ManualPairing:
                    // The pairing code is shown first, so the user sees it while the portal opens.
                    // If the portal fails to open, ShowError moves the window straight back to
                    // Error.
                    SetWindowState( DittoPairingWindowState.ShowingPairingCode  );
                    OpenPortalForUserToPairRoom();
                    break;
                case DittoPairingWindowLastAction.LinkingToRoom:
                    // The order matters: the Loading branch hides the paired-but-not-linked grid,
                    // so this message must be turned on after the state switch. If the window is
                    // already in Loading, the switch is skipped and the message still turns on.
                    SetWindowState( DittoPairingWindowState.Loading );
                    ShowPairedButNotLinkedMessage( true );
                    break;
                case DittoPairingWindowLastAction.Idle:
                    // The LastAction also gets set to Idle right before the account portal opens in the default browser, which 'should' mean this user stepped away.
                    // The Status Request sent on a schedule can show this window once it determines this receiver is unlinked from a room.
                    MainWindow.CheckDittoReceiverStatus();
                    break;
                case DittoPairingWindowLastAction.DeletedAfterAutoPairing:
                    // This only happens if the user failed to finish linking to a room.
                    // Clear out the registry so the next call to CheckStatus will show the UI for pairing/linking.
                    MainWindow.ClearPairingInfo();
                    break;
                default:
                    // Every declared LastAction value has its own case, so this branch runs only
                    // for a value outside the enum. It then generates a code when none exists, or
                    // shows the stored one.
                    if( String.IsNullOrWhiteSpace( PairingCode ) )
                        GeneratePairingCode();
                    else
                        SetWindowState( DittoPairingWindowState.ShowingPairingCode );
                    break;
            }
        }
    }
}
