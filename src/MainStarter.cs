/*
 * Static entry point that starts the robot server and the static QR code server and forwards
 * pushes from the parking system to a channel's robot. Init copies the core-control and data-share
 * delegates into both JQRXMachineEntity and ProcessQRCode before starting either server. Each push
 * maps a channel ID to the robot's station, then to its serial number, then to the connected
 * machine. When no robot is found nothing is sent, and errors are only logged.
 */
using ACS_Parking.BLL;
using ACS_Parking.Model;
using MachineLib;
using MachineLib.MachineFactory;
using Reformer.Parking.Machine.JQRXMachineEx;
using System;
using Util;

namespace Reformer.Parking.Machine
{
    /// <summary>
    /// 创建时间：2020年6月10日
    /// 功能：机器人和静态二维码的启停控制类
    /// </summary>
    public class MainStarter
    {
        #region 字段定义
        /// <summary>
        /// 机器人相关的实体业务
        /// </summary>
        private static ACS_Parking.BLL.pb_station bllpb_station = new ACS_Parking.BLL.pb_station();
        #endregion

        /// <summary>
        /// 服务端口器
        /// </summary>
        public static MachineLib.MainServer<JQRXMachineFactoryEntity> mainJQRX = null;  //机器人
        /// <summary>
        /// 静态二维码
        /// </summary>
        public static MachineLib.StaticQRCodeServer staticQRCodeServer = null;

        /// <summary>
        /// 初始化
        /// </summary>
        public static void Init(
                ACS_Parking.Commons.CommonInterface.ICoreControl iCoreControl,
                ACS_Parking.Commons.CommonInterface.IDataShare iDataShare, int JQRXMachineKeepAliveTimeInterval)
        {
            // The delegates are set before the servers start, so no connection handled by a robot
            // instance sees them unset.
            JQRXMachineEx.JQRXMachineEntity.iCoreControl = iCoreControl;
            ProcessQRCode.iCoreControl = iCoreControl;

            JQRXMachineEx.JQRXMachineEntity.iDataShare = iDataShare;
            ProcessQRCode.iDataShare = iDataShare;

            // The robot server port comes from the host configuration. The QR server takes the
            // keep-alive interval, park ID and main URL.
            StartJQRXMachine(ACS_Parking.Commons.Host.Get_JQRXMachineService_Port());
            StartStaticQRCodeServer(JQRXMachineKeepAliveTimeInterval, ACS_Parking.Commons.ConfigInfo.publicParam.xb_car_park_id, ACS_Parking.Commons.ConfigInfo.publicParam.xb_main_url);
        }

        /// <summary>
        /// 启动机器人服务
        /// </summary>
        /// <param name="port">端口</param>
        private static void StartJQRXMachine(int port)
        {
            // The server is created only once. Later calls do nothing while mainJQRX is set.
            if (mainJQRX == null)
            {
                mainJQRX = new MainServer<JQRXMachineFactoryEntity>(new JQRXLog(), port, 100);
                // Online and offline changes reported by the server are written to the station's
                // run state.
                mainJQRX.Event_CheckLine += CheckJQRXMachineOnline;
                mainJQRX.Start();
            }
        }


        #region 发送机器人数据
        /// <summary>
        /// 创建时间：2020年6月16日
        /// 功能：发送车辆入场数据至机器人
        /// </summary>
        /// <param name="channelID"></param>
        /// <param name="triggerCarCodeInData"></param>
        public static void Send_car_park_plate_in(int channelID, ACS_Parking.Commons.CommonData.TriggerCarCodeInData triggerCarCodeInData)
        {
            try
            {
                // The as-cast gives null when the lookup finds nothing or the machine is not a
                // JQRXMachineEntity, and in that case nothing is sent.
                JQRXMachineEntity jQRXMachine = GetRFMachineByChannelID(channelID) as JQRXMachineEntity;
                if (jQRXMachine != null)
                {
                    jQRXMachine.SendCarInData(channelID, triggerCarCodeInData);
                }
            }
            catch (Exception err)
            {
                LogFile.WriteErrorLogMessage("发送车牌进场至机器人异常" + err.ToString());
            }
        }
        /// <summary>
        /// 创建时间：2020年6月16日
        /// 功能：发送车辆离场数据至机器人
        /// </summary>
        /// <param name="channelID"></param>
        /// <param name="carChargeData"></param>
        public static void Send_car_park_out_bill(int channelID, ACS_Parking.Commons.CommonData.CarChargeData carChargeData)
        {
            try
            {
                JQRXMachineEntity jQRXMachine = GetRFMachineByChannelID(channelID) as JQRXMachineEntity;
                if (jQRXMachine != null)
                {
                    // This push also becomes the robot's cached bill, which the robot's later
                    // payment, discount and cash requests are checked against.
                    jQRXMachine.SendCarOutData(channelID, carChargeData);
                }
            }
            catch (Exception err)
            {
                LogFile.WriteErrorLogMessage("发送车牌出场至机器人异常" + err.ToString());
            }
        }

