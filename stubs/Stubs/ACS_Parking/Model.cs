// Stand-in for ACS_Parking.Model, the parking host's table models (one property a column).
using System;

namespace ACS_Parking.Model
{
    public class pb_station
    {
        public int RecordID { get; set; }
        public string SerialNumber { get; set; }
        public string StationNo { get; set; }
        public string StationIp { get; set; }
        public int Port { get; set; }
        public int ChannelID { get; set; }
        public string RunState { get; set; }
    }

    public class tc_channel
    {
        public int ChannelID { get; set; }
        public string ChannelName { get; set; }
        public int ParkingLotID { get; set; }
        public int InOrOut { get; set; }
    }

    public class tc_usercrdtm_in
    {
        public string GUID { get; set; }
        public string Serial { get; set; }
        public string CarCode { get; set; }
        public DateTime Crdtm { get; set; }
        public string UserName { get; set; }
        public int ChargeRuleID { get; set; }
        public int ParkingLotID { get; set; }
        public string Plate_Color { get; set; }
    }

    public class tc_usercrdtm : tc_usercrdtm_in
    {
    }

    public class tc_cartriggerrecords
    {
        public int RecordID { get; set; }
        public int ChannelID { get; set; }
        public int InOrOut { get; set; }
        public string CarCode { get; set; }
        public string CarCodeIn { get; set; }
        public DateTime? InTime { get; set; }
        public string CarImage { get; set; }
        public DateTime? TriggerDate { get; set; }
        public int Status { get; set; }
    }

    public class tc_chargerecordinfo
    {
        public int RecordID { get; set; }
        public string GUID { get; set; }
        public string Serial { get; set; }
        public string CarCode { get; set; }
        public DateTime InTime { get; set; }
        public int ParkingLotID { get; set; }
        public DateTime ChargeDate { get; set; }
        public decimal RealChargeAmount { get; set; }
        public decimal ReductionAmount { get; set; }
        public int ChargeSource { get; set; }
        public int ChargeType { get; set; }
        public string Barcode { get; set; }
    }

    public class tc_chargerecordinfo_pre
    {
        public DateTime AddTime { get; set; }
        public string CarCode { get; set; }
        public string ChargeSource { get; set; }
        public int ChargeType { get; set; }
        public int DeviceID { get; set; }
        public string GUID { get; set; }
        public DateTime InTime { get; set; }
        public int OperatorID { get; set; }
        public decimal PreMoney { get; set; }
        public string Serial { get; set; }
    }

    public class tc_chargerecordinfo_change
    {
        public string GUID { get; set; }
        public string CarCode { get; set; }
        public DateTime InTime { get; set; }
        public DateTime AddTime { get; set; }
        public decimal ChangeMoney { get; set; }
        public string QRCode { get; set; }
        public int Status { get; set; }
    }

    public class MallConsumerReliefModel
    {
        public int JMTypeID { get; set; }
        public string JMTypeName { get; set; }
        public int JMKind { get; set; }
        public decimal JMTime { get; set; }
        public decimal JMMoney { get; set; }
        public decimal JMMoneyLY { get; set; }
        public string JMNumber { get; set; }
        public int JMOperatorID { get; set; }
        public decimal DiscountValue { get; set; }
        public string DiscountDataSource { get; set; }
        public string SourceID_JMTypeID { get; set; }
        public string SourceID_JMOperatorID { get; set; }
    }
}
