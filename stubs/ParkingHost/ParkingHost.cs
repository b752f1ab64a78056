// Stand-in for the parking host program: seeds a small lot, hands the plug-in ICoreControl and IDataShare, starts it, reads typed commands.
using ACS_Parking.Commons;
using ACS_Parking.Commons.CommonData;
using ACS_Parking.Commons.CommonInterface;
using ACS_Parking.DAL;
using ACS_Parking.Model;
using Newtonsoft.Json;
using Reformer.Parking.Machine;
using System;
using System.Globalization;

namespace ParkingHost
{
    public class ParkingHost : ICoreControl, IDataShare
    {
        public static void Main()
        {
            ParkingHost host = new ParkingHost();
            Seed();
            CloudStandIn cloud = new CloudStandIn(ConfigInfo.publicParam.xb_main_url);
            cloud.Start();
            MainStarter.Init(host, host, 5);
            Console.WriteLine("机器人服务: 0.0.0.0:" + Host.Get_JQRXMachineService_Port() + "; 云端: " + ConfigInfo.publicParam.xb_main_url);
            Console.WriteLine("命令: in <channel> <plate> | out <channel> <plate> <yuan> | ground <channel> | qr <lane> <openid> | quit");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    host.Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), cloud);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("命令有误: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// One typed command, split into words.
        /// </summary>
        public void Run(string[] words, CloudStandIn cloud)
        {
            DateTime now = DateTime.Now;
            switch (words[0])
            {
                case "in":
                    {
                        int channelID = int.Parse(words[1]);
                        new ACS_Parking.BLL.tc_cartriggerrecords().Save_TriggerRecordByCarCode(0, words[2], words[2], now, "", channelID, now);
                        TriggerCarCodeInData data = new TriggerCarCodeInData(words[2], channelID, now, 0, "");
                        TriggerCarCodeIn(data);
                        MainStarter.Send_car_park_plate_in(channelID, data);
                        break;
                    }
                case "out":
                    {
                        int channelID = int.Parse(words[1]);
                        tc_channel channel = new ACS_Parking.BLL.tc_channel().GetModel(channelID);
                        tc_usercrdtm_in record = DbHelperSQLite.First<tc_usercrdtm_in>("select * from tc_usercrdtm_in where CarCode=@carCode order by Crdtm desc", new { carCode = words[2] });
                        string photo = words[2] + "_" + now.ToString("yyyyMMddHHmmss") + ".jpg";
                        new ACS_Parking.BLL.tc_cartriggerrecords().Save_TriggerRecordByCarCode(1, words[2], record?.CarCode, record?.Crdtm ?? now, photo, channelID, now);
                        decimal money = decimal.Parse(words[3], CultureInfo.InvariantCulture);
                        CarChargeData data = new CarChargeData()
                        {
                            triggerCarCode = words[2],
                            carCodeIn = record?.CarCode,
                            inTime = record?.Crdtm,
                            outTime = now,
                            payTime = now,
                            chargeRuleID = record?.ChargeRuleID ?? new ACS_Parking.BLL.tc_chargerule().Get_TempChargeTypeID(),
                            channelID = channelID,
                            channelName = channel.ChannelName,
                            parkinglotID = channel.ParkingLotID,
                            chargeMoney = money,
                            paidMoney = money,
                            carChargeType = CarChargeType.Immediate,
                            zeroOpenGate = GateStatusType.Closedoor,
                            usertype = UserType(words[2]),
                        };
                        Console.WriteLine("账单: " + words[2] + " 照片 " + photo + " 应缴 " + money.ToString("F2"));
                        MainStarter.Send_car_park_out_bill(channelID, data);
                        break;
                    }
                case "ground":
                    Console.WriteLine("地感: " + MainStarter.CheckGeomagneticStatus(int.Parse(words[1])));
                    break;
                case "qr":
                    cloud.Queue(JsonConvert.SerializeObject(new { openid = words[2], laneid = words[1] }));
                    break;
                default:
                    Console.WriteLine("未知命令: " + words[0]);
                    break;
            }
        }

        /// <summary>
        /// 新库: 入口通道1(机器人R001)、出口通道2(机器人R002)、临时收费规则、字典、减免类型、操作员、长期车
        /// </summary>
        public static void Seed()
        {
            if (DbHelperSQLite.Scalar<long>("select count(*) from pb_station") > 0)
            {
                return;
            }
            DbHelperSQLite.Execute(@"
insert into tc_channel(ChannelID, ChannelName, ParkingLotID, InOrOut) values(1, '东门入口', 1, 0), (2, '东门出口', 1, 1);
insert into pb_station(SerialNumber, StationNo, StationIp, Port, ChannelID, RunState) values('R001', '1', '', 1, 1, '0'), ('R002', '2', '', 1, 2, '0');
insert into tc_chargerule(ChargeRuleID, IsTemp) values(1, 1);
insert into tc_Charge_JM(JMTypeID, JMTypeName, JMKind, JMMoney, JMTime, Sourceid, IsXB) values(1, '5元券', 1, 5, 0, 'JM001', 0);
insert into pb_operator(OperatorID, Sourceid) values(@operatorID, 'OP001');
insert into pb_dictype(DicType, ItemCode, ItemName, ItemValue) values
  ('机器人提示类型', '1', 'Discount_Invalid', '优惠券无效|discount_invalid.mp3|提示|Discount_Invalid'),
  ('机器人提示类型', '2', 'QRCode_Invalid', '二维码无效|qrcode_invalid.mp3|提示|QRCode_Invalid'),
  ('机器人提示类型', '3', 'Rule_1105', '禁止入场|rule_1105.mp3|提示|Rule_1105'),
  ('机器人提示类型', '4', 'LongUserValidReminder', '月卡还有{0}天到期|long_user.mp3|提示|LongUserValidReminder'),
  ('通道警报类型', '1', '票箱缺纸', ''),
  ('通道警报类型', '2', '道闸故障', ''),
  ('收费来源', '1007', '机器人', ''),
  ('收费类型', '1', '微信', '');
insert into tc_longuser(CarCode, EndDate) values('粤A88888', @endDate);", new { operatorID = PublicData.remoteMsgOperatorID, endDate = DateTime.Today.AddDays(3) });
        }

        private static int UserType(string carCode)
        {
            return DbHelperSQLite.Scalar<long>("select count(*) from tc_longuser where CarCode=@carCode", new { carCode }) > 0 ? 1 : 0;
        }

        public bool TriggerCarCodeIn(TriggerCarCodeInData data)
        {
            Console.WriteLine("TriggerCarCodeIn " + data.carCode + " 通道" + data.channelID);
            tc_channel channel = new ACS_Parking.BLL.tc_channel().GetModel(data.channelID);
            data.usertype = UserType(data.carCode);
            string guid = Guid.NewGuid().ToString("N");
            foreach (string table in new[] { "tc_usercrdtm_in", "tc_usercrdtm" })
            {
                DbHelperSQLite.Execute("insert into " + table + "(GUID, Serial, CarCode, Crdtm, UserName, ChargeRuleID, ParkingLotID, Plate_Color) values(@guid, @serial, @carCode, @inTime, '', @chargeRuleID, @ParkingLotID, '蓝')",
                    new { guid, data.serial, data.carCode, data.inTime, chargeRuleID = new ACS_Parking.BLL.tc_chargerule().Get_TempChargeTypeID(), channel.ParkingLotID });
            }
            data.isNeedOpenGate = true;
            return true;
        }

        public bool TriggerCarCodeOut(TriggerCarCodeOutData data)
        {
            Console.WriteLine("TriggerCarCodeOut " + data.triggerCarCode + " 通道" + data.channelID + " " + data.mode + " 场内记录 " + data.modeltc_usercrdtm_in?.CarCode);
            DbHelperSQLite.Execute("delete from tc_usercrdtm_in where GUID=@GUID", new { data.modeltc_usercrdtm_in?.GUID });
            data.isNeedOpenGate = true;
            return true;
        }

        public bool OperateGate(OperateGateData data)
        {
            Console.WriteLine("OperateGate 通道" + data.channelID + " " + (int)data.openGateType);
            return true;
        }

        public void ShowLed(LedInfoData data)
        {
            Console.WriteLine("ShowLed " + data.carCode + " 通道" + data.channelID + " " + data.chargeMoney.ToString("F2") + " " + data.stopTime);
        }

        public void Send_Client_CarIn(TriggerCarCodeInData data)
        {
            Console.WriteLine("Send_Client_CarIn " + data.carCode);
        }

        public void Send_Client_CarCharge(CarChargeData data)
        {
            Console.WriteLine("Send_Client_CarCharge " + data.triggerCarCode + " " + data.carChargeType + " " + data.paidMoney.ToString("F2"));
        }

        public void Send_Client_Tips(string tips)
        {
            Console.WriteLine("Send_Client_Tips " + tips);
        }
    }
}
