/*
 * Test support for driving the wrapper as it runs in the application. A collection fixture owns a
 * temporary root folder and deletes it after the last test. CallbackRecorder is a RealProxy that
 * stands in for the callback interface: it logs each call and wakes any thread waiting for one.
 * RunningWrapper points the data-folder environment variables at a fresh subfolder, attaches the
 * recorder, sets up and registers the wrapper, then runs it on its own thread and blocks until
 * DidStart arrives. Parallel test runs are disabled because those environment variables are shared
 * by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using RFServerWrapper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Reflector.Tests
{
    /// <summary>
    /// The folder the tests' wrappers keep their data and logs in, deleted when the last test has run.
    /// </summary>
    public sealed class TestDataFolder : IDisposable
    {
        /// <summary>
        /// A random GUID gives each process its own root, so separate test runs never share data.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ReflectorTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(Root))
            {
                // The recursive delete also removes every wrapper's subfolder beneath the root.
                Directory.Delete(Root, true);
            }
        }
    }

    [CollectionDefinition("Reflector")]
    public class ReflectorCollection : ICollectionFixture<TestDataFolder>
    {
    }

    /// <summary>
    /// Records every callback a wrapper raises (name and arguments), as MainWindow would receive them.
    /// </summary>
    public class CallbackRecorder : RealProxy
    {
        private readonly List<KeyValuePair<string, object[]>> calls = new List<KeyValuePair<string, object[]>>();

        public CallbackRecorder(Type callbackType) : base(callbackType)
        {
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            lock (this.calls)
            {
                // The prefixes are stripped so that, for example, a method named
                // RFServerWrapperDidStart is recorded as DidStart, the key that WaitFor and Calls
                // look up.
                this.calls.Add(new KeyValuePair<string, object[]>(call.MethodName.Replace("RFServerWrapper", "").Replace("SQLicense", ""), call.Args));
                // This wakes threads blocked in WaitFor so they scan the list again.
                Monitor.PulseAll(this.calls);
            }

            Type returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            // Value-type returns get their default, such as false or 0, because a null return
            // there would fail; void and reference types return null.
            object result = returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }

        public List<object[]> Calls(string name)
        {
            lock (this.calls)
            {
                // A copy is built under the lock, so callers can enumerate it while new callbacks
                // keep arriving.
                return this.calls.Where(c => c.Key == name).Select(c => c.Value).ToList();
            }
        }

        public List<string> Names()
        {
            lock (this.calls)
            {
                return this.calls.Select(c => c.Key).ToList();
            }
        }

        /// <summary>
        /// Waits for a callback (matching the condition) and returns its arguments; fails after 10 s.
        /// </summary>
        public object[] WaitFor(string name, Func<object[], bool> condition = null)
        {
            // The deadline is fixed once, so repeated wake-ups cannot stretch the total wait past
            // 10 s.
            DateTime end = DateTime.Now.AddSeconds(10);
            lock (this.calls)
            {
                while (true)
                {
                    KeyValuePair<string, object[]> found = this.calls.FirstOrDefault(c => c.Key == name && (condition == null || condition(c.Value)));
                    // A default KeyValuePair has a null Key, which marks no match. The earliest
                    // matching call wins, even one recorded before WaitFor was called.
                    if (found.Key != null)
                    {
                        return found.Value;
                    }

                    TimeSpan left = end - DateTime.Now;
                    Assert.True(left > TimeSpan.Zero, "No " + name + " callback; got: " + string.Join(", ", this.calls.Select(c => c.Key)));
                    // Wait releases the lock until a pulse or the remaining time runs out, then
                    // takes it back before the next scan.
                    Monitor.Wait(this.calls, left);
                }
            }
        }
    }

    /// <summary>
    /// A wrapper created, set up and run as MainWindow does, on its own data folder.
    /// </summary>
    public sealed class RunningWrapper : IDisposable
    {
        public readonly CallbackRecorder Recorder = new CallbackRecorder(typeof(IRFServerWrapperCallback));

        public readonly RFServerWrapper.RFServerWrapper Wrapper = new RFServerWrapper.RFServerWrapper();

        public readonly string DataHome;

        private Thread serverThread;

        public RunningWrapper(string dataHome = null, bool run = true)
        {
            this.DataHome = dataHome ?? Path.Combine(TestDataFolder.Root, Guid.NewGuid().ToString("N"));
            // Both variables are set because either one may decide where the wrapper keeps its
            // data.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.DataHome);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", this.DataHome);
            this.Wrapper.SetNativeCallback((IRFServerWrapperCallback)this.Recorder.GetTransparentProxy());
            this.Wrapper.Setup(false, false, false, false);
            this.Wrapper.RegisterInstance();
            if (run)
            {
                this.Run();
            }
        }

        /// <summary>
        /// This is built from LocalApplicationData on each access, not from DataHome.
        /// </summary>
        public string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Squirrels", "Reflector 4");

        public void Run()
        {
            // Run returns only once DidStart has been recorded, and fails after 10 s.
            this.serverThread = new Thread(() => this.Wrapper.NativeRun("Test Receiver", null, RFServerWrapperOptimizeMode.RFServerWrapperOptimizeDefault));
            this.serverThread.Start();
            this.Recorder.WaitFor("DidStart");
        }

        public bool Stop()
        {
            this.Wrapper.SetIsClosing();
            this.Wrapper.NativeStop();
            // Returns true if the server was never run or its thread ended within 5 s. Dispose
            // ignores this result.
            return this.serverThread == null || this.serverThread.Join(5000);
        }

        public void Dispose()
        {
            this.Stop();
            this.Wrapper.NativeDestroy();
        }

        /// <summary>
        /// The IPv4 address a Quick Connect code is made from (the address as a number in base 30).
        /// </summary>
        public static IPAddress QuickConnectAddress(string code)
        {
            // Uses a 30-symbol alphabet of digits and letters without I, L, O and U, with one to
            // seven characters.
            Assert.Matches("^[0-9A-HJKMNP-TV-X]{1,7}$", code);
            // Example: the code "10" gives 1*30+0 = 30. The cast to uint keeps only the low 32
            // bits.
            long value = code.Aggregate(0L, (number, digit) => number * 30 + "0123456789ABCDEFGHJKMNPQRSTVWX".IndexOf(digit));
            // On a little-endian machine the reversal puts the bytes in network order, so 30
            // becomes 0.0.0.30.
            return new IPAddress(BitConverter.GetBytes((uint)value).Reverse().ToArray());
        }

        /// <summary>
        /// The IPv4 addresses of the machine's interfaces that are up (of the one with that id, when given).
        /// </summary>
        public static IPAddress[] MachineAddresses(string interfaceId = null)
        {
            // Interfaces that are down and loopback interfaces are skipped, and only IPv4
            // addresses are kept.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && (interfaceId == null || n.Id == interfaceId))
                .SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(a => a.Address))
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                .ToArray();
        }

        /// <summary>
        /// A frame of one colour, BGRA.
        /// </summary>
        public static byte[] Frame(int width, int height, uint bgra)
        {
            // Four bytes per pixel, so a 2x2 frame needs 16 bytes.
            byte[] pixels = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                // Bytes are written in machine order. On a little-endian machine 0xFF112233
                // becomes 33, 22, 11, FF, so B=0x33, G=0x22, R=0x11 and A=0xFF.
                BitConverter.GetBytes(bgra).CopyTo(pixels, i);
            }

            return pixels;
        }
    }
}
