/*
 * Runs each robot job end to end against the shared host. Cars enter and leave through host.Run,
 * robots send and receive JSON, and each test checks replies, database rows and console lines
 * printed after a Mark. Because the fixture is shared, each test uses its own plate and reuses
 * stations R001 on entry lane 1 and R002 on exit lane 2, which the assertions treat as already
 * present. Tests that need an untouched exit lane first add one with ExitLane. Robot amounts are
 * in hundredths of the yuan passed to "out": a 10 bill is sent as 1000.
 */
using ACS_Parking.Commons;
using ACS_Parking.Commons.CommonData;
using ACS_Parking.Commons.VideoRecognition;
using ACS_Parking.DAL;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using static Reformer.Parking.Machine.Tests.HostFixture;

namespace Reformer.Parking.Machine.Tests
{
    [Collection("host")]
    public class RobotJobTests
    {
        private readonly HostFixture host;

        public RobotJobTests(HostFixture host)
        {
            this.host = host;
        }

        private static string InTime(string plate)
        {
            // Newest entry time of the plate as stored text; null when the car never entered.
            return Text("select Crdtm from tc_usercrdtm_in where CarCode=@plate order by Crdtm desc", new { plate });
        }

        private static string OutTime()
        {
            // Newest trigger record on exit lane 2, where the tests bill cars; tests send it as
            // leaving_datetime.
            return Text("select TriggerDate from tc_cartriggerrecords where ChannelID=2 order by RecordID desc limit 1");
        }

        /// <summary>
        /// The car enters on channel 1 and its bill of the given yuan reaches the exit robot.
        /// </summary>
        private JObject Bill(Robot exit, string plate, string yuan)
        {
            host.Run("in 1 " + plate);
            host.Run("out 2 " + plate + " " + yuan);
            // Null if no bill reaches the exit robot within 5 s.
            return exit.Read("car_park_out_bill");
        }

        private static object ConfirmCharge(string correctedPlate, string plate, string inTime, string outTime)
        {
            // Pays the 10 bill in full: 1000 hundredths received and none discounted; the
            // corrected plate and plate_no differ only in the refused cases.
            return new
            {
                service = "equipment_confirm_charge",
                biz_data = new { corrected_plate = correctedPlate, plate_no = plate, zero_pay_type = "0", entering_datetime = inTime, leaving_datetime = outTime, charge_datetime = outTime, amount_receivable = "1000", amount_received = "1000", discount_amount = "0" },
                pay = new { out_trade_no = "T" + plate, total_fee = "1000", charge_channel = "1" },
            };
        }

        private static object Discount(string plate, params string[] codes)
        {
            // Numbers the codes from 1, so ("1-0003", "99-0002") is sent as index "1" and index
            // "2".
            return new { service = "equipment_query_discount_info", plate_no = plate, leaving_datetime = OutTime(), discounts = codes.Select((code, i) => new { index = (i + 1).ToString(), discount_code = code }) };
        }

        /// <summary>
        /// An exit lane whose robot has had no bill since the server started.
        /// </summary>
        private static void ExitLane(int channelID, string serial)
        {
            // The new channel has InOrOut 1, the same as lane 2 in the exit tests, and its station
            // starts offline ('0').
            DbHelperSQLite.Execute("insert into tc_channel(ChannelID, ChannelName, ParkingLotID, InOrOut) values(@channelID, '西门出口', 1, 1); insert into pb_station(SerialNumber, StationNo, StationIp, Port, ChannelID, RunState) values(@serial, @serial, '', 1, @channelID, '0')", new { channelID, serial });
        }

