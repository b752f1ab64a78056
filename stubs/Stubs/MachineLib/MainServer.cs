// Stand-in for MachineLib.MainServer: the lane robots' TCP server, one JSON line a message, one machine per machine_no.
using MachineLib.Machine;
using MachineLib.MachineFactory;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UtilsLib.IO.Log;

namespace MachineLib
{
    public class MainServer<T> where T : RFMachineFactory, new()
    {
        private readonly ILog log;
        private readonly int port;
        private readonly int backlog;
        private readonly ConcurrentDictionary<string, RFMachine> machines = new ConcurrentDictionary<string, RFMachine>();

        /// <summary>
        /// 机器上线(true)、掉线(false)
        /// </summary>
        public event Action<string, bool> Event_CheckLine;

        public MainServer(ILog log, int port, int backlog)
        {
            this.log = log;
            this.port = port;
            this.backlog = backlog;
        }

        public void Start()
        {
            TcpListener listener = new TcpListener(IPAddress.Any, port);
            listener.Start(backlog);
            log.WriteLogMessage("机器人服务监听端口" + port);
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public RFMachine GetRFMachine(string machineNo)
        {
            machines.TryGetValue(machineNo, out RFMachine machine);
            return machine;
        }

        /// <summary>
        /// The first line binds the connection to its robot; every line goes to ProcessData.
        /// </summary>
        private void Serve(TcpClient client)
        {
            RFMachine machine = null;
            StreamWriter writer = null;
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (machine == null)
                        {
                            string machineNo = (string)JObject.Parse(line)["machine_no"];
                            machine = machines.GetOrAdd(machineNo, no => new T().CreateInstance(no, log));
                            machine.remoteIp = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                            writer = new StreamWriter(stream, new UTF8Encoding(false));
                            machine.writer = writer;
                            Event_CheckLine?.Invoke(machineNo, true);
                        }
                        try
                        {
                            machine.ProcessData(Encoding.UTF8.GetBytes(line));
                        }
                        catch (Exception ex)
                        {
                            log.WriteErrorLogMessage(machine.machineNo + "处理数据异常:" + line + ";" + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.WriteErrorLogMessage("机器人连接异常" + ex.Message);
            }
            // A robot that has already reconnected stays online.
            if (machine != null && machine.writer == writer)
            {
                machine.writer = null;
                Event_CheckLine?.Invoke(machine.machineNo, false);
            }
        }
    }
}
