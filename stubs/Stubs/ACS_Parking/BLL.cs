// Stand-in for ACS_Parking.BLL, the parking host's business layer: one query a rule, values as parameters.
using ACS_Parking.DAL;
using System;
using System.Collections.Generic;

namespace ACS_Parking.BLL
{
    public class pb_station
    {
        public Model.pb_station GetJQRXModelByChannelID(int channelID)
        {
            return DbHelperSQLite.First<Model.pb_station>("select * from pb_station where ChannelID=@channelID", new { channelID });
        }

        public Model.pb_station GetModelBySerialNumber(string serialNumber)
        {
            return DbHelperSQLite.First<Model.pb_station>("select * from pb_station where SerialNumber=@serialNumber", new { serialNumber });
        }

        public void Edit_StationRunStateBySerialNumber(string runState, string serialNumber)
        {
            DbHelperSQLite.Execute("update pb_station set RunState=@runState where SerialNumber=@serialNumber", new { runState, serialNumber });
        }

        /// <summary>
        /// RunState is left to Edit_StationRunStateBySerialNumber.
        /// </summary>
        public void Update(Model.pb_station model)
        {
            DbHelperSQLite.Execute("update pb_station set SerialNumber=@SerialNumber, StationNo=@StationNo, StationIp=@StationIp, Port=@Port, ChannelID=@ChannelID where RecordID=@RecordID", model);
        }
    }

    public class tc_channel
    {
        public Model.tc_channel GetModel(int channelID)
        {
            return DbHelperSQLite.First<Model.tc_channel>("select * from tc_channel where ChannelID=@channelID", new { channelID });
        }
    }

    public class tc_recognitioncamera
    {
    }

    public class tc_cartriggerrecords
    {
        public Model.tc_cartriggerrecords GetModelByChannelID(int channelID, int status)
        {
            return DbHelperSQLite.First<Model.tc_cartriggerrecords>("select * from tc_cartriggerrecords where ChannelID=@channelID and Status=@status order by RecordID desc limit 1", new { channelID, status });
        }

        public void Save_TriggerRecordByCarCode(int inOrOut, string carCode, string carCodeIn, DateTime inTime, string carImage, int channelID, DateTime triggerDate)
        {
            DbHelperSQLite.Execute("insert into tc_cartriggerrecords(ChannelID, InOrOut, CarCode, CarCodeIn, InTime, CarImage, TriggerDate, Status) values(@channelID, @inOrOut, @carCode, @carCodeIn, @inTime, @carImage, @triggerDate, 0)",
                new { channelID, inOrOut, carCode, carCodeIn, inTime, carImage, triggerDate });
        }
    }

    public class tc_usercrdtmout_anomaly
    {
    }

    public class tc_usercrdtm_in
    {
        public Model.tc_usercrdtm_in GetModelByCarCodeAndTime(string carCode, DateTime crdtm)
        {
            return DbHelperSQLite.First<Model.tc_usercrdtm_in>("select * from tc_usercrdtm_in where CarCode=@carCode and Crdtm=@crdtm", new { carCode, crdtm });
        }

        public Model.tc_usercrdtm_in GetModelByGUID(string guid)
        {
            return DbHelperSQLite.First<Model.tc_usercrdtm_in>("select * from tc_usercrdtm_in where GUID=@guid", new { guid });
        }

        public Model.tc_usercrdtm_in GetModelBySerial(string serial)
        {
            return DbHelperSQLite.First<Model.tc_usercrdtm_in>("select * from tc_usercrdtm_in where Serial=@serial", new { serial });
        }

        public Model.tc_usercrdtm_in GetModel(string serial, string carCode, string guid, DateTime crdtm, string plateColor)
        {
            return DbHelperSQLite.First<Model.tc_usercrdtm_in>("select * from tc_usercrdtm_in where Serial=@serial and CarCode=@carCode and GUID=@guid and Crdtm=@crdtm and (@plateColor is null or Plate_Color=@plateColor)",
                new { serial, carCode, guid, crdtm, plateColor });
        }
    }

    public class tc_usercrdtm
    {
        public Model.tc_usercrdtm GetModelByCarCodeAndTime(string carCode, DateTime crdtm)
        {
            return DbHelperSQLite.First<Model.tc_usercrdtm>("select * from tc_usercrdtm where CarCode=@carCode and Crdtm=@crdtm", new { carCode, crdtm });
        }
    }

    public class tc_chargerecordinfo
    {
        /// <summary>
        /// 一次停车(车牌、进场时间、车场)最近days天的缴费记录
        /// </summary>
        public List<Model.tc_chargerecordinfo> GetModelListByDays(string serial, string carCode, DateTime inTime, int parkingLotID, ref string msg, int days, string guid)
        {
            return DbHelperSQLite.Query<Model.tc_chargerecordinfo>("select * from tc_chargerecordinfo where CarCode=@carCode and InTime=@inTime and ParkingLotID=@parkingLotID and ChargeDate>=@since order by RecordID",
                new { carCode, inTime, parkingLotID, since = DateTime.Now.AddDays(-days) });
        }