        [Fact]
        public void Start_RobotServerListensOnConfiguredPort()
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect("127.0.0.1", Host.Get_JQRXMachineService_Port());
                Assert.True(client.Connected);
            }
        }

        [Fact]
        public void Online_RunStateFollowsConnection()
        {
            using (TcpClient client = new TcpClient("127.0.0.1", Host.Get_JQRXMachineService_Port()))
            {
                client.GetStream().Write(System.Text.Encoding.UTF8.GetBytes("{\"service\":\"heartbeat\",\"machine_no\":\"R001\"}\n"));
                // A bare socket with one heartbeat is enough to set RunState to "1"; closing it
                // sets RunState back to "0".
                Assert.True(Until(() => Text("select RunState from pb_station where SerialNumber='R001'") == "1"));
            }
            Assert.True(Until(() => Text("select RunState from pb_station where SerialNumber='R001'") == "0"));
        }

        [Fact]
        public void Address_StationIpBecomesPeerAddress()
        {
            // The station is stored with a different address; connecting from loopback must
            // replace it with 127.0.0.1.
            DbHelperSQLite.Execute("insert into tc_channel(ChannelID, ChannelName, ParkingLotID, InOrOut) values(3, '西门入口', 1, 0); insert into pb_station(SerialNumber, StationNo, StationIp, Port, ChannelID, RunState) values('R009', '9', '192.0.2.9', 1, 3, '0')");
            using (new Robot("R009"))
            {
                Assert.True(Until(() => Text("select StationIp from pb_station where SerialNumber='R009'") == "127.0.0.1"));
            }
        }

        [Fact]
        public void PlateIn_SentToEntryRobot_LongUserGetsReminder()
        {
            using (Robot entry = new Robot("R001"))
            {
                host.Run("in 1 粤B10001");
                JObject plateIn = entry.Read("car_park_plate_in");
                Assert.Equal("粤B10001", (string)plateIn["plate_no"]);
                Assert.Equal("东门入口", (string)plateIn["channel_name"]);
                Assert.Equal(InTime("粤B10001"), (string)plateIn["entering_datetime"]);

                // For the second plate only the tip is checked, not a plate-in message.
                host.Run("in 1 粤A88888");
                JObject tip = entry.Read("car_park_show_message");
                Assert.Equal("月卡还有3天到期", (string)tip["tip_text"]);
                Assert.Equal("粤A88888", (string)tip["plate_no"]);
            }
        }

        [Fact]
        public void OutBill_SentToExitRobotWithChargeRecords()
        {
            using (Robot exit = new Robot("R002"))
            {
                host.Run("in 1 粤B10002");
                // A payment of 3 was made before exit; the bill must list it as "300" while still
                // asking 1000 receivable and 1000 unpaid.
                DbHelperSQLite.Execute("insert into tc_chargerecordinfo(CarCode, InTime, ParkingLotID, ChargeDate, RealChargeAmount, ReductionAmount, ChargeSource, ChargeType) values('粤B10002', @inTime, 1, @now, 3, 0, 1007, 1)",
                    new { inTime = InTime("粤B10002"), now = DateTime.Now });
                host.Run("out 2 粤B10002 10");
                JObject bill = exit.Read("car_park_out_bill");
                Assert.Equal(1000, (int)bill["amount_receivable"]);
                Assert.Equal(1000, (int)bill["amount_unpaid"]);
                Assert.Equal(InTime("粤B10002"), (string)bill["entering_datetime"]);
                Assert.Equal(OutTime(), (string)bill["leaving_datetime"]);
                Assert.Equal("300", (string)bill["charge_records"][0]["amount_received"]);
                Assert.Equal("机器人", (string)bill["charge_records"][0]["charge_channel_name"]);
            }
        }

        [Fact]
        public void OutBill_BillTypeSendsOpenChangeRecords()
        {
            using (Robot exit = new Robot("R002"))
            {
                DateTime inTime = DateTime.Today.AddHours(8);
                // Two change records for one car: C1 is open (Status 0) and C2 is not; 2.5 must
                // arrive as 250.
                DbHelperSQLite.Execute("insert into tc_chargerecordinfo_change(GUID, CarCode, InTime, AddTime, ChangeMoney, QRCode, Status) values('C1', '粤B10003', @inTime, @inTime, 2.5, 'QR1', 0), ('C2', '粤B10003', @inTime, @inTime, 1, 'QR2', 1)", new { inTime });
                // Calls the sender directly for lane 2 with CarChargeType.Bill instead of driving
                // a car out.
                MainStarter.Send_car_park_out_bill(2, new CarChargeData { triggerCarCode = "粤B10003", carCodeIn = "粤B10003", inTime = inTime, channelID = 2, carChargeType = CarChargeType.Bill });
                JObject change = exit.Read("car_park_print_change");
                Assert.Equal("C1", (string)change["change_id"]);
                Assert.Equal(250, (int)change["change_amount"]);
                // Waits the full 5 s to show that C2 is not sent.
                Assert.Null(exit.Read("car_park_print_change"));
            }
        }

        [Fact]
        public async Task Ground_TrueWhenRobotAnswersStatus1_FalseWithoutRobot()
        {
            using (Robot entry = new Robot("R001"))
            {
                // CheckGeomagneticStatus waits for the robot's answer, so it runs on another task
                // while the test reads the request and replies with status 1.
                Task<bool> status = Task.Run(() => MainStarter.CheckGeomagneticStatus(1));
                Assert.NotNull(entry.Read("check_geomagnetic_status"));
                entry.Send(new { service = "check_geomagnetic_status", status = 1, duration = 1500 });
                Assert.True(await status);
            }
            // After the robot has disconnected, the check returns false.
            Assert.False(MainStarter.CheckGeomagneticStatus(1));
        }

        [Fact]
        public void ConfirmCharge_SavesPaymentAndOpensExit()
        {
            using (Robot exit = new Robot("R002"))
            {
                Bill(exit, "粤B10004", "10");
                int mark = host.Mark();
                JObject reply = exit.Ask(ConfirmCharge("粤B10004", "粤B10004", InTime("粤B10004"), OutTime()), "equipment_confirm_charge");
                Assert.Equal("0", (string)reply["rescode"]);
                Assert.Equal("1", (string)reply["gate_status"]);
                // The full payment of 1000 is stored as 10 in the charge record.
                Assert.Equal("10", Text("select RealChargeAmount from tc_chargerecordinfo where CarCode='粤B10004'"));
                Assert.True(host.Printed(mark, "TriggerCarCodeOut 粤B10004"));
                Assert.True(host.Printed(mark, "Send_Client_CarCharge 粤B10004"));
            }
        }

        [Fact]
        public void ConfirmCharge_RefusedBranches()
        {
            using (Robot exit = new Robot("R002"))
            {
                Bill(exit, "粤B10005", "10");
                string inTime = InTime("粤B10005");
                // An empty corrected plate is refused with "1"; a plate that never entered gets
                // "5".
                Assert.Equal("1", (string)exit.Ask(ConfirmCharge("", "粤B10005", inTime, OutTime()), "equipment_confirm_charge")["rescode"]);
                Assert.Equal("5", (string)exit.Ask(ConfirmCharge("粤B19999", "粤B19999", inTime, OutTime()), "equipment_confirm_charge")["rescode"]);
                // A plate_no different from the corrected plate gets "8" and gate status "2".
                JObject other = exit.Ask(ConfirmCharge("粤B10005", "粤B10006", inTime, OutTime()), "equipment_confirm_charge");
                Assert.Equal("8", (string)other["rescode"]);
                Assert.Equal("2", (string)other["gate_status"]);
            }
        }

        [Fact]
        public void OperateGate_EntryByPlateAndManualGate()
        {
            using (Robot entry = new Robot("R001"))
            using (Robot exit = new Robot("R002"))
            {
                // One mark before both requests, so both Printed checks search from the same
                // point.
                int mark = host.Mark();
                // operate_type "0" with a plate and ground_status "1" enters the car and stores an
                // entry record.
                JObject reply = entry.Ask(new { service = "equipment_operate_gate", plate_no = "粤B10007", operate_type = "0", ground_status = "1" }, "equipment_operate_gate");
                Assert.Equal("0", (string)reply["rescode"]);
                Assert.Equal("1", (string)reply["gate_status"]);
                Assert.True(host.Printed(mark, "TriggerCarCodeIn 粤B10007"));
                Assert.NotNull(InTime("粤B10007"));

                // operate_type "1" without a plate opens the gate of the robot's own lane 2.
                JObject gate = exit.Ask(new { service = "equipment_operate_gate", operate_type = "1" }, "equipment_operate_gate");
                Assert.Equal("1", (string)gate["gate_status"]);
                Assert.True(host.Printed(mark, "OperateGate 通道2"));
            }
        }

        [Fact]
        public void OperateGate_NoEntryWithoutGroundSignal()
        {
            using (Robot entry = new Robot("R001"))
            {
                // With ground_status "0" the gate status is "2" and no entry record is written.
                JObject reply = entry.Ask(new { service = "equipment_operate_gate", plate_no = "粤B10008", operate_type = "0", ground_status = "0" }, "equipment_operate_gate");
                Assert.Equal("2", (string)reply["gate_status"]);
                Assert.Null(InTime("粤B10008"));
            }
        }

        [Fact]
        public void CorrectPlate_FixesInParkRecordAndLetsCarOut()
        {
            using (Robot exit = new Robot("R002"))
            {
                host.Run("in 1 粤B1234X");
                string guid = Text("select GUID from tc_usercrdtm_in where CarCode='粤B1234X'");
                string inTime = InTime("粤B1234X");
                // The car entered as 粤B1234X but is read as 粤B10009 at the exit.
                host.Run("out 2 粤B10009 10");
                int mark = host.Mark();
                // billingid carries the in-park plate and uuid is the car park id, "_" and the
                // GUID of the entry row; the reply must report success and the car must leave
                // under the corrected plate.
                JObject reply = exit.Ask(new { service = "equipment_correct_plate_no", plate_no = "粤B10009", correct_inplate_no = "粤B10009", billingid = "粤B1234X", entering_datetime = inTime, uuid = ConfigInfo.publicParam.xb_car_park_id + "_" + guid }, "equipment_correct_plate_no");
                Assert.Equal("0", (string)reply["correct_status"]);
                Assert.Equal("success", (string)reply["resmsg"]);
                Assert.True(host.Printed(mark, "TriggerCarCodeOut 粤B10009 通道2 CorrectCarCode 场内记录 粤B10009"));
            }
        }

        /// <summary>
        /// The car is billed at exit 2 and the photo of its trigger record is on disk.
        /// </summary>
        private string LanePhoto(string plate)
        {
            host.Run("out 2 " + plate + " 10");
            string photo = Text("select CarImage from tc_cartriggerrecords where ChannelID=2 order by RecordID desc limit 1");
            Directory.CreateDirectory(host.Folder + "photos");
            // CarImage holds a file name relative to the photo folder; a small file is written
            // there so the upload has data to send.
            File.WriteAllText(host.Folder + "photos/" + photo, "jpeg");
            return photo;
        }

        [Fact]
        public void LaneImage_UploadedUnderCloudPath()
        {
            using (Robot exit = new Robot("R002"))
            {
                string photo = LanePhoto("粤B10010");
                JObject reply = exit.Ask(new { service = "equipment_currentlane_image" }, "equipment_currentlane_image");
                string path = "parking/departure/" + ConfigInfo.publicParam.xb_car_park_id + "/" + DateTime.Now.ToString("yyyyMM") + "/" + photo;
                Assert.Equal(path, (string)reply["imagepath"]);
                Assert.True(Until(() => File.Exists(host.Folder + "oss/" + path)));
            }
        }

        [Fact]
        public void LaneImage_FailingUploadTriedTwice()
        {
            using (Robot exit = new Robot("R002"))
            {
                LanePhoto("粤B10015");
                // A plain file named oss-file makes every write beneath oss-file/ fail, so each
                // upload attempt errors out.
                File.WriteAllText(host.Folder + "oss-file", "");
                string ossFolder = AliyunOSS.OssFolder;
                AliyunOSS.OssFolder = host.Folder + "oss-file/";
                try
                {
                    int mark = host.Mark();
                    exit.Ask(new { service = "equipment_currentlane_image" }, "equipment_currentlane_image");
                    // n error lines split the text into n + 1 parts.
                    Func<int> tries = () => host.Output(mark).Split("循环上传进出场图片异常").Length - 1;
                    Assert.True(Until(() => tries() >= 2));
                    // After at least two attempts are seen, the extra wait shows that no third
                    // attempt follows.
                    System.Threading.Thread.Sleep(500);
                    Assert.Equal(2, tries());
                }
                finally
                {
                    // OssFolder is static and shared by all tests, so it is restored even when an
                    // assertion fails.
                    AliyunOSS.OssFolder = ossFolder;
                }
            }
        }

        [Fact]
        public void LaneImage_EmptyPathWithoutTriggerRecord()
        {
            using (Robot entry = new Robot("R001"))
            {
                // After every lane 1 trigger record is set to Status 1, the entry robot expects an
                // empty path with rescode "0".
                DbHelperSQLite.Execute("update tc_cartriggerrecords set Status=1 where ChannelID=1");
                JObject reply = entry.Ask(new { service = "equipment_currentlane_image" }, "equipment_currentlane_image");
                Assert.Equal("", (string)reply["imagepath"]);
                Assert.Equal("0", (string)reply["rescode"]);
            }
        }

        [Fact]
        public void Discount_BarcodeLowersBill()
        {
            using (Robot exit = new Robot("R002"))
            {
                Bill(exit, "粤B10011", "10");
                int mark = host.Mark();
                // Code "1-0001" takes 500 off the 1000 bill, leaving 500 unpaid, shown on the LED
                // as 5.00.
                exit.Send(Discount("粤B10011", "1-0001"));
                JObject bill = exit.Read("car_park_out_bill");
                Assert.Equal(500, (int)bill["amount_unpaid"]);
                Assert.Equal(500, (int)bill["discount_amount"]);
                Assert.Equal("1-0001", (string)bill["discount_items"][0]["discount_code"]);
                Assert.True(host.Printed(mark, "ShowLed 粤B10011 通道2 5.00"));
            }
        }

        [Fact]
        public void Discount_UnknownCodeTipsRobot_ValidCodesBeforeItStillApply()
        {
            using (Robot exit = new Robot("R002"))
            {
                Bill(exit, "粤B10012", "10");
                // An invalid code gets the Discount_Invalid tip, and the next read waits the full
                // 5 s to show that no new bill is sent.
                exit.Send(Discount("粤B10012", "99-0001"));
                JObject tip = exit.Read("car_park_show_message");
                Assert.Equal("Discount_Invalid", (string)tip["biz_code"]);
                Assert.Null(exit.Read("car_park_out_bill"));

                // With a valid code ahead of an invalid one, the valid discount still applies:
                // 1000 − 500 = 500 unpaid.
                exit.Send(Discount("粤B10012", "1-0003", "99-0002"));
                Assert.Equal(500, (int)exit.Read("car_park_out_bill")["amount_unpaid"]);
            }
        }

        [Fact]
        public void Discount_ToZeroSavesPaymentAndLetsCarOut()
        {
            using (Robot exit = new Robot("R002"))
            {
                // A bill of 5 and code "1-0002" bring the amount to zero; the reduction of 5 is
                // stored and the car leaves without paying.
                Bill(exit, "粤B10013", "5");
                int mark = host.Mark();
                exit.Send(Discount("粤B10013", "1-0002"));
                Assert.True(host.Printed(mark, "TriggerCarCodeOut 粤B10013"));
                Assert.Equal("5", Text("select ReductionAmount from tc_chargerecordinfo where CarCode='粤B10013'"));
            }
        }

        [Fact]
        public void Discount_BoxTicketOfCarInParkLetsItOut()
        {
            using (Robot entry = new Robot("R001"))
            using (Robot exit = new Robot("R002"))
            {
                // The ticket with serial 5678 enters the car as PX5678, as in
                // CheckIn_PaperTicketEntersAsPX.
                entry.Ask(new { service = "equipment_check_in", uuid = "t1", serial = "5678", entering_datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, "equipment_check_in");
                host.Run("out 2 无车牌 0");
                int mark = host.Mark();
                // The scanned code is BoxQRCodeAddress followed by the ticket serial; the exit
                // must correct the car to PX5678 and let it out.
                exit.Send(Discount("无车牌", ConfigInfo.BoxQRCodeAddress + "5678"));
                Assert.True(host.Printed(mark, "TriggerCarCodeOut 无车牌 通道2 CorrectCarCode 场内记录 PX5678"));
            }
        }

        [Fact]
        public void Discount_BoxTicketLetsCarOutOnLaneWithoutBill()
        {
            // Lane 5 and station R011 are new, so no bill has reached the robot before the ticket
            // scan.
            ExitLane(5, "R011");
            using (Robot entry = new Robot("R001"))
            using (Robot exit = new Robot("R011"))
            {
                entry.Ask(new { service = "equipment_check_in", uuid = "t4", serial = "5680", entering_datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, "equipment_check_in");
                int mark = host.Mark();
                exit.Send(Discount("无车牌", ConfigInfo.BoxQRCodeAddress + "5680"));
                Assert.True(host.Printed(mark, "TriggerCarCodeOut 无车牌 通道5 CorrectCarCode 场内记录 PX5680"));
            }
        }

        [Fact]
        public void ReceiveCash_LowersBillThenLetsCarOut()
        {
            using (Robot exit = new Robot("R002"))
            {
                Bill(exit, "粤B10014", "10");
                int mark = host.Mark();
                // 500 received is 5 paid, leaving 1000 − 500 = 500 unpaid; the same message is
                // sent again below.
                object cash = new { service = "equipment_receive_cash", uuid = "c1", receive_cash = "500", entering_datetime = InTime("粤B10014"), corrected_plate = "粤B10014", charge_source = "1007", charge_type = "0" };
                exit.Send(cash);
                // Read drops lines of other services, so this order expects the new bill to arrive
                // before the receive_cash reply.
                Assert.Equal(500, (int)exit.Read("car_park_out_bill")["amount_unpaid"]);
                Assert.Equal("0", (string)exit.Read("equipment_receive_cash")["rescode"]);
                Assert.True(host.Printed(mark, "ShowLed 粤B10014 通道2 5.00"));
                Assert.Equal("5", Text("select PreMoney from tc_chargerecordinfo_pre where GUID='c1'"));

                // A second 500 with the same uuid covers the rest, and the car must leave by cash.
                exit.Ask(cash, "equipment_receive_cash");
                Assert.True(host.Printed(mark, "TriggerCarCodeOut 粤B10014 通道2 ByCashEnter"));
            }
        }

        [Fact]
        public void ReceiveCash_LetsCarOutByTriggerRecordOnLaneWithoutBill()
        {
            ExitLane(4, "R010");
            // The car is billed on lane 4 before R010 connects, so the robot has no bill and
            // payment must rely on the lane's trigger record.
            host.Run("in 1 粤B10017");
            host.Run("out 4 粤B10017 10");
            using (Robot exit = new Robot("R010"))
            {
                int mark = host.Mark();
                JObject reply = exit.Ask(new { service = "equipment_receive_cash", uuid = "c2", receive_cash = "500", entering_datetime = InTime("粤B10017"), corrected_plate = "粤B10017", charge_source = "1007", charge_type = "0" }, "equipment_receive_cash");
                Assert.Equal("success", (string)reply["resmsg"]);
                Assert.True(host.Printed(mark, "TriggerCarCodeOut 粤B10017 通道4 ByCashEnter"));
            }
        }

        [Fact]
        public void CheckIn_PaperTicketEntersAsPX()
        {
            using (Robot entry = new Robot("R001"))
            {
                int mark = host.Mark();
                // Serial 1234 enters as PX1234 on the robot's lane 1, and the reply echoes the
                // uuid.
                JObject reply = entry.Ask(new { service = "equipment_check_in", uuid = "t2", serial = "1234", entering_datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, "equipment_check_in");
                Assert.Equal("0", (string)reply["rescode"]);
                Assert.Equal("t2", (string)reply["uuid"]);
                Assert.True(host.Printed(mark, "TriggerCarCodeIn PX1234 通道1"));
            }
        }

        [Fact]
        public void CheckIn_RefusedOnExitRobot()
        {
            using (Robot exit = new Robot("R002"))
            {
                // Checking in at the exit robot is refused with "170001".
                JObject reply = exit.Ask(new { service = "equipment_check_in", uuid = "t3", serial = "1235", entering_datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, "equipment_check_in");
                Assert.Equal("170001", (string)reply["rescode"]);
            }
        }

        [Fact]
        public void Alarm_SavedAndTippedOnceWithin300s()
        {
            using (Robot entry = new Robot("R001"))
            {
                int mark = host.Mark();
                Assert.Equal("0", (string)entry.Ask(new { service = "equipment_alarm", uuid = "a1", alarm_code = "2" }, "equipment_alarm")["rescode"]);
                Assert.True(host.Printed(mark, "Send_Client_Tips 东门入口(道闸故障)"));
                // A second alarm with the same code right after the first is still acknowledged,
                // but only one alarm row and one tip are expected.
                Assert.Equal("0", (string)entry.Ask(new { service = "equipment_alarm", uuid = "a2", alarm_code = "2" }, "equipment_alarm")["rescode"]);
                Assert.Equal("1", Text("select count(*) from tc_systemalarm where AlarmCode=2"));
                // The parts after the first split are the occurrences after the mark; exactly one
                // is expected.
                Assert.Single(host.Output(mark).Split("Send_Client_Tips")[1..]);
            }
        }
    }
}
