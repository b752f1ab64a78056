// Stand-in for ACS_Parking.Commons: the parking host's settings, logs and photo upload (settings default to this machine, the OSS bucket is a folder).
using System;

namespace ACS_Parking.Commons
{
    public class ConfigInfo
    {
        public static PublicParam publicParam = new PublicParam();

        /// <summary>
        /// 岗亭小票二维码前缀
        /// </summary>
        public static string BoxQRCodeAddress { get; set; } = "http://localhost/ticket/";

        public class PublicParam
        {
            public string xb_car_park_id = "P0001";
            public string xb_main_url = "http://127.0.0.1:9001/";
            public string aliyun_parkingEntranceDir = "parking/entrance/";
            public string aliyun_parkingDepartureDir = "parking/departure/";
        }
    }

    public class Host
    {
        /// <summary>
        /// 机器人服务端口
        /// </summary>
        public static int JQRXMachineServicePort = 9000;

        public static int Get_JQRXMachineService_Port()
        {
            return JQRXMachineServicePort;
        }
    }

    public class PublicData
    {
        public static int remoteMsgOperatorID = 9999;
    }

    public class ModelInfo
    {
        public static int LongUserValidReminder { get; set; } = 7;
    }

    public enum CustomizeLogStr
    {
        机器人日志,
        静态二维码日志,
    }

    public class LogFileCode
    {
        public static void WriteCustomizeLogMessage(CustomizeLogStr logStr, string msg)
        {
            Console.WriteLine("[" + logStr + "] " + msg);
        }

        public static void WriteCustomizeErrorLogMessage(CustomizeLogStr logStr, string msg)
        {
            Console.WriteLine("[" + logStr + "] ERROR " + msg);
        }

        public static void Write_SystemErrorLogs(string msg, int level)
        {
            Console.WriteLine("[SystemError] " + msg);
        }
    }
}

namespace ACS_Parking.Commons.VideoRecognition
{
    public class AliyunOSS
    {
        /// <summary>
        /// The OSS bucket stands in as a local folder.
        /// </summary>
        public static string OssFolder = "oss/";

        public static bool PutObject(string filePath, string key)
        {
            string target = System.IO.Path.Combine(OssFolder, key);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
            System.IO.File.Copy(filePath, target, true);
            return true;
        }
    }

    public class TerminalInformation
    {
        public static string PhotoPath { get; set; } = "photos/";
    }
}