        /// <summary>
        /// 创建时间：2020年6月16日
        /// 功能：获取机器人的地感信号状态
        /// </summary>
        /// <param name="channelID"></param>
        /// <returns></returns>
        public static bool CheckGeomagneticStatus(int channelID)
        {
            // False when there is no robot, when the query fails, or when the sensor reports no
            // car.
            bool result = false;
            try
            {
                JQRXMachineEntity jQRXMachine = GetRFMachineByChannelID(channelID) as JQRXMachineEntity;
                if (jQRXMachine != null)
                {
                    result = jQRXMachine.SendCheckGeomagneticStatus();
                }
            }
            catch (Exception err)
            {
                LogFile.WriteErrorLogMessage("检测机器人地感状态异常" + err.ToString());
            }
            return result;
        }
        #endregion

        /// <summary>
        /// 创建时间：2020-6-10
        /// 功能：通过通道ID获取机器人的机器实体
        /// </summary>
        /// <param name="channelID"></param>
        /// <returns></returns>
        private static MachineLib.Machine.RFMachine GetRFMachineByChannelID(int channelID)
        {
            // Null when the server has not started, when no robot station is configured for the
            // channel, or when the lookup throws.
            MachineLib.Machine.RFMachine result = null;
            try
            {
                if (mainJQRX != null)
                {
                    ACS_Parking.Model.pb_station pb_Station = bllpb_station.GetJQRXModelByChannelID(channelID);
                    if (pb_Station != null)
                    {
                        // Connected machines are looked up by the station's serial number, the
                        // same value each entity uses as its machine number.
                        result = mainJQRX.GetRFMachine(pb_Station.SerialNumber);
                    }
                }
            }
            catch (Exception err)
            {
                LogFile.WriteErrorLogMessage("获取机器实体异常" + err.ToString());
            }
            return result;
        }

        /// <summary>
        /// 启动静态二维码验证服务
        /// </summary>
        /// <param name="keepAliveTimeInterval"></param>
        /// <param name="parkID"></param>
        /// <param name="mainUrl"></param>
        private static void StartStaticQRCodeServer(int keepAliveTimeInterval, string parkID, string mainUrl)
        {
            if (staticQRCodeServer == null)
            {
                // The encryption class is set and the no-plate QR handler attached before Start,
                // so the first scan is already handled.
                staticQRCodeServer = new StaticQRCodeServer(new StaticQRCodeEx.StaticQRCodeLog(), keepAliveTimeInterval, parkID, mainUrl);
                staticQRCodeServer.EncryptClass = new StaticQRCodeEx.StaticQRCodeEncrypt();
                staticQRCodeServer.Event_noplate_qrcode += ProcessQRCode.StaticQRCodeNoCarCodeIn;
                staticQRCodeServer.Start();
            }
        }

        /// <summary>
        /// 机器人设备在线状态
        /// </summary>
        /// <param name="machineNo"></param>
        /// <param name="isOnline">机器状态:true-在线,false-掉线</param>
        private static void CheckJQRXMachineOnline(string machineNo, bool isOnline)
        {
            try
            {
                if (!string.IsNullOrEmpty(machineNo))
                {
                    // Run state "1" marks the robot online and "0" offline, keyed by its serial
                    // number.
                    bllpb_station.Edit_StationRunStateBySerialNumber(isOnline ? "1" : "0", machineNo);
                }
            }
            catch (Exception err)
            {
                LogFile.WriteErrorLogMessage("检查设备在线异常" + err.ToString());
            }
        }
    }
}
