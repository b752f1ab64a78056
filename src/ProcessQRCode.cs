/*
 * Handles the static QR code server's no-plate event by reading "openid" and "laneid" from the
 * JSON. It then triggers an entry at that channel ID, using the openid as the car code and the
 * current time as the entry time. Any parse or lookup error is logged and false is returned.
 */
using ACS_Parking.Commons;
using ACS_Parking.Commons.CommonInterface;
using ACS_Parking.Model;
using Newtonsoft.Json.Linq;
using System;
using Util;

namespace Reformer.Parking.Machine
{
    /// <summary>
    /// 创建时间：2020-06-11
    /// 功能：机器人项目的二维码处理，一些特定的逻辑
    /// </summary>
    public class ProcessQRCode
    {
        //控制器接口
        public static ICoreControl iCoreControl = null;
        //数据交换接口
        public static IDataShare iDataShare = null;

        /// <summary>
        /// 创建时间：2020-06-11
        /// 功能：静态二维码无牌车进场
        /// </summary>
        public static bool StaticQRCodeNoCarCodeIn(string jsonStr)
        {
            bool result = false;
            try
            {
                #region 解析数据
                // Malformed JSON, a missing key or a non-numeric laneid throws and ends in the
                // catch, which returns false.
                JObject jo = JObject.Parse(jsonStr);
                if (jo != null)
                {
                    //二维码内容
                    string qrcode = jo["openid"].Value<string>();
                    //入口车场通道id
                    string laneid = jo["laneid"].Value<string>();

                    if (iCoreControl != null)
                    {
                        DateTime dateTime = DateTime.Now;
                        ACS_Parking.Commons.CommonData.TriggerCarCodeInData triggerCarCodeInData = new ACS_Parking.Commons.CommonData.TriggerCarCodeInData(qrcode, int.Parse(laneid), dateTime, 0, "");
                        // The result is the entry trigger's own return value. It stays false when
                        // the delegate was never set.
                        result = iCoreControl.TriggerCarCodeIn(triggerCarCodeInData);
                    }
                }
                #endregion
            }
            catch (Exception err)
            {
                LogFile.WriteErrorLogMessage("静态二维码扫描无牌车进场异常" + err.ToString());
            }
            return result;
        }
    }
}
