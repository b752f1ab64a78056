// Stand-in for MachineLib.StaticQRCodeServer: polls the cloud for static QR code scans of this park.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UtilsLib.EncryptUtils;
using UtilsLib.IO.Log;

namespace MachineLib
{
    public class StaticQRCodeServer
    {
        private readonly ILog log;
        private readonly int keepAliveTimeInterval;
        private readonly string parkID;
        private readonly string mainUrl;

        public IEncrypt EncryptClass { get; set; }

        /// <summary>
        /// 无牌车扫码: the scan's JSON text, answered true when the car was let in
        /// </summary>
        public event Func<string, bool> Event_noplate_qrcode;

        public StaticQRCodeServer(ILog log, int keepAliveTimeInterval, string parkID, string mainUrl)
        {
            this.log = log;
            this.keepAliveTimeInterval = keepAliveTimeInterval;
            this.parkID = parkID;
            this.mainUrl = mainUrl;
        }

        public void Start()
        {
            Task.Run(async () =>
            {
                using (HttpClient http = new HttpClient())
                {
                    while (true)
                    {
                        try
                        {
                            string body = EncryptClass.Encrypt(JsonConvert.SerializeObject(new { park_id = parkID }));
                            HttpResponseMessage response = await http.PostAsync(mainUrl, new StringContent(body, Encoding.UTF8));
                            string answer = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                            if (!string.IsNullOrEmpty(answer))
                            {
                                foreach (JToken scan in JArray.Parse(EncryptClass.Decrypt(answer)))
                                {
                                    string json = scan.ToString(Formatting.None);
                                    bool result = Event_noplate_qrcode != null && Event_noplate_qrcode(json);
                                    log.WriteLogMessage("静态二维码扫码:" + json + ";结果:" + result);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            log.WriteErrorLogMessage("静态二维码轮询异常:" + ex.Message);
                        }
                        await Task.Delay(TimeSpan.FromSeconds(keepAliveTimeInterval));
                    }
                }
            });
        }
    }
}
