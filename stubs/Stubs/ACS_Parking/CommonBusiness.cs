// Stand-in for ACS_Parking.Commons.CommonBusiness: the parking host's helpers for discounts, records and tickets.
using ACS_Parking.DAL;
using ACS_Parking.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ACS_Parking.Commons.CommonBusiness
{
    public class OperateDiscountClass
    {
        /// <summary>
        /// 机器人上报的减免项(秒、分)还原为减免模型(分钟、元)
        /// </summary>
        public static MallConsumerReliefModel BuildXBSaveReliefModel(string discount_rule_id, string discount_time, string discount_amount, string discount_amount_theory,
            int operatorID, int channelID, string discount_type, string discount_name, string discount_code, string discount_key, string discount_value,
            string mch_id, string mch_name, string card_id, string card_name)
        {
            return new MallConsumerReliefModel()
            {
                JMTypeID = (int)Number(discount_rule_id),
                JMTypeName = discount_name,
                JMKind = (int)Number(discount_type),
                JMTime = Number(discount_time) / 60,
                JMMoney = Number(discount_amount) / 100,
                JMMoneyLY = Number(discount_amount_theory) / 100,
                JMNumber = discount_code,
                JMOperatorID = operatorID,
                DiscountValue = Number(discount_value),
            };
        }

        public static MallConsumerReliefModel BuildXBCalcReliefModel(int operatorID, int channelID, string discount_type, string discount_name, string discount_code,
            string discount_key, string discount_value, string mch_id, string mch_name, string card_id, string card_name)
        {
            return new MallConsumerReliefModel()
            {
                JMTypeName = discount_name,
                JMKind = (int)Number(discount_type),
                JMMoney = Number(discount_value) / 100,
                JMMoneyLY = Number(discount_value) / 100,
                JMNumber = discount_code,
                JMOperatorID = operatorID,
                DiscountValue = Number(discount_value),
            };
        }

        private static decimal Number(string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : decimal.Parse(text);
        }
    }

    public class OperateDataClass
    {
        public static string GetJQRXDiscountWriteOffOrderNo(string chargeRecordID, DateTime chargeTime)
        {
            return chargeTime.ToString("yyyyMMddHHmmss") + chargeRecordID;
        }

        public static string BuildPXOpenid(string serial)
        {
            return "PX" + serial;
        }

        public static string GetDisPlayCarCode(string carCode)
        {
            return carCode;
        }
    }

    public class OperateRecordsClass
    {
        public static string Analyze_saas_uid(string saas_uid)
        {
            return saas_uid.Substring(saas_uid.LastIndexOf('_') + 1);
        }

        public static void CorrectCarCode(ref tc_usercrdtm_in model, string carCode, DateTime operTime, int operatorID, string plateColor, ref bool isDelayProcess)
        {
            DbHelperSQLite.Execute("update tc_usercrdtm_in set CarCode=@carCode where GUID=@GUID", new { carCode, model.GUID });
            model.CarCode = carCode;
        }
    }

    /// <summary>
    /// 减免券: "&lt;JMTypeID&gt;-&lt;编号&gt;"
    /// </summary>
    public class DisCountBarCodeAbstractClass
    {
        public List<MallConsumerReliefModel> MallConsumerReliefModelList { get; set; }
        public decimal totalJMMoney;
        private int operatorID;
        private int channelID;

        public static DisCountBarCodeAbstractClass GetNewReliefOnline(tc_usercrdtm_in model, decimal chargeMoney, int freeMinutes, DateTime chargeTime, int operatorID, int channelID,
            List<MallConsumerReliefModel> MallConsumerReliefModelList)
        {
            return new DisCountBarCodeAbstractClass()
            {
                MallConsumerReliefModelList = MallConsumerReliefModelList ?? new List<MallConsumerReliefModel>(),
                operatorID = operatorID,
                channelID = channelID,
            };
        }

        public static MallConsumerReliefModel GetReliefByJMTypeID(int jmTypeID, int operatorID, int channelID)
        {
            MallConsumerReliefModel model = DbHelperSQLite.First<MallConsumerReliefModel>("select JMTypeID, JMTypeName, JMKind, JMMoney, JMTime, JMMoney as JMMoneyLY from tc_Charge_JM where JMTypeID=@jmTypeID", new { jmTypeID });
            if (model != null)
            {
                model.JMOperatorID = operatorID;
            }
            return model;
        }

        public string Process_BarCode(string barCode, ref string realBarCode, ref string msg)
        {
            realBarCode = barCode;
            int jmTypeID;
            MallConsumerReliefModel model = int.TryParse(barCode.Split('-')[0], out jmTypeID) && barCode.Contains('-') ? GetReliefByJMTypeID(jmTypeID, operatorID, channelID) : null;
            if (model == null)
            {
                msg = "减免券无效:" + barCode;
                return "01";
            }
            if (MallConsumerReliefModelList.Exists(m => m.JMNumber == barCode))
            {
                msg = "减免券已使用:" + barCode;
                return "02";
            }
            model.JMNumber = barCode;
            MallConsumerReliefModelList.Add(model);
            return "00";
        }

        public void RefreshTime()
        {
            totalJMMoney = MallConsumerReliefModelList.Sum(m => m.JMMoney);
        }
    }

    public class ValidationGateClass
    {
        /// <summary>
        /// 长期车剩余天数，不是长期车为-1
        /// </summary>
        public static int GetLongUserInfor(string carCode)
        {
            DateTime? endDate = DbHelperSQLite.Scalar<DateTime?>("select EndDate from tc_longuser where CarCode=@carCode", new { carCode });
            return endDate.HasValue ? (endDate.Value.Date - DateTime.Today).Days : -1;
        }

        public bool ValidationInField(tc_cartriggerrecords model)
        {
            return DbHelperSQLite.Scalar<long>("select count(*) from tc_usercrdtm_in where CarCode=@CarCode", new { model.CarCode }) > 0;
        }

        public bool CompareCarCode(string carCode1, string carCode2)
        {
            return carCode1 == carCode2;
        }
    }

    public class ParseBarCodeClass
    {
        public static string GetRealSerial(string barCode)
        {
            string prefix = ConfigInfo.BoxQRCodeAddress;
            return !string.IsNullOrEmpty(prefix) && barCode.StartsWith(prefix) ? barCode.Substring(prefix.Length) : barCode;
        }
    }

    public class TimeClass
    {
        public static string Get_StopTime(DateTime outTime, DateTime inTime)
        {
            TimeSpan stay = outTime - inTime;
            return (int)stay.TotalHours + "小时" + stay.Minutes + "分钟";
        }
    }
}
