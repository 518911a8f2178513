using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using RFServerWrapper;
using RFServerWrapper.StandIn;
using Xunit;

namespace Reflector.Tests
{
    /// <summary>
    /// RFServerWrapper driven as MainWindow drives it, on the stand-in of the native server.
    /// </summary>
    [Collection("Reflector")]
    public class ServerWrapperTests
    {
        [Fact]
        public void ReceiverStartsAndStops()
        {
            // No using block here, so the test owns the teardown: Stop must succeed and flip
            // GetIsRunning before NativeDestroy releases the native server.
            RunningWrapper running = new RunningWrapper();
            Assert.True(running.Wrapper.GetIsRunning());

            Assert.True(running.Stop());
            Assert.False(running.Wrapper.GetIsRunning());
            running.Wrapper.NativeDestroy();
        }

        [Fact]
        public void SenderConnectsPlaysVideoAndLeaves()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                // Connect returns the client index the wrapper will use in its callbacks; the next
                // assertion requires indexes that are positive and distinct.
                int phone = StandInSender.Connect(running.Wrapper, "Jane's iPhone", RFWinClientDeviceType.RFWinClientDeviceiPhone12, RFWinClientConnectionType.AirPlayVideo);
                int tablet = StandInSender.Connect(running.Wrapper, "Pixel Tablet", RFWinClientDeviceType.RFWinClientDeviceCast16_10, RFWinClientConnectionType.CastMedia);
                Assert.True(phone > 0 && tablet > 0 && phone != tablet);

                // Two clients connect, so the predicate picks out the ClientDidConnect call whose
                // connection has the phone's index rather than taking the first one recorded.
                RFWinClientConnection connected = (RFWinClientConnection)running.Recorder.WaitFor("ClientDidConnect", a => ((RFWinClientConnection)a[0]).Index == phone)[0];
                Assert.Equal("Jane's iPhone", connected.Name);
                Assert.Equal(RFWinClientDeviceType.RFWinClientDeviceiPhone12, connected.DeviceType);
                Assert.False(string.IsNullOrEmpty(connected.Id));

                // Rotation is passed as 90 here. The expected frame swaps the sides, so a 1920 by
                // 1080 stream is reported as 1080 wide and 1920 high, with the orientation
                // reported as PortraitBottom.
                Assert.True(StandInSender.StartVideo(running.Wrapper, phone, 1920, 1080, 90, 60));
                RFWinClientConnection framed = (RFWinClientConnection)running.Recorder.WaitFor("VideoDidSetClientFrame")[0];
                Assert.Equal(new[] { 1080, 1920 }, new[] { framed.Width, framed.Height });
                Assert.Equal((int)RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitBottom, framed.Orientation);
                // The streaming-state callback carries the client index and the new streaming
                // kind, compared as a pair.
                Assert.Equal(new object[] { phone, RFWinClientStreaming.RFWinClientStreamingVideo }, running.Recorder.WaitFor("ClientDidChangeStreamingState"));

                StandInSender.SendFrame(running.Wrapper, phone, RunningWrapper.Frame(16, 9, 0xFF0000FF), 16, 9, true);
                StandInSender.SendFrame(running.Wrapper, phone, RunningWrapper.Frame(16, 9, 0xFF0000FF), 16, 9, true);
                // Two frames are sent, yet exactly one HasVideoPixelBuffer call is expected to be
                // recorded.
                Assert.Single(running.Recorder.Calls("HasVideoPixelBuffer"));

