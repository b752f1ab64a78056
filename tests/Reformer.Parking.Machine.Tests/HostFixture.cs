using ACS_Parking.Commons;
using ACS_Parking.Commons.VideoRecognition;
using ACS_Parking.DAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Reformer.Parking.Machine;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Reformer.Parking.Machine.Tests
{
    /// <summary>
    /// One MainStarter.Init per run, as the example host calls it, on a temporary database and free ports.
    /// </summary>
    public class HostFixture
    {
        /// <summary>
        /// Buffer behind Console.Out after the constructor runs; it keeps everything the host
        /// prints for the rest of the run, so tests search from a Mark instead of clearing it.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();
        public readonly global::ParkingHost.ParkingHost Host = new global::ParkingHost.ParkingHost();
        public readonly global::ParkingHost.CloudStandIn Cloud;
        /// <summary>
        /// Ends with a slash so the paths built below and in tests can be made by plain
        /// concatenation, e.g. Folder + "parking.db".
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("parking").FullName + "/";

        public HostFixture()
        {
            DbHelperSQLite.connectionString = "Data Source=" + Folder + "parking.db";
            ACS_Parking.Commons.Host.JQRXMachineServicePort = FreePort();
            ConfigInfo.publicParam.xb_main_url = "http://127.0.0.1:" + FreePort() + "/";
            TerminalInformation.PhotoPath = Folder + "photos/";
            AliyunOSS.OssFolder = Folder + "oss/";
            // Redirects all console writes, the host's included, into the buffer that Mark, Output
            // and Printed read.
            Console.SetOut(TextWriter.Synchronized(new StringWriter(output)));
            global::ParkingHost.ParkingHost.Seed();
            Cloud = new global::ParkingHost.CloudStandIn(ConfigInfo.publicParam.xb_main_url);
            Cloud.Start();
            // The one ParkingHost instance is passed as both of the first two arguments.
            MainStarter.Init(Host, Host, 1);
        }

        /// <summary>
        /// Binding port 0 lets the system pick an unused loopback port; the listener is stopped at
        /// once, so the port is free again when the caller binds it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Splits on single spaces, so "out 2 粤B10002 10" becomes four arguments; a double space
        /// would produce an empty argument.
        /// </summary>
        public void Run(string command)
        {
            Host.Run(command.Split(' '), Cloud);
        }

        /// <summary>
        /// The current buffer length; passing it to Output or Printed limits a search to what was
        /// printed after this call.
        /// </summary>
        public int Mark()
        {
            lock (Console.Out) return Output().Length;
        }

        public string Output(int from = 0)
        {
            // Reads under a lock on Console.Out, the writer installed in the constructor, while
            // host threads may still be writing.
            lock (Console.Out) return output.ToString().Substring(from);
        }

        /// <summary>
        /// Waits up to 5 s for the host to print the text after the mark.
        /// </summary>
        public bool Printed(int mark, string text, int seconds = 5)
        {
            return Until(() => Output(mark).Contains(text), seconds);
        }

        /// <summary>
        /// Polls every 50 ms until the deadline, then checks once more, so a condition met during
        /// the last sleep still counts; with 5 s that is about 100 checks plus the final one.
        /// </summary>
        public static bool Until(Func<bool> condition, int seconds = 5)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
            {
                if (condition()) return true;
            }
            return condition();
        }

        /// <summary>
        /// Tests read a null result as "no such row", e.g. a car that never entered.
        /// </summary>
        public static string Text(string sql, object param = null)
        {
            return DbHelperSQLite.Scalar<string>(sql, param);
        }
    }

    /// <summary>
    /// xUnit builds one HostFixture for every test class in the "host" collection and runs those
    /// classes one after another, so database rows, stations and console output carry over between
    /// tests.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    /// <summary>
    /// A lane robot: a TCP client speaking JSON lines.
    /// </summary>
    public sealed class Robot : IDisposable
    {
        private readonly TcpClient client = new TcpClient();
        private readonly StreamWriter writer;
        /// <summary>
        /// Filled by the reader task started in the constructor and drained by Read; the lines are
        /// in arrival order and include every service.
        /// </summary>
        private readonly BlockingCollection<JObject> lines = new BlockingCollection<JObject>();
        public readonly string MachineNo;

        public Robot(string machineNo)
        {
            MachineNo = machineNo;
            client.Connect(IPAddress.Loopback, ACS_Parking.Commons.Host.JQRXMachineServicePort);
            // UTF-8 without a byte-order mark, so the first JSON line has no extra bytes in front
            // of it; AutoFlush sends each message as soon as Send writes it.
            writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
            StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            Task.Run(() =>
            {
                string line;
                while ((line = ReadLine(reader)) != null)
                {
                    // DateParseHandling.None keeps date strings exactly as sent, so tests can
                    // compare entering_datetime with the text read from the database.
                    lines.Add(JsonConvert.DeserializeObject<JObject>(line, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }));
                }
            });
            // The heartbeat with machine_no makes the host set this station online; the
            // constructor fails the test if RunState does not turn "1" within 5 s.
            Send(new { service = "heartbeat" });
            Assert.True(Online("1"));
        }

        /// <summary>
        /// Waits until the robot's station shows the run state.
        /// </summary>
        private bool Online(string runState)
        {
            return HostFixture.Until(() => HostFixture.Text("select RunState from pb_station where SerialNumber=@MachineNo", new { MachineNo }) == runState);
        }

        private static string ReadLine(StreamReader reader)
        {
            // Disposing the client makes the pending read throw; returning null here ends the
            // reader loop like end of stream.
            try { return reader.ReadLine(); } catch (IOException) { return null; }
        }

        public void Send(object message)
        {
            JObject line = JObject.FromObject(message);
            // Every message gets this robot's serial, so callers never set machine_no themselves.
            line["machine_no"] = MachineNo;
            writer.Write(line.ToString(Formatting.None) + "\n");
        }

        /// <summary>
        /// The next line of the service within 5 s, or null.
        /// </summary>
        public JObject Read(string service)
        {
            // The remaining time is clamped at zero because TryTake rejects a negative timeout;
            // lines of other services taken here are dropped and cannot be read later.
            for (DateTime end = DateTime.Now.AddSeconds(5); lines.TryTake(out JObject line, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero);)
            {
                if ((string)line["service"] == service) return line;
            }
            return null;
        }

        public JObject Ask(object message, string service)
        {
            Send(message);
            return Read(service);
        }

        public void Dispose()
        {
            client.Dispose();
            // Closing the socket must take the station offline; Dispose fails the test if RunState
            // does not return to "0" within 5 s.
            Assert.True(Online("0"));
        }
    }
}
