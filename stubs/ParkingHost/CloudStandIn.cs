// Stand-in for the cloud's static QR code service: answers each poll with the scans queued since the last one, encrypted.
using BlowJobs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ParkingHost
{
    public class CloudStandIn
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentQueue<string> scans = new ConcurrentQueue<string>();

        public CloudStandIn(string url)
        {
            listener.Prefixes.Add(url);
        }

        public void Queue(string scanJson)
        {
            scans.Enqueue(scanJson);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    new StreamReader(context.Request.InputStream).ReadToEnd();
                    List<string> batch = new List<string>();
                    while (scans.TryDequeue(out string scan))
                    {
                        batch.Add(scan);
                    }
                    byte[] answer = Encoding.UTF8.GetBytes(batch.Count > 0 ? BJNetComm.encString_RC4_2("[" + string.Join(",", batch) + "]") : "");
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
        }
    }
}