        public Model.tc_chargerecordinfo GetChargeRecordInfoByBarcode(string barcode)
        {
            return DbHelperSQLite.First<Model.tc_chargerecordinfo>("select * from tc_chargerecordinfo where Barcode=@barcode", new { barcode });
        }
    }

    public class tc_notcashpayinfo
    {
    }

    public class tc_Charge_JM
    {
        public bool IsXBJM(int jmKind)
        {
            return DbHelperSQLite.Scalar<long>("select count(*) from tc_Charge_JM where JMKind=@jmKind and IsXB=1", new { jmKind }) > 0;
        }

        public bool IsExistSourceid(string sourceid, ref int jmTypeID)
        {
            int? id = DbHelperSQLite.Scalar<int?>("select JMTypeID from tc_Charge_JM where Sourceid=@sourceid", new { sourceid });
            jmTypeID = id ?? jmTypeID;
            return id.HasValue;
        }

        public string GetSourceid(int jmTypeID)
        {
            return DbHelperSQLite.Scalar<string>("select Sourceid from tc_Charge_JM where JMTypeID=@jmTypeID", new { jmTypeID });
        }
    }

    public class pb_dictype
    {
        public string Get_DicTypeName(string dicType, string itemCode)
        {
            return DbHelperSQLite.Scalar<string>("select ItemName from pb_dictype where DicType=@dicType and ItemCode=@itemCode", new { dicType, itemCode }) ?? "";
        }

        public string Get_DicItemValue(string dicType, string itemName)
        {
            return DbHelperSQLite.Scalar<string>("select ItemValue from pb_dictype where DicType=@dicType and ItemName=@itemName", new { dicType, itemName }) ?? "";
        }
    }

    public class tc_chargerule
    {
        public int Get_TempChargeTypeID()
        {
            return DbHelperSQLite.Scalar<int>("select ChargeRuleID from tc_chargerule where IsTemp=1 order by ChargeRuleID limit 1");
        }

        public bool IsTempRule(int chargeRuleID)
        {
            return DbHelperSQLite.Scalar<long>("select count(*) from tc_chargerule where ChargeRuleID=@chargeRuleID and IsTemp=1", new { chargeRuleID }) > 0;
        }
    }

    public class pb_operator
    {
        public bool IsExistSourceid(string sourceid, ref int operatorID)
        {
            int? id = DbHelperSQLite.Scalar<int?>("select OperatorID from pb_operator where Sourceid=@sourceid", new { sourceid });
            operatorID = id ?? operatorID;
            return id.HasValue;
        }

        public string GetSourceid(int operatorID)
        {
            return DbHelperSQLite.Scalar<string>("select Sourceid from pb_operator where OperatorID=@operatorID", new { operatorID });
        }
    }

    public class tc_systemalarm
    {
        /// <summary>
        /// 同一通道同一报警seconds秒内只保存一次
        /// </summary>
        public bool Save_SystemAlarm(int channelID, string stationNo, int alarmCode, string alarmName, DateTime alarmTime, int seconds)
        {
            if (DbHelperSQLite.Scalar<long>("select count(*) from tc_systemalarm where ChannelID=@channelID and AlarmCode=@alarmCode and AlarmTime>@since",
                new { channelID, alarmCode, since = alarmTime.AddSeconds(-seconds) }) > 0)
            {
                return false;
            }
            DbHelperSQLite.Execute("insert into tc_systemalarm(ChannelID, StationNo, AlarmCode, AlarmName, AlarmTime) values(@channelID, @stationNo, @alarmCode, @alarmName, @alarmTime)",
                new { channelID, stationNo, alarmCode, alarmName, alarmTime });
            return true;
        }
    }

    public class tc_chargerecordinfo_pre
    {
        public bool Add(Model.tc_chargerecordinfo_pre model)
        {
            return DbHelperSQLite.Execute("insert into tc_chargerecordinfo_pre(AddTime, CarCode, ChargeSource, ChargeType, DeviceID, GUID, InTime, OperatorID, PreMoney, Serial) values(@AddTime, @CarCode, @ChargeSource, @ChargeType, @DeviceID, @GUID, @InTime, @OperatorID, @PreMoney, @Serial)", model) > 0;
        }
    }

    public class tc_chargerecordinfo_change
    {
        public List<Model.tc_chargerecordinfo_change> GetModelList(string strWhere)
        {
            return DbHelperSQLite.Query<Model.tc_chargerecordinfo_change>("select * from tc_chargerecordinfo_change where " + strWhere);
        }
    }
}
