/*
 * JQRXLog sends robot log and error lines to the robot's custom log category. The factory creates
 * one JQRXMachineEntity for each machine number, passing itself as the factory.
 */
using Util;
using MachineLib.Machine;
using ACS_Parking.Commons.CommonInterface;
using ACS_Parking.Commons;
using System.Net.Sockets;
using MachineLib.MachineFactory;
using UtilsLib.IO.Log;
using ACS_Parking.Commons.CommonData;
using ACS_Parking.Model;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Reformer.Parking.Machine.JQRXMachineEx
{
    /// <summary>
    /// 日志保存
    /// </summary>
    public class JQRXLog : ILog
    {
        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="msg"></param>
        public void WriteLogMessage(string msg)
        {
            // Each call passes the message straight to the shared log writer under the robot
            // category.
            ACS_Parking.Commons.LogFileCode.WriteCustomizeLogMessage(ACS_Parking.Commons.CustomizeLogStr.机器人日志, msg);
        }

        /// <summary>
        /// 写异常日志
        /// </summary>
        /// <param name="msg"></param>
        public void WriteErrorLogMessage(string msg)
        {
            ACS_Parking.Commons.LogFileCode.WriteCustomizeErrorLogMessage(ACS_Parking.Commons.CustomizeLogStr.机器人日志, msg);
        }
    }

    /// <summary>
    /// 机器封装
    /// </summary>
    public class JQRXMachineFactoryEntity : JQRXMachineFactory
    {
        /// <summary>
        /// 创建设备类实例
        /// </summary>
        /// <param name="machineNo"></param>
        /// <returns></returns>
        public override RFMachine CreateInstance(string machineNo, ILog log)
        {
            // A new entity is created on every call, and its constructor immediately loads the
            // station and channel for this machine number.
            return new JQRXMachineEntity(machineNo, log, this);
        }
    }
}
