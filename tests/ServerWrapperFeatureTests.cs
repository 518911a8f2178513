using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using RFServerWrapper;
using RFServerWrapper.StandIn;
using Xunit;

namespace Reflector.Tests
{
    /// <summary>
    /// The members MainWindow calls on RFServerWrapper beyond start and senders, and the callbacks they raise.
    /// </summary>
    [Collection("Reflector")]
    public class ServerWrapperFeatureTests
    {
        [Fact]
        public void SecuritySettingsDecideWhoConnects()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                // Both settings are made inside one transaction; the checks below run only after
                // EndTransaction.
                running.Wrapper.BeginTransaction();
                running.Wrapper.SetAirPlaySecurityMode(RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeOnscreen);
                running.Wrapper.SetDisableChromecast(true);
                running.Wrapper.EndTransaction();

                // With on-screen security, Connect returns 0 rather than a client index, and the
                // sender is not connected until the code is entered.
                Assert.Equal(0, StandInSender.Connect(running.Wrapper, "iPad", RFWinClientDeviceType.RFWinClientDeviceiPad, RFWinClientConnectionType.AirPlayMirroring));
                object[] shown = running.Recorder.WaitFor("ShowOnScreenCode");
                Assert.Matches("^[0-9]{4}$", (string)shown[0]);
                // false for a code the receiver made up; a code shown for a moderator comes with
                // true.
                Assert.Equal(false, shown[1]);
                Assert.Empty(running.Recorder.Calls("ClientDidConnect"));

                // A wrong code gives -1; the right one gives a positive client index and then
                // hides the code and connects.
                Assert.Equal(-1, StandInSender.EnterOnScreenCode(running.Wrapper, "x" + shown[0]));
                Assert.True(StandInSender.EnterOnScreenCode(running.Wrapper, (string)shown[0]) > 0);
                running.Recorder.WaitFor("HideOnScreenCode");
                running.Recorder.WaitFor("ClientDidConnect");

