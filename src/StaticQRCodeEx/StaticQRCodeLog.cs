/*
 * Log writer for the static QR code server that routes normal and error messages to the static-QR
 * log category. MainStarter passes it to StaticQRCodeServer.
 */
using Reformer.Parking.Machine;
using UtilsLib.IO.Log;

namespace Reformer.Parking.Machine.StaticQRCodeEx
{
    /// <summary>
    /// 日志保存
    /// </summary>
    public class StaticQRCodeLog : ILog
    {
        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="msg"></param>
        public void WriteLogMessage(string msg)
        {
            // Each message goes straight to the shared log writer under the static QR code
            // category.
            ACS_Parking.Commons.LogFileCode.WriteCustomizeLogMessage(ACS_Parking.Commons.CustomizeLogStr.静态二维码日志, msg);
        }

        /// <summary>
        /// 写异常日志
        /// </summary>
        /// <param name="msg"></param>
        public void WriteErrorLogMessage(string msg)
        {
            // Error messages use the same category through the error writer.
            ACS_Parking.Commons.LogFileCode.WriteCustomizeErrorLogMessage(ACS_Parking.Commons.CustomizeLogStr.静态二维码日志, msg);
        }
    }
}