                // Both clients count as active. After the phone leaves, its index looks up as
                // null, the tablet keeps its name, and the count drops to 1.
                Assert.Equal(2, running.Wrapper.GetActiveConnections());
                Assert.True(StandInSender.Disconnect(running.Wrapper, phone));
                Assert.Equal(phone, running.Recorder.WaitFor("ClientDidDisconnect")[0]);
                Assert.Null(running.Wrapper.GetClientWithIndex(phone));
                Assert.Equal("Pixel Tablet", running.Wrapper.GetClientWithIndex(tablet).Name);
                Assert.Equal(1, running.Wrapper.GetActiveConnections());
            }
        }

        [Fact]
        public void SenderRenamesSendsAThumbnailMirrorsTurnedAndLeavesVideoForMirroring()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                int tablet = StandInSender.Connect(running.Wrapper, "iPad", RFWinClientDeviceType.RFWinClientDeviceiPad, RFWinClientConnectionType.AirPlayMirroring);
                // Renaming raises ClientNameChanged with the index, and the new name is then
                // returned by a fresh lookup.
                Assert.True(StandInSender.Rename(running.Wrapper, tablet, "Jane's iPad"));
                Assert.Equal(tablet, running.Recorder.WaitFor("ClientNameChanged")[0]);
                Assert.Equal("Jane's iPad", running.Wrapper.GetClientWithIndex(tablet).Name);

                Assert.True(StandInSender.SendThumbnail(running.Wrapper, tablet, new byte[] { 1, 2, 3 }));
                // Argument 1 of HasThumbnailPreview is the image bytes, passed through unchanged.
                Assert.Equal(new byte[] { 1, 2, 3 }, running.Recorder.WaitFor("HasThumbnailPreview")[1]);

                Assert.True(StandInSender.StartMirroring(running.Wrapper, tablet, 2, 1, 90));
                // A 2 by 1 frame in four-byte pixels is sent with a mirroring rotation of 90, so
                // the window is sized 1 by 2 to hold the turned image.
                StandInSender.SendFrame(running.Wrapper, tablet, new byte[] { 1, 1, 1, 255, 2, 2, 2, 255 }, 2, 1, false);
                Assert.True(running.Wrapper.RendererMirroringSetWindowSize(tablet, 1, 2) && running.Wrapper.RendererMirroringRender(tablet));
                IntPtr backBuffer = IntPtr.Zero;
                running.Wrapper.RendererMirroringGetBackBuffer(tablet, ref backBuffer);
                // ReadInt32 uses native byte order. On a little-endian machine, the bytes
                // 1,1,1,255 read back as 0xFF010101, so each pixel is expected to arrive in order
                // at offsets 0 and 4.
                Assert.Equal(new[] { 0xFF010101, 0xFF020202 }, new[] { (uint)Marshal.ReadInt32(backBuffer), (uint)Marshal.ReadInt32(backBuffer, 4) });

                Assert.True(StandInSender.StartVideo(running.Wrapper, tablet, 1920, 1080, 0, 60));
                Assert.True(StandInSender.StopVideo(running.Wrapper, tablet));
                // After a video session ends on a client that was mirroring, the last streaming
                // state goes back to Mirroring, and no VideoDidStop event is raised.
                Assert.Equal(new object[] { tablet, RFWinClientStreaming.RFWinClientStreamingMirroring }, running.Recorder.Calls("ClientDidChangeStreamingState").Last());
                Assert.Empty(running.Recorder.Calls("VideoDidStop"));
            }
        }

        [Fact]
        public void SettingsAreKeptInTheKVStoreAcrossWrappers()
        {
            string dataHome;
            // run: false keeps the server from starting; only the KV store is needed.
            using (RunningWrapper running = new RunningWrapper(run: false))
            {
                dataHome = running.DataHome;
                running.Wrapper.SetValueInKVStore("BroadcastName", "Room 12", false, false);
                running.Wrapper.SetValueInKVStore("AirPlayPassword", "secret", true, true);
                running.Wrapper.SetValueInKVStore("Temporary", "x", false, false);
                running.Wrapper.ClearValueInKVStore("Temporary", false);

                // Each read passes a flag, and a value is found only when that flag matches the
                // one it was stored with. A mismatched flag yields null.
                Assert.Null(running.Wrapper.GetValueFromSQKVStore("BroadcastName", true));
                Assert.Null(running.Wrapper.GetValueFromSQKVStore("AirPlayPassword", false));
            }

            // A second wrapper on the same data directory must see the stored values, while the
            // cleared key stays absent.
            using (RunningWrapper later = new RunningWrapper(dataHome, false))
            {
                Assert.Equal("Room 12", later.Wrapper.GetValueFromSQKVStore("BroadcastName", false));
                Assert.Equal("secret", later.Wrapper.GetValueFromSQKVStore("AirPlayPassword", true));
                Assert.Null(later.Wrapper.GetValueFromSQKVStore("Temporary", false));
            }
        }

        [Fact]
        public void LicenceServerRequestsAreRefused()
        {
            using (RunningWrapper running = new RunningWrapper(run: false))
            {
                // The recorder serves as the callback interface through its transparent proxy, so
                // it logs each callback the validation object makes.
                CallbackRecorder licence = new CallbackRecorder(typeof(Squirrels.ISQLicenseValidationCallback));
                Squirrels.SQLicenseValidation validation = new Squirrels.SQLicenseValidation((Squirrels.ISQLicenseValidationCallback)licence.GetTransparentProxy());
                validation.PhoneHome("ABCD-EFGH-IJKL-MNOP", "4.1.4");
                validation.ValidateBL("ABCD-EFGH-IJKL-MNOP", "4.1.4");

                // Both requests have to end in their failure callbacks, and no success callback
                // may be recorded for either.
                licence.WaitFor("PhoneHomeDidFailCallback");
                licence.WaitFor("ValidateDidFailCallback");
                Assert.DoesNotContain("ValidateDidSucceedCallback", licence.Names());
                Assert.DoesNotContain("PhoneHomeDidSucceedCallback", licence.Names());
            }
        }

        [Fact]
        public void VideoOfAClientIsPausedPlayedAndSought()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                int client = StandInSender.Connect(running.Wrapper, "Apple TV app", RFWinClientDeviceType.RFWinClientDeviceiPad, RFWinClientConnectionType.AirPlayVideo);
                StandInSender.StartVideo(running.Wrapper, client, 1280, 720, 0, 120);
                // Starting video leaves the client playing. Pausing is confirmed by waiting for a
                // VideoDidChangeState whose argument 1 is the Paused state.
                Assert.True(running.Wrapper.GetIsPlayingVideoForClient(client));

                running.Wrapper.PauseVideoForClient(client);
                running.Recorder.WaitFor("VideoDidChangeState", a => (int)a[1] == (int)RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePaused);
                Assert.False(running.Wrapper.GetIsPlayingVideoForClient(client));

                running.Wrapper.SeekVideoForClient(42.5, client);
                // VideoDidSeek reports the client index and the position exactly as it was sought.
                Assert.Equal(new object[] { client, 42.5 }, running.Recorder.WaitFor("VideoDidSeek"));

                running.Wrapper.PlayVideoForClient(client);
                // The predicate ignores its argument and waits until three state changes are
                // recorded. The assertion after it reads the third call's state, expected to be
                // Playing.
                running.Recorder.WaitFor("VideoDidChangeState", a => running.Recorder.Calls("VideoDidChangeState").Count == 3);
                Assert.Equal((int)RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStatePlaying, running.Recorder.Calls("VideoDidChangeState")[2][1]);
                Assert.True(running.Wrapper.GetIsPlayingVideoForClient(client));
            }
        }

        [Fact]
        public unsafe void ClientsAreShownHiddenAndAtMostOneIsEmphasized()
        {
            using (RunningWrapper running = new RunningWrapper())
            {
                int first = StandInSender.Connect(running.Wrapper, "One", RFWinClientDeviceType.RFWinClientDeviceiPhone, RFWinClientConnectionType.AirPlayMirroring);
                int second = StandInSender.Connect(running.Wrapper, "Two", RFWinClientDeviceType.RFWinClientDeviceiPhone, RFWinClientConnectionType.AirPlayMirroring);

                running.Wrapper.SetClientVisibility(first, false);
                // The connection is built straight from the wrapper's server handle and index, so
                // visibility is read back from the server rather than from a cached object.
                Assert.False(new RFWinClientConnection(running.Wrapper.server, first).IsVisible);
                Assert.True(new RFWinClientConnection(running.Wrapper.server, second).IsVisible);

                // Emphasizing the second client removes emphasis from the first, so at most one
                // client is emphasized. Clearing the second then leaves none.
                running.Wrapper.SetClientEmphasized(first, true);
                running.Wrapper.SetClientEmphasized(second, true);
                Assert.False(running.Wrapper.GetClientEmphasized(first));
                Assert.True(running.Wrapper.GetClientEmphasized(second));

                running.Wrapper.SetClientEmphasized(second, false);
                Assert.False(running.Wrapper.GetClientEmphasized(second));
            }
        }

        [Fact]
        public void QuickConnectCodeComesFromTheBroadcastAddressOnceSetUp()
        {
            // A wrapper that was never set up gives an empty quick-connect code.
            Assert.Equal("", new RFServerWrapper.RFServerWrapper().GetQuickConnectCode());
            using (RunningWrapper running = new RunningWrapper(run: false))
            {
                // The code is decoded back into an address, which must be one of the machine's
                // addresses. If the machine has none, DefaultIfEmpty makes IPAddress.Any the only
                // match.
                IPAddress address = RunningWrapper.QuickConnectAddress(running.Wrapper.GetQuickConnectCode());
                Assert.Contains(address, RunningWrapper.MachineAddresses().DefaultIfEmpty(IPAddress.Any));
            }
        }
    }
}