                // Chromecast is disabled, so a Cast sender is refused with -1.
                Assert.Equal(-1, StandInSender.Connect(running.Wrapper, "Pixel", RFWinClientDeviceType.RFWinClientDeviceCast16_9, RFWinClientConnectionType.CastMirroring));
            }
        }

        [Fact]
        public void TheBroadcastUsesTheChosenNetworkInterfaces()
        {
            using (RunningWrapper running = new RunningWrapper(run: false))
            {
                List<RFWinNetworkInterface> interfaces = running.Wrapper.GetNetworkInterfaces();
                // An id that matches no interface leaves none included, and the quick-connect code
                // then carries IPAddress.Any.
                running.Wrapper.SetNetworkInterfaces(new List<RFWinNetworkInterface> { new RFWinNetworkInterface { Id = "no such interface" } }, null);
                Assert.Equal(IPAddress.Any, RunningWrapper.QuickConnectAddress(running.Wrapper.GetQuickConnectCode()));
                Assert.DoesNotContain(running.Wrapper.GetNetworkInterfaces(), i => i.IsIncluded);

                foreach (RFWinNetworkInterface chosen in interfaces)
                {
                    // An interface may have no address; DefaultIfEmpty then accepts IPAddress.Any
                    // as its quick-connect address.
                    IPAddress[] addresses = RunningWrapper.MachineAddresses(chosen.Id);
                    running.Wrapper.SetNetworkInterfaces(new List<RFWinNetworkInterface> { chosen }, null);
                    Assert.Equal(new[] { chosen.Id }, running.Wrapper.GetNetworkInterfaces().Where(i => i.IsIncluded).Select(i => i.Id));
                    Assert.Contains(RunningWrapper.QuickConnectAddress(running.Wrapper.GetQuickConnectCode()), addresses.DefaultIfEmpty(IPAddress.Any));

                    // null for the included list changes only the priority list.
                    running.Wrapper.SetNetworkInterfaces(null, new List<RFWinNetworkInterface> { chosen });
                    Assert.Equal(new[] { chosen.Id }, running.Wrapper.GetNetworkInterfaces().Where(i => i.IsPriority).Select(i => i.Id));
                    Assert.True(addresses.Length == 0 || addresses.Contains(RunningWrapper.QuickConnectAddress(running.Wrapper.GetQuickConnectCode())));
                }

                // null for both lists resets them: every interface included, none given priority.
                running.Wrapper.SetNetworkInterfaces(null, null);
                Assert.All(running.Wrapper.GetNetworkInterfaces(), i => Assert.True(i.IsIncluded && !i.IsPriority));
            }
        }

        [Fact]
        public void WebcamBecomesALocalCameraClientWithFrames()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                RFWinWebcamDevice webcam = running.Wrapper.GetWebcamDevices().Single();
                running.Wrapper.SetCameraCaptureDevice(webcam);
                running.Wrapper.ToggleCameraRecording(true);

                // The webcam shows up as a client of its own, with the device's Id and a
                // LocalCamera connection.
                RFWinClientConnection camera = (RFWinClientConnection)running.Recorder.WaitFor("ClientDidConnect")[0];
                Assert.Equal(RFWinClientConnectionType.LocalCamera, camera.connectionType);
                Assert.Equal(webcam.Id, camera.Id);
                running.Recorder.WaitFor("MirroringDidSetClientFrame");
                running.Recorder.WaitFor("HasMirroringPixelBuffer");

                running.Wrapper.ToggleCameraRecording(false);
                Assert.Equal(camera.Index, running.Recorder.WaitFor("ClientDidDisconnect")[0]);

                // With no device chosen the same webcam is still used. The predicate waits for a
                // second ClientDidConnect, because the first is still in the recorder.
                running.Wrapper.SetCameraCaptureDevice(null);
                running.Wrapper.ToggleCameraRecording(true);
                Assert.Equal(webcam.Id, ((RFWinClientConnection)running.Recorder.WaitFor("ClientDidConnect", a => running.Recorder.Calls("ClientDidConnect").Count == 2)[0]).Id);
            }
        }

        [Fact]
        public void RecordingAClientWritesItsFramesToAFile()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                int client = StandInSender.Connect(running.Wrapper, "iPhone", RFWinClientDeviceType.RFWinClientDeviceiPhone, RFWinClientConnectionType.AirPlayMirroring);
                // An 8x4 mirroring stream, which the two 8x4 frames below belong to.
                StandInSender.StartMirroring(running.Wrapper, client, 8, 4, 0);
                running.Wrapper.SetRecordingProperties(0, 0, 8, 4, 30, 0, 0, 0);
                running.Wrapper.StartRecordingClient(client, true);
                running.Recorder.WaitFor("RecorderChangedState", a => (RFServerWrapperRecorderState)a[1] == RFServerWrapperRecorderState.RFServerWrapperRecorderStateRecording);

                // Two colours, so each frame's bytes can be found in the file on their own; the
                // search expects the raw bytes unchanged in the recording.
                StandInSender.SendFrame(running.Wrapper, client, RunningWrapper.Frame(8, 4, 0xFF112233), 8, 4, false);
                StandInSender.SendFrame(running.Wrapper, client, RunningWrapper.Frame(8, 4, 0xFF445566), 8, 4, false);
                // Stopping only once progress reaches 2 keeps both frames in the recording.
                running.Recorder.WaitFor("RecorderProgress", a => (ulong)a[0] == 2);
                running.Wrapper.StopRecordingClient(client);

                object[] file = running.Recorder.WaitFor("RecorderHasFile");
                try
                {
                    Assert.Equal("avi", file[1]);
                    string recording = BitConverter.ToString(File.ReadAllBytes((string)file[0]));
                    Assert.Contains(BitConverter.ToString(RunningWrapper.Frame(8, 4, 0xFF112233)), recording);
                    Assert.Contains(BitConverter.ToString(RunningWrapper.Frame(8, 4, 0xFF445566)), recording);
                    running.Recorder.WaitFor("RecorderChangedState", a => (RFServerWrapperRecorderState)a[1] == RFServerWrapperRecorderState.RFServerWrapperRecorderStateInitial);
                }
                finally
                {
                    // The recording is deleted even when an assert fails.
                    File.Delete((string)file[0]);
                }
            }
        }

        [Fact]
        public void ScreenshotIsTheShownStreamsLastFrameTurnedAsABitmap()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                int client = StandInSender.Connect(running.Wrapper, "iPhone", RFWinClientDeviceType.RFWinClientDeviceiPhone, RFWinClientConnectionType.AirPlayMirroring);
                StandInSender.StartMirroring(running.Wrapper, client, 2, 1, 90);
                // No frame has arrived yet, so there is nothing to take.
                Assert.Null(running.Wrapper.TakeScreenshot(client));

                // The mirrored frame is sent before the video starts. After the video stops, the
                // screenshot must come from this frame, not the 6x3 video frame.
                StandInSender.SendFrame(running.Wrapper, client, new byte[] { 1, 1, 1, 255, 2, 2, 2, 255 }, 2, 1, false);
                StandInSender.StartVideo(running.Wrapper, client, 6, 3, 0, 60);
                StandInSender.SendFrame(running.Wrapper, client, RunningWrapper.Frame(6, 3, 0xFF0000FF), 6, 3, true);
                StandInSender.StopVideo(running.Wrapper, client);
                byte[] bitmap = running.Wrapper.TakeScreenshot(client);

                // BMP layout: width at byte 18, height at byte 22, and a negative height for
                // top-down rows, hence Math.Abs. The 2x1 frame turned 90 degrees becomes 1 wide
                // and 2 high, and its 8 pixel bytes follow the 54-byte header unchanged.
                Assert.Equal("BM", Encoding.ASCII.GetString(bitmap, 0, 2));
                Assert.Equal(1, BitConverter.ToInt32(bitmap, 18));
                Assert.Equal(2, Math.Abs(BitConverter.ToInt32(bitmap, 22)));
                Assert.Equal(new byte[] { 1, 1, 1, 255, 2, 2, 2, 255 }, bitmap.Skip(54));
            }
        }

        [Fact]
        public void LayoutTilesDevicesInsideTheScreenKeepingTheirShape()
        {
            // The phone is tall (390x844) and the tablet wide (1024x768); the tablet has
            // emphasizeFactor 2 against the phone's 1.
            RFWinLayoutScreen screen = new RFWinLayoutScreen { rect = new RFWinLayoutRect { x = 0, y = 0, width = 1920, height = 1080 } };
            RFWinLayoutDevice phone = new RFWinLayoutDevice { context = 1, desiredRect = new RFWinLayoutRect { width = 390, height = 844 }, emphasizeFactor = 1, fixedScale = 1, screen = screen };
            RFWinLayoutDevice tablet = new RFWinLayoutDevice { context = 2, desiredRect = new RFWinLayoutRect { width = 1024, height = 768 }, emphasizeFactor = 2, fixedScale = 1, screen = screen };

            new RFServerWrapper.RFServerWrapper().ComputeLayouts(new List<RFWinLayoutDevice> { phone, tablet }, new List<RFWinLayoutScreen> { screen }, true);

            foreach (RFWinLayoutDevice device in new[] { phone, tablet })
            {
                RFWinLayoutRect r = device.bestRect;
                // The 0.001 leeway absorbs floating-point rounding at the screen edges.
                Assert.True(r.x >= 0 && r.y >= 0 && r.x + r.width <= 1920.001 && r.y + r.height <= 1080.001);
                // The aspect ratio is kept to three decimals; e.g. the phone stays at about 0.462.
                Assert.Equal(device.desiredRect.width / device.desiredRect.height, r.width / r.height, 3);
            }

            // The two devices sit side by side and never overlap horizontally.
            Assert.True(phone.bestRect.x + phone.bestRect.width <= tablet.bestRect.x || tablet.bestRect.x + tablet.bestRect.width <= phone.bestRect.x);
            Assert.True(tablet.bestRect.height > phone.bestRect.height);
        }

        [Fact]
        public void LayoutKeepsAnArrangedScreenUnlessForcedAndAHalfSizeWindowAtHalfItsContent()
        {
            RFWinLayoutScreen screen = new RFWinLayoutScreen { rect = new RFWinLayoutRect { width = 1000, height = 1000 } };
            // bestRect starts equal to currentRect, as for a device the user has already placed.
            RFWinLayoutDevice placed = new RFWinLayoutDevice { currentRect = new RFWinLayoutRect { x = 10, y = 10, width = 300, height = 150 }, desiredRect = new RFWinLayoutRect { width = 400, height = 200 }, emphasizeFactor = 1, screen = screen, scaleMode = RFWinLayoutScaleMode.RFWinLayoutScaleModeHalf };
            placed.bestRect = placed.currentRect;
            RFServerWrapper.RFServerWrapper wrapper = new RFServerWrapper.RFServerWrapper();

            // Without force, the placed device keeps its 300-wide rect rather than its 400-wide
            // desired one.
            wrapper.ComputeLayouts(new List<RFWinLayoutDevice> { placed }, new List<RFWinLayoutScreen> { screen }, false);
            Assert.Equal(300, placed.bestRect.width);

            // Forced, half scale makes 400x200 into 200x100, centred in 1000x1000: x = (1000 -
            // 200) / 2 = 400, y = (1000 - 100) / 2 = 450.
            wrapper.ComputeLayouts(new List<RFWinLayoutDevice> { placed }, new List<RFWinLayoutScreen> { screen }, true);
            Assert.Equal(new[] { 400, 450, 200, 100 }, new[] { placed.bestRect.x, placed.bestRect.y, placed.bestRect.width, placed.bestRect.height }.Select(v => (int)Math.Round(v)));
        }

        [Fact]
        public void QRPixelsEncodeTheQuickConnectCode()
        {
            using (RunningWrapper running = new RunningWrapper(run: false))
            {
                // All interfaces, and an unknown one that falls back to IPAddress.Any; the QR code
                // must hold the quick-connect code in both cases.
                foreach (List<RFWinNetworkInterface> chosen in new[] { null, new List<RFWinNetworkInterface> { new RFWinNetworkInterface { Id = "no such interface" } } })
                {
                    running.Wrapper.SetNetworkInterfaces(chosen, null);
                    byte[] pixels = null;
                    int width = 0, height = 0;
                    running.Wrapper.GetQuickConnectQRPixels(ref pixels, ref width, ref height);

                    // The pixels are 32-bit BGRA, width by height.
                    ZXing.BinaryBitmap image = new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(new ZXing.RGBLuminanceSource(pixels, width, height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32)));
                    Assert.Equal(running.Wrapper.GetQuickConnectCode(), new ZXing.QrCode.QRCodeReader().decode(image).Text);
                }
            }
        }

        [Fact]
        public void RemotePairsWithTheRightCodeOnly()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                running.Wrapper.SetEnableReflectorRemoteBroadcast(true);
                running.Wrapper.SetEnableReflectorStudentBroadcast(true);
                // The pairing code travels with the request; RemoteAuthorization reports the name
                // and the remote's id while the code is pending.
                int director = StandInRemote.RequestPairing(running.Wrapper, "Teacher's Mac", "4321", true);
                Assert.Equal(new object[] { "Teacher's Mac", director }, running.Recorder.WaitFor("RemoteAuthorization"));
                running.Wrapper.SendRemotePairCode("1234", director);
                // A wrong code is answered with a RemoteAuthorization whose id is -1, and no
                // director connects.
                running.Recorder.WaitFor("RemoteAuthorization", a => (int)a[1] == -1);
                Assert.False(running.Wrapper.IsDirectorConnected());

                director = StandInRemote.RequestPairing(running.Wrapper, "Teacher's Mac", "4321", true);
                running.Wrapper.SendRemotePairCode("4321", director);
                running.Recorder.WaitFor("RemoteDidConnect");
                Assert.True(running.Wrapper.IsDirectorConnected());
                Assert.Equal("Teacher's Mac", running.Wrapper.GetConnectedDirectorName());

                int student = StandInRemote.RequestPairing(running.Wrapper, "Student iPad", "1111", false);
                running.Wrapper.DenyRemotePairing(student);
                // The count takes in every RemoteAuthorization recorded in this test; waiting for
                // the sixth makes sure the denial is the one matched, not the earlier -1.
                running.Recorder.WaitFor("RemoteAuthorization", a => (int)a[1] == -1 && running.Recorder.Calls("RemoteAuthorization").Count == 6);
                Assert.Equal(0, running.Wrapper.NumberOfStudentsConnected());
                Assert.False(StandInRemote.IsPaired(running.Wrapper, student));
            }
        }

        [Fact]
        public void DirectorChangesAClientThroughTheRemoteCallbacks()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                running.Wrapper.SetEnableReflectorRemoteBroadcast(true);
                int director = StandInRemote.RequestPairing(running.Wrapper, "Director", "0000", true);
                running.Wrapper.SendRemotePairCode("0000", director);
                running.Recorder.WaitFor("RemoteDidConnect");
                int client = StandInSender.Connect(running.Wrapper, "iPhone", RFWinClientDeviceType.RFWinClientDeviceiPhone, RFWinClientConnectionType.AirPlayMirroring);

                Assert.True(StandInRemote.SetFrame(running.Wrapper, director, client, "iPhone:Black"));
                Assert.Equal("iPhone:Black", ((RFWinClientConnection)running.Recorder.WaitFor("RemoteUpdateFrame")[0]).DeviceFrameString);
                Assert.True(StandInRemote.SetVisibility(running.Wrapper, director, client, false));
                Assert.False(((RFWinClientConnection)running.Recorder.WaitFor("RemoteUpdateVisibility")[0]).IsVisible);
                // 99 is no connected client, so the scale request is refused.
                Assert.False(StandInRemote.SetScale(running.Wrapper, director, 99, RFWinLayoutScaleMode.RFWinLayoutScaleModeHalf));
            }
        }

        [Fact]
        public void DittoReceiverPairsWithARoomAndClears()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                Assert.True(running.Wrapper.RequestDittoStatus());
                Assert.Equal(WinDTReceiverStatus.WinDTReceiverStatusNone, running.Recorder.WaitFor("DittoStatusChanged")[0]);

                Assert.True(running.Wrapper.RequestDittoGeneratePairingCode());
                string code = (string)running.Recorder.WaitFor("DittoPairingCodeChanged")[0];
                running.Recorder.WaitFor("DittoStatusChanged", a => (WinDTReceiverStatus)a[0] == WinDTReceiverStatus.WinDTReceiverStatusHasCodeNeedsPaired);
                Assert.Equal(code, running.Wrapper.GetDittoPairingCode());

                // The portal refuses a code the receiver never generated.
                Assert.False(StandInDittoPortal.LinkPairingCode("WRONG1", "Lincoln High", "Room 101"));
                Assert.True(StandInDittoPortal.LinkPairingCode(code, "Lincoln High", "Room 101"));
                running.Recorder.WaitFor("DittoStatusChanged", a => (WinDTReceiverStatus)a[0] == WinDTReceiverStatus.WinDTReceiverStatusPairedAndLinkedToRoom);
                Assert.Equal("Room 101", running.Recorder.WaitFor("DittoRoomNameChanged")[0]);
                Assert.Equal(StandInDittoPortal.RoomCode("Lincoln High", "Room 101"), running.Recorder.WaitFor("DittoRoomCodeChanged")[0]);
                Assert.Equal("Lincoln High", running.Wrapper.GetDittoOrganizationName());

                // Statuses are counted before clearing, so the first one after it can be picked
                // out and checked.
                int statusesBeforeClearing = running.Recorder.Calls("DittoStatusChanged").Count;
                Assert.True(running.Wrapper.ClearDittoPairing());
                running.Recorder.WaitFor("DittoStatusChanged", a => running.Recorder.Calls("DittoStatusChanged").Count > statusesBeforeClearing);
                Assert.Equal(WinDTReceiverStatus.WinDTReceiverStatusNone, running.Recorder.Calls("DittoStatusChanged")[statusesBeforeClearing][0]);
                Assert.Null(running.Wrapper.GetDittoRoomName());
            }
        }

        [Fact]
        public void DittoPreGeneratedCodePairsOnlyWithItsToken()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                string[] codeAndToken = StandInDittoPortal.PreGeneratePairingCode("Lincoln High", "Gym");
                // A wrong token is still accepted as a request. The failure comes later, as
                // UnableToAutoPair with an error message.
                Assert.True(running.Wrapper.PairWithCodeAndToken(codeAndToken[0], "not the token"));
                running.Recorder.WaitFor("DittoStatusChanged", a => (WinDTReceiverStatus)a[0] == WinDTReceiverStatus.WinDTReceiverStatusUnableToAutoPair);
                Assert.False(string.IsNullOrEmpty(running.Wrapper.GetDittoLastErrorMessage()));

                Assert.True(running.Wrapper.PairWithCodeAndToken(codeAndToken[0], codeAndToken[1]));
                running.Recorder.WaitFor("DittoStatusChanged", a => (WinDTReceiverStatus)a[0] == WinDTReceiverStatus.WinDTReceiverStatusPairedAndLinkedToRoom);
                Assert.Equal("Gym", running.Wrapper.GetDittoRoomName());
            }
        }

        [Fact]
        public void DittoRoomChangesReachTheReceiver()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                // The deployment code must be known to the portal before the receiver pairs with
                // it.
                StandInDittoPortal.AddDeploymentCode("org-7", "deploy-7", "Riverside");
                running.Wrapper.PairWithOrganizationDeploymentCode("org-7", "deploy-7", "Library", "Front Desk");
                running.Recorder.WaitFor("DittoStatusChanged", a => (WinDTReceiverStatus)a[0] == WinDTReceiverStatus.WinDTReceiverStatusPairedAndLinkedToRoom);
                Assert.Equal("Front Desk", running.Wrapper.GetDittoReceiverName());

                StandInDittoPortal.SetBranding("Riverside", "Library", "BackgroundColor", "#123456");
                Assert.Equal("#123456", running.Recorder.WaitFor("DittoBrandingBackgroundColorChanged")[0]);
                StandInDittoPortal.SetSetting("Riverside", "Library", "GeneralBroadcastName", "Library TV");
                Assert.Equal("Library TV", running.Recorder.WaitFor("DittoSettingsGeneralBroadcastNameChanged")[0]);
                running.Recorder.WaitFor("DittoSettingsChangedEndTransaction");

                StandInDittoPortal.StartAlert("Riverside", "Library", "77", "Fire drill", "Leave the building", "Use the stairs", WinDTAlertSeverity.WinDTAlertSeveritySevere, "");
                object[] alert = running.Recorder.WaitFor("DittoAlertStarted");
                // DittoAlertStarted carries the alert id at 0, the title at 8 and the severity at
                // 13.
                Assert.Equal(new object[] { "77", "Fire drill", WinDTAlertSeverity.WinDTAlertSeveritySevere }, new[] { alert[0], alert[8], alert[13] });
                Assert.True(running.Wrapper.ReportAlertDisplayStatus("77", true, "0", WinDTAlertDisplayScreenState.WinDTAlertDisplayScreenStateOn, null));
                Assert.Single(StandInDittoPortal.AlertReports("Riverside", "Library"));
                StandInDittoPortal.StopAlert("Riverside", "Library");
                running.Recorder.WaitFor("DittoAlertStopped");
            }
        }

        [Fact]
        public void AdsShowOnceOfferedUntilIgnored()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                // Offered as 250 then 300; DisplayAd reports the two numbers in the other order,
                // 300 then 250.
                StandInAdService.OfferAd("https://ads.example/spring.png", 250, 300, "https://ads.example/spring", "Spring sale");
                StandInAdService.OfferAd("https://ads.example/summer.png", 250, 300, "https://ads.example/summer", "Summer sale");
                try
                {
                    running.Wrapper.CheckForAds();
                    Assert.Equal(new object[] { "https://ads.example/spring.png", 300, 250, "https://ads.example/spring", "Spring sale" }, running.Recorder.WaitFor("DisplayAd"));

                    running.Wrapper.IgnoreAd("https://ads.example/spring.png");
                    running.Wrapper.CheckForAds();
                    // With spring ignored, the next check shows summer; clearing the ignored list
                    // brings spring back.
                    running.Recorder.WaitFor("DisplayAd", a => running.Recorder.Calls("DisplayAd").Count == 2);
                    Assert.Equal("https://ads.example/summer.png", running.Recorder.Calls("DisplayAd")[1][0]);
                    running.Wrapper.ClearIgnoredAds();
                    running.Wrapper.CheckForAds();
                    running.Recorder.WaitFor("DisplayAd", a => running.Recorder.Calls("DisplayAd").Count == 3);
                    Assert.Equal("https://ads.example/spring.png", running.Recorder.Calls("DisplayAd")[2][0]);
                }
                finally
                {
                    // The offered ads are withdrawn even when an assert fails, so no other test
                    // sees them.
                    StandInAdService.WithdrawAds();
                }
            }
        }

        [Fact]
        public void AudioSenderReportsSongAndArtwork()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                int client = StandInSender.Connect(running.Wrapper, "Kitchen iPhone", RFWinClientDeviceType.RFWinClientDeviceiPhone, RFWinClientConnectionType.AirPlayAudio);
                StandInSender.StartAudio(running.Wrapper, client);
                Assert.Equal(new object[] { client, RFWinClientStreaming.RFWinClientStreamingAudio }, running.Recorder.WaitFor("ClientDidChangeStreamingState"));

                StandInSender.SendSongInfo(running.Wrapper, client, "Artist", "Album", "Track", new byte[] { 1, 2, 3 });
                Assert.Equal(new object[] { client, "Artist", "Album", "Track" }, running.Recorder.WaitFor("AudioHasSongInfo"));
                Assert.Equal(new byte[] { 1, 2, 3 }, running.Recorder.WaitFor("AudioHasAlbumArtwork")[1]);
            }
        }

        [Fact]
        public void VoiceOverReportsTheMicrophoneLevelAtItsVolume()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                RFWinAudioInputDevice microphone = running.Wrapper.GetAudioInputDevices().Single();
                running.Wrapper.StartRecordingVoiceOver(microphone.Id);
                // At the default volume the microphone gives a rating above 0; at volume 0 the
                // rating drops to 0.
                Assert.True((int)running.Recorder.WaitFor("HasVoiceRating")[0] > 0);

                running.Wrapper.SetVoiceOverVolume(0);
                running.Recorder.WaitFor("HasVoiceRating", a => (int)a[0] == 0);
                running.Wrapper.StopRecordingVoiceOver();
            }
        }

        [Fact]
        public void ModeratorPairsThroughItsCodeUntilClearedAndApprovesAWaitingDevice()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                // In prompt mode a new client starts hidden and asks for permission before it is
                // shown.
                running.Wrapper.SetDeviceStartupVisibilityMode(RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityPrompt);
                int client = StandInSender.Connect(running.Wrapper, "Guest iPad", RFWinClientDeviceType.RFWinClientDeviceiPad, RFWinClientConnectionType.AirPlayMirroring);
                RFWinClientConnection waiting = (RFWinClientConnection)running.Recorder.WaitFor("ClientWantsVisibilityPermission")[0];
                Assert.False(waiting.IsVisible);

                // A moderator's code is shown with true. A second moderator is refused until
                // ClearPairedModerators.
                Assert.True(StandInModerator.ShowCode(running.Wrapper, "Moderator", "8642"));
                Assert.Equal(new object[] { "8642", true }, running.Recorder.WaitFor("ShowOnScreenCode"));
                Assert.False(StandInModerator.ShowCode(running.Wrapper, "Moderator", "1357"));
                running.Wrapper.ClearPairedModerators();
                Assert.True(StandInModerator.ShowCode(running.Wrapper, "Moderator", "1357"));

                StandInModerator.Approve(running.Wrapper, client, true);
                // An approval from the moderator arrives through DittoRemoteUpdateVisibility, not
                // RemoteUpdateVisibility.
                RFWinClientConnection approved = (RFWinClientConnection)running.Recorder.WaitFor("DittoRemoteUpdateVisibility")[0];
                Assert.True(approved.IsVisible);
                Assert.Contains("Guest iPad", StandInModerator.DeviceNames(running.Wrapper));
            }
        }

        [Fact]
        public void LogLinesGoToTheDataFolderAtTheirLevel()
        {
            using (RunningWrapper running = new RunningWrapper(run: false))
            {
                string log = Path.Combine(running.DataFolder, "Reflector 4.log");
                Squirrels.Logger.SetLoggingLevel(Squirrels.LogLevel.I);
                Squirrels.Logger.I("TEST", "[UX] shown at info");
                Squirrels.Logger.D("TEST", "[UX] hidden at info");
                Squirrels.Logger.SetLoggingLevel(Squirrels.LogLevel.Off);
                Squirrels.Logger.E("TEST", "[UX] hidden when off");
                Squirrels.Logger.SetLoggingLevel(Squirrels.LogLevel.I);

                string text = File.ReadAllText(log);
                Assert.Contains("[I] TEST: [UX] shown at info", text);
                Assert.DoesNotContain("hidden", text);
            }
        }
    }
}
