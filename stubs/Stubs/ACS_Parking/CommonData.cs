// Stand-in for ACS_Parking.Commons.CommonData: the data the parking host and the plug-in pass each other.
using ACS_Parking.Model;
using System;
using System.Collections.Generic;

namespace ACS_Parking.Commons.CommonData
{
    public enum GateStatusType
    {
        Enum_open = 1,
        Closedoor = 2,
    }

    public enum CarChargeType
    {
        Bill,
        BeyondBill,
        Immediate,
        FreeChargeout,
    }

    public enum TriggerCarCodeInType
    {
        Normal,
        Rule_1105,
        LongUserValidReminder,
    }

    public enum OpenGateType
    {
    }

    public class CarChargeData
    {
        public string triggerCarCode;
        public string carCodeIn;
        public DateTime? inTime;
        public DateTime outTime;
        public DateTime payTime;
        public int chargeRuleID;
        public int channelID;
        public string channelName;
        public int parkinglotID;
        public decimal chargeMoney;
        public decimal paidMoney;
        public decimal JMMoney;
        public decimal currentReceivedAmount;
        public decimal currentUsedReceivedAmount;
        public CarChargeType carChargeType;
        public GateStatusType zeroOpenGate;
        public List<MallConsumerReliefModel> MallConsumerReliefModelList;
        public List<DateTime> ListChargeTime;
        public List<tc_chargerecordinfo> lstModeltc_chargerecordinfo;
        public int notCashChargeRecordID;
        public int cashChargeRecordID;
        public string featuresCode;
        public int usertype;
        public string inChannelName;
        public bool isNeedPursue;
    }

    public class TriggerCarCodeInData
    {
        public string carCode;
        public int channelID;
        public DateTime inTime;
        public int usertype;
        public string serial;
        public TriggerCarCodeInType triggerCarCodeInType;
        public bool isNeedOpenGate;

        public TriggerCarCodeInData(string carCode, int channelID, DateTime inTime, int usertype, string serial)
        {
            this.carCode = carCode;
            this.channelID = channelID;
            this.inTime = inTime;
            this.usertype = usertype;
            this.serial = serial;
        }
    }

    public class TriggerCarCodeOutData
    {
        public tc_usercrdtm_in modeltc_usercrdtm_in;
        public int channelID;
        public string triggerCarCode;
        public TriggerCarCodeOutMode mode;
        public bool isNeedOpenGate;

        public TriggerCarCodeOutData(tc_usercrdtm_in modeltc_usercrdtm_in, int channelID, string triggerCarCode, TriggerCarCodeOutMode mode)
        {
            this.modeltc_usercrdtm_in = modeltc_usercrdtm_in;
            this.channelID = channelID;
            this.triggerCarCode = triggerCarCode;
            this.mode = mode;
        }

        public enum TriggerCarCodeOutMode
        {
            Bill,
            CorrectCarCode,
            ByCashEnter,
        }
    }

    public class BillData
    {
        public string serial;
        public string carCode;
        public DateTime inTime;
        public DateTime chargeTime;
        public decimal paidMoney;
        public decimal JMMoney;

        public BillData(string userName, string serial, string carCode, DateTime inTime, int chargeRuleID, DateTime chargeTime, string remark,
            decimal chargeMoney, decimal paidMoney, decimal JMMoney, List<MallConsumerReliefModel> MallConsumerReliefModelList)
        {
            this.serial = serial;
            this.carCode = carCode;
            this.inTime = inTime;
            this.chargeTime = chargeTime;
            this.paidMoney = paidMoney;
            this.JMMoney = JMMoney;
        }
    }

    public class SureChargeData
    {
        public int chargeSource;
        public int parkingLotID;
        public decimal nonCashMoney;
        public string receiptNo;
        public int chargeChannel;
        public int notCashChargeRecordID;
        public int cashChargeRecordID;

        public SureChargeData(int operatorID, int chargeSource, int deviceID, int channelID, int parkingLotID, decimal cashMoney, decimal nonCashMoney = 0,
            string receiptNo = null, int chargeChannel = 0, int chargeTerminal = 0, int chargeChannelNew = 0, string invoiceTradeNo = null, string extendInfo = null, string outTradeNo = null)
        {
            this.chargeSource = chargeSource;
            this.parkingLotID = parkingLotID;
            this.nonCashMoney = nonCashMoney;
            this.receiptNo = receiptNo;
            this.chargeChannel = chargeChannel;
        }
    }

    public class LedInfoData
    {
        public string carCode;
        public int channelID;
        public decimal chargeMoney;
        public string stopTime;

        public LedInfoData(string carCode, DateTime inTime, DateTime outTime, int chargeRuleID, int channelID, int ledType, decimal chargeMoney, string stopTime,
            bool isLongUser, bool flag1, bool flag2, bool flag3, bool flag4)
        {
            this.carCode = carCode;
            this.channelID = channelID;
            this.chargeMoney = chargeMoney;
            this.stopTime = stopTime;
        }
    }

    public class OperateGateData
    {
        public int channelID;
        public OpenGateType openGateType;

        public OperateGateData(int channelID, int operatorID, OpenGateType openGateType, string remark)
        {
            this.channelID = channelID;
            this.openGateType = openGateType;
        }
    }
}
