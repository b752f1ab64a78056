/*
 * Connects one parking robot, identified by its machine number, to the parking system. The
 * constructor and ProcessData load the robot's station record and channel record through the BLL
 * objects. The overridden Process_* handlers answer robot requests: confirming a payment,
 * operating the gate, correcting a plate, fetching a lane image, applying discounts, taking cash,
 * issuing an entry ticket and raising alarms. To do this they read in-lot and entry records, call
 * the static iCoreControl to trigger entry, exit or the gate, and push results to clients through
 * iDataShare. MainStarter pushes entry and exit data in through SendCarInData and SendCarOutData.
 * SendCarOutData keeps the bill in carChargeData, and the later charge, discount and cash requests
 * compare against that object and change it.
 */
using ACS_Parking.Commons;
using ACS_Parking.Commons.CommonBusiness;
using ACS_Parking.Commons.CommonData;
using ACS_Parking.Commons.CommonInterface;
using ACS_Parking.Commons.VideoRecognition;
using ACS_Parking.Model;
using MachineLib.JQRXModel;
using MachineLib.MachineFactory;
using Newtonsoft.Json;
using PakingVideo_ParkingCharge;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Util;

namespace Reformer.Parking.Machine.JQRXMachineEx
{
    /// <summary>
    /// 机器人实体
    /// </summary>
    public class JQRXMachineEntity : MachineLib.Machine.JQRXMachine
    {
        #region 核心字段

        /// <summary>
        /// Station record found by this robot's machine number in Init(). Its RecordID is used as
        /// the device or station ID, Port is used for the ground-sensor query, and StationIp is
        /// kept equal to the connection's remote IP. When no station matches, it stays null and the
        /// handlers that read it fail inside their own try blocks.
        /// </summary>
        pb_station modelpb_station;
        /// <summary>
        /// Channel record loaded from the station's ChannelID. Entry-side handling (ticket
        /// check-in, plate entry through operate_gate) runs only when InOrOut is 0. Plate
        /// correction and the exit re-trigger run only when it is 1.
        /// </summary>
        tc_channel modeltc_channel;
        /// <summary>
        /// The last exit bill pushed for this channel through SendCarOutData. It is the same object
        /// the caller passed, not a copy. It stays null until the first push, and confirm-charge,
        /// discount, cash and plate-correction requests match against it and mutate it.
        /// </summary>
        CarChargeData carChargeData;
        /// <summary>
        /// Shared by every robot instance and assigned by MainStarter.Init before the servers
        /// start. Most handlers check it for null and report the delegate as unregistered instead
        /// of triggering anything.
        /// </summary>
        public static ACS_Parking.Commons.CommonInterface.ICoreControl iCoreControl;
        /// <summary>
        /// Shared by every instance, like iCoreControl, and used only to push entry, charge and tip
        /// updates to clients. It is checked for null at most call sites.
        /// </summary>
        public static ACS_Parking.Commons.CommonInterface.IDataShare iDataShare;
        /// <summary>
        /// Data-access objects, one set per robot instance. Each handler uses them to read or write
        /// the matching table directly.
        /// </summary>
        ACS_Parking.BLL.pb_station bllpb_station = new ACS_Parking.BLL.pb_station();
        ACS_Parking.BLL.tc_channel blltc_channel = new ACS_Parking.BLL.tc_channel();
        ACS_Parking.BLL.tc_recognitioncamera blltc_recognitioncamera = new ACS_Parking.BLL.tc_recognitioncamera();
        ACS_Parking.BLL.tc_cartriggerrecords blltc_cartriggerrecords = new ACS_Parking.BLL.tc_cartriggerrecords();
        ACS_Parking.BLL.tc_usercrdtmout_anomaly blltc_usercrdtmout_anomaly = new ACS_Parking.BLL.tc_usercrdtmout_anomaly();
        ACS_Parking.BLL.tc_usercrdtm_in blltc_usercrdtm_in = new ACS_Parking.BLL.tc_usercrdtm_in();
        ACS_Parking.BLL.tc_usercrdtm blltc_usercrdtm = new ACS_Parking.BLL.tc_usercrdtm();
        ACS_Parking.BLL.tc_chargerecordinfo blltc_chargerecordinfo = new ACS_Parking.BLL.tc_chargerecordinfo();
        ACS_Parking.BLL.tc_notcashpayinfo blltc_notcashpayinfo = new ACS_Parking.BLL.tc_notcashpayinfo();
        ACS_Parking.BLL.tc_Charge_JM blltc_Charge_JM = new ACS_Parking.BLL.tc_Charge_JM();
        ACS_Parking.BLL.pb_dictype bllpb_dictype = new ACS_Parking.BLL.pb_dictype();
        ACS_Parking.BLL.tc_chargerule blltc_chargerule = new ACS_Parking.BLL.tc_chargerule();
        ACS_Parking.BLL.pb_operator bllpb_operator = new ACS_Parking.BLL.pb_operator();
        ACS_Parking.BLL.tc_systemalarm blltc_systemalarm = new ACS_Parking.BLL.tc_systemalarm();
        ACS_Parking.BLL.tc_chargerecordinfo_pre blltc_chargerecordinfo_pre = new ACS_Parking.BLL.tc_chargerecordinfo_pre();
        ACS_Parking.BLL.tc_chargerecordinfo_change blltc_chargerecordinfo_change = new ACS_Parking.BLL.tc_chargerecordinfo_change();
        /// <summary>
        /// Saves bills: AddBillDataRecord for payments confirmed by the robot, and
        /// AddCarChargeDataRecord for bills cleared locally by discounts or cash.
        /// </summary>
        ParkingChargeClass chargeClass = new ParkingChargeClass(); 
        #endregion

        #region 构造方法

        public JQRXMachineEntity(string machineNo, UtilsLib.IO.Log.ILog log, RFMachineFactory machineFactory)
            : base(machineNo, log, machineFactory)
        {
            // Loads the station and channel as soon as the instance is created, so handlers
            // reached before any ProcessData call already have them.
            Init();
        } 
        #endregion
        #region 重写方法

        public override void ProcessData(byte[] data)
        {

            // A cached channel is refreshed through Init(channelID) with its own ID. That overload
            // reloads only when the station is missing, and it also writes a changed remote IP
            // back to the station record.
            if (modeltc_channel != null)
            {
                Init(modeltc_channel.ChannelID);
            }
            else
            {
                Init();
            }
            // The records are refreshed before the bytes reach the base class, so whatever it runs
            // for this data sees the current station and channel.
            base.ProcessData(data);
        }

        /// <summary>
        /// 处理确认收费
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override Out_equipment_confirm_charge Process_equipment_confirm_charge(In_equipment_confirm_charge model)
        {
            // Stores a payment made on the robot side, then opens the exit only when the local
            // state matches. The reply codes are: "1" empty corrected plate, "3" save failed, "5"
            // no in-lot record, "6" no cached bill, "8" plate or time mismatch, "9" no core
            // delegate, "0" exit triggered, "-1" exception.
            Out_equipment_confirm_charge omodel = new Out_equipment_confirm_charge(this.machineNo);
            string rescode = "-1";
            bool isNeedOpenGate = false;
            string resmsg = "";

            // Read before any check, so the value is echoed in the reply even when the request is
            // rejected later.
            string zero_pay_type = "";//0:不是无缝支付;1:是无缝支付
            try
            {
                // 车牌号
                string correctedPlate = model.biz_data.corrected_plate;
                zero_pay_type = model.biz_data.zero_pay_type;

                if (!string.IsNullOrEmpty(correctedPlate))
                {
                    // DateTime.Parse throws on a malformed time. The catch block then leaves
                    // rescode at "-1" and the gate closed.
                    DateTime enteringDatetime = DateTime.Parse(model.biz_data.entering_datetime);

                    // Lookup order for the user, serial, charge rule and lot: the in-lot record
                    // first, then the entry record, then the default temporary charge rule. Only
                    // the in-lot record allows the gate to open at the end.
                    tc_usercrdtm_in modeltc_usercrdtm_in = blltc_usercrdtm_in.GetModelByCarCodeAndTime(correctedPlate,enteringDatetime);

                    string userName = "";
                    string serial = "";
                    int chargeRuleID = 0;
                    // This channel's lot is the fallback. A record found by the lookups replaces
                    // it.
                    int parkingLotID = this.modeltc_channel.ParkingLotID;
                    if (modeltc_usercrdtm_in!=null)
                    {
                        userName = modeltc_usercrdtm_in.UserName;
                        serial = modeltc_usercrdtm_in.Serial;
                        chargeRuleID = modeltc_usercrdtm_in.ChargeRuleID;
                        parkingLotID = modeltc_usercrdtm_in.ParkingLotID;
                    }
                    else
                    {
                        tc_usercrdtm modeltc_usercrdtm = blltc_usercrdtm.GetModelByCarCodeAndTime(correctedPlate, enteringDatetime);
                        if (modeltc_usercrdtm!=null)
                        {
                            userName = modeltc_usercrdtm.UserName;
                            serial = modeltc_usercrdtm.Serial;
                            chargeRuleID = modeltc_usercrdtm.ChargeRuleID;
                            parkingLotID = modeltc_usercrdtm.ParkingLotID;
                            log.WriteLogMessage("+++++++++++++++保存收费记录：场内记录没有只能从进场纪录找" + correctedPlate+"inTime:"+ enteringDatetime);
                        }
                        else
                        {
                            // With neither record found, userName and serial stay empty and the
                            // lot stays the channel's lot. Only the charge rule is filled, from
                            // the default.
                            chargeRuleID = blltc_chargerule.Get_TempChargeTypeID();
                            log.WriteLogMessage("+++++++++++++++保存收费记录：场内记录没有,进场纪录也没有收费规则只能取默认" + correctedPlate + "inTime:" + enteringDatetime+";默认收费规则id:"+ chargeRuleID);
                        }
                    }
      
                    int channelID = this.modeltc_channel.ChannelID;
                    int deviceID = this.modelpb_station.RecordID;
                    string charge_car_code = model.biz_data.plate_no;
                    DateTime leaving_datetime = DateTime.Parse(model.biz_data.leaving_datetime);
                    DateTime charge_datetime = DateTime.Parse(model.biz_data.charge_datetime);
                    // Amounts arrive as integer cents in strings. For example "1250" gives 1250 *
                    // 1.0M / 100 = 12.50. Multiplying by the decimal literal makes the division
                    // decimal instead of integer. An empty or non-numeric value throws and aborts
                    // the whole request.
                    decimal chargeMoney = int.Parse(model.biz_data.amount_receivable) * 1.0M / 100;
                    decimal paidMoney = int.Parse(model.biz_data.amount_received) * 1.0M / 100;
                    decimal JMMoney = int.Parse(model.biz_data.discount_amount) * 1.0M / 100;
                    decimal unionUsedAmount = 0;
                    decimal nonCashUsedAmount = 0;
                    string receiptNo = "";
                    // Defaults to "0" so that int.Parse on it at the SureChargeData call succeeds
                    // when no pay block is sent. A pay block replaces it with its own
                    // charge_channel, which must then parse as an integer.
                    string chargeChannel = "0";
                    string out_trade_no = model.pay.out_trade_no;
                    // -1 marks "not supplied" for both terminal and channel. It is kept when the
                    // pay block or the field is empty.
                    int charge_terminal = -1;
                    int charge_channel_new = -1;
                    string invoice_trade_no = model.invoice_trade_no;

                    string extend_info = model.extend_info;

                    List<DiscountClass> discount_items = model.biz_data.discount_items;
                    List<MallConsumerReliefModel> lstModelMallConsumerReliefModel = null;

                    // Cash paid at the robot, in cents, kept apart from the non-cash total below.
                    if (model.cash != null && !string.IsNullOrEmpty(model.cash.amount))
                    {
                        unionUsedAmount = int.Parse(model.cash.amount) * 1.0M / 100;
                    }
                    // Non-cash payment data is taken only when total_fee is present. Receipt
                    // number and channel come from the same block.
                    if (model.pay != null && !string.IsNullOrEmpty(model.pay.total_fee))
                    {
                        nonCashUsedAmount = int.Parse(model.pay.total_fee) * 1.0M / 100;
                        receiptNo = model.pay.receipt_no;
                        chargeChannel = model.pay.charge_channel;
                        charge_terminal = !string.IsNullOrEmpty(model.pay.charge_terminal) ? int.Parse(model.pay.charge_terminal) : charge_terminal;
                        charge_channel_new= !string.IsNullOrEmpty(model.pay.charge_channel_new) ? int.Parse(model.pay.charge_channel_new) : charge_channel_new;
                    }

                    // Relief rows are built only for a positive discount amount. Otherwise the
                    // list stays null, BillData gets no reliefs and no write-off is sent later.
                    if (JMMoney > 0)
                    {
                        if (discount_items != null && discount_items.Count > 0)
                        {
                            lstModelMallConsumerReliefModel = new List<MallConsumerReliefModel>();

                            MallConsumerReliefModel modelMallConsumerReliefModel = null;
                            foreach (DiscountClass discountClass in discount_items)
                            {
                                // Each discount item has its own try, so one bad item is logged
                                // and skipped, for example a non-numeric discount_operator_id,
                                // while the rest are still saved. An empty operator ID falls back
                                // to the remote-message operator.
                                try
                                {
                                    int operatorId = !string.IsNullOrEmpty(discountClass.discount_operator_id) ? int.Parse(discountClass.discount_operator_id) : PublicData.remoteMsgOperatorID;
                                    modelMallConsumerReliefModel = OperateDiscountClass.BuildXBSaveReliefModel(discountClass.discount_rule_id,
                                        discountClass.discount_time, discountClass.discount_amount, discountClass.discount_amount_theory, operatorId,
                                        channelID, discountClass.discount_type, discountClass.discount_name, discountClass.discount_code, discountClass.discount_key, discountClass.discount_value,
                                        discountClass.mch_id, discountClass.mch_name, discountClass.card_id, discountClass.card_name);
                                    lstModelMallConsumerReliefModel.Add(modelMallConsumerReliefModel);
                                }
                                catch (Exception ex)
                                {
                                    log.WriteErrorLogMessage("-----------添加减免异常" + ex.ToString());
                                }
                            }
                        }
                        else
                        {
                            log.WriteLogMessage("++++++++机器人下发确认收费：减免金额大于0，但是不存在减免项列表");
                        }
                    }


                    // SureChargeData goes in by ref. The record IDs read from it at the write-off
                    // step come from this call.
                    BillData billData = new BillData(userName,serial,correctedPlate, enteringDatetime, chargeRuleID, charge_datetime, null, chargeMoney, paidMoney, JMMoney, lstModelMallConsumerReliefModel);
                    SureChargeData sureChargeData = new SureChargeData(PublicData.remoteMsgOperatorID, 1007,
                        deviceID, channelID, parkingLotID, unionUsedAmount, nonCashUsedAmount, receiptNo, int.Parse(chargeChannel), charge_terminal, charge_channel_new, invoice_trade_no, extend_info, out_trade_no);
                    bool flag = chargeClass.AddBillDataRecord(billData, ref sureChargeData);

                    // The bill is saved before any gate decision. Codes 5, 6, 8 and 9 therefore
                    // mean the payment is stored but the barrier stays shut.
                    if (flag)
                    {
                        resmsg += "收费记录已保存,";

                        if (modeltc_usercrdtm_in != null)
                        {
                            if (this.carChargeData != null)
                            {
                                // Two ways to match. The paid plate is a real plate, not the
                                // placeholder literal, and equals the cached trigger plate. Or
                                // plate plus leaving time equals the cached trigger plate plus its
                                // out time, checked by CheckCurrentPlateNo.
                                if ((model.biz_data.plate_no != "无车牌" && this.carChargeData.triggerCarCode == model.biz_data.plate_no) ||
                                    CheckCurrentPlateNo(model.biz_data.plate_no, model.biz_data.leaving_datetime))
                                {
                                    if (iCoreControl!=null)
                                    {
                                        TriggerCarCodeOutData triggerCarCodeOutData = new TriggerCarCodeOutData(modeltc_usercrdtm_in, channelID, model.biz_data.plate_no, TriggerCarCodeOutData.TriggerCarCodeOutMode.Bill);
                                        // Only a successful exit trigger rewrites the cached bill
                                        // into a paid BeyondBill with the gate open and pushes it
                                        // to clients.
                                        if (iCoreControl.TriggerCarCodeOut(triggerCarCodeOutData))
                                        {
                                            this.carChargeData.carCodeIn = correctedPlate;
                                            this.carChargeData.chargeMoney = chargeMoney;
                                            this.carChargeData.paidMoney = paidMoney;
                                            this.carChargeData.JMMoney = JMMoney;
                                            this.carChargeData.chargeRuleID = chargeRuleID;
                                            this.carChargeData.inTime = enteringDatetime;
                                            this.carChargeData.payTime = charge_datetime;
                                            this.carChargeData.carChargeType = CarChargeType.BeyondBill;
                                            this.carChargeData.zeroOpenGate = GateStatusType.Enum_open;

                                            if (iDataShare!=null)
                                            {
                                                iDataShare.Send_Client_CarCharge(this.carChargeData);
                                            }
                                           

                                        }

                                        // Code "0" is set even when TriggerCarCodeOut returns
                                        // false. The gate state comes only from isNeedOpenGate.
                                        // resmsg is overwritten, which drops the "saved" text
                                        // added earlier.
                                        rescode = "0";
                                        isNeedOpenGate = triggerCarCodeOutData.isNeedOpenGate;
                                        resmsg = "success";
                                    }
                                    else
                                    {
                                        rescode = "9";
                                        resmsg += correctedPlate + "处理确认收费委托未注册,不开闸";
                                    }
                                    
                                }
                                else
                                {
                                    rescode = "8";
                                    resmsg += "当前缴费账单与本地账单的车牌不匹配,不开闸;" + "缴费账单车牌+时间=" + model.biz_data.plate_no + " " + model.biz_data.leaving_datetime + "----本地出场账单车牌+时间=" + this.carChargeData.triggerCarCode + " " + this.carChargeData.outTime.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                            }
                            else
                            {
                                rescode = "6";
                                resmsg += "当前缴费账单对应机器人实体为空(可以排查通信服务是否被重启),不开闸;";
                            }
                           
                        }
                        else
                        {
                            rescode = "5";
                            resmsg += "当前缴费账单对应场内停车记录为空,不开闸;";
                        }
                        // The write-off runs for any relief rows once the bill is saved, whether
                        // or not the gate opened.
                        if (lstModelMallConsumerReliefModel != null && lstModelMallConsumerReliefModel.Count > 0)
                        {
                            // The non-cash record ID is preferred. The cash record ID is used only
                            // when no non-cash record was created.
                            int tmpChargeRecordID = sureChargeData.notCashChargeRecordID > 0 ? sureChargeData.notCashChargeRecordID : sureChargeData.cashChargeRecordID;
                            string orderNo = OperateDataClass.GetJQRXDiscountWriteOffOrderNo(tmpChargeRecordID.ToString(), charge_datetime);

                            // charge_datetime is passed as the leaving time and "1" as the
                            // operation type. The order amount is the receivable in cents,
                            // truncated by the cast: 12.50 gives 1250.
                            SendWriteOffDiscount(
                                charge_car_code,
                                 charge_datetime,
                                "1",
                                 orderNo,
                                 (int)(chargeMoney * 100),
                                lstModelMallConsumerReliefModel
                                );
                        }

                    }
                    else
                    {
                        rescode = "3";
                        resmsg += correctedPlate + "保存收费记录失败;";
                        // A failed save also goes to the system error log, not only the robot log.
                        LogFileCode.Write_SystemErrorLogs("机器人收费记录保存失败！！！" + correctedPlate + ";" + enteringDatetime, 0);
                    }
                }
                else
                {
                    rescode = "1";
                    resmsg += "缴费订单的corrected_plate不可为空;";
                }
                // Logged only on the normal path. The catch block writes its own error log.
                log.WriteLogMessage(resmsg);
            }
            catch (Exception ex)
            {
                resmsg += ";处理确认收费,异常" + ex.Message;
                log.WriteErrorLogMessage("处理确认收费,异常" + ex.ToString());
            }
            
            omodel.rescode = rescode;
            // The robot is told "1" to open and "2" otherwise, including after an exception.
            omodel.gate_status = isNeedOpenGate ? "1" : "2";
            omodel.zero_pay_type = zero_pay_type;
            omodel.resmsg = resmsg;
            return omodel;
        }

        /// <summary>
        /// 处理机器人下达开闸信号
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override Out_equipment_operate_gate Process_equipment_operate_gate(In_equipment_operate_gate model)
        {
            // Handles a gate request in one of two ways. On an entrance channel with operate_type
            // "0" and a plate, it is handled as a plate entry. Otherwise operate_type is mapped to
            // an OpenGateType and passed to OperateGate. When the delegate is missing or the
            // ground sensor blocks the request, rescode stays "-1" and resmsg keeps its default
            // text.
            Out_equipment_operate_gate omodel = new Out_equipment_operate_gate(this.machineNo);
            string rescode = "-1";
            GateStatusType gate_status = GateStatusType.Closedoor;
            string operate_type = model.operate_type;
            string ground_status = model.ground_status;
            string resmsg = "default_value";
            try
            {
                string plate_no = model.plate_no;

                #region
                
                int channelID = this.modeltc_channel.ChannelID;
                int inOrOut = this.modeltc_channel.InOrOut;
                // A plate entry needs all three: an entrance channel, operate_type "0" and a
                // non-empty plate. Any other combination falls through to plain gate control.
                if (inOrOut == 0 && model.operate_type == "0" && !string.IsNullOrEmpty(plate_no))
                {
                    // An empty ground status is treated the same as "1". Any other value refuses
                    // to trigger anything.
                    if (string.IsNullOrEmpty(ground_status) || "1".Equals(ground_status))
                    {
                        if (iCoreControl != null)
                        {
                            DateTime time = DateTime.Now;
                            // The entry time is the server's current time, not a time from the
                            // robot.
                            TriggerCarCodeInData triggerCarCodeInData = new TriggerCarCodeInData(plate_no, channelID, time, 0, "");
                            // A successful entry is pushed to clients. A failed one with a
                            // non-Normal type shows the robot the tip whose dictionary name is
                            // that enum's name.
                            if (iCoreControl.TriggerCarCodeIn(triggerCarCodeInData))
                            {
                                if (iDataShare != null)
                                {
                                    iDataShare.Send_Client_CarIn(triggerCarCodeInData);
                                }
                            }
                            else
                            {
                                if (triggerCarCodeInData.triggerCarCodeInType != TriggerCarCodeInType.Normal)
                                {
                                    SendByDicItemName(plate_no, triggerCarCodeInData.triggerCarCodeInType.ToString());
                                }
                            }

                            rescode = "0";
                            // The gate state follows isNeedOpenGate, not the trigger's return
                            // value.
                            gate_status = triggerCarCodeInData.isNeedOpenGate ? GateStatusType.Enum_open : GateStatusType.Closedoor;
                            resmsg = "success";
                        }
                        else
                        {
                            log.WriteLogMessage("车辆入场委托未注册");
                        }
                    }
                    else
                    {
                        log.WriteLogMessage("不发起控制开关闸，地感状态：" + ground_status);
                    }
                }
                else
                {
                    if (iCoreControl != null)
                    {
                        // Enum.Parse accepts either a member name or a numeric string. A null or
                        // unmatched value throws, the catch runs, and the reply keeps rescode
                        // "-1".
                        OpenGateType openGateType = (OpenGateType)Enum.Parse(typeof(OpenGateType), model.operate_type);
                        OperateGateData operateGateData = new OperateGateData(channelID, PublicData.remoteMsgOperatorID, openGateType, "");
                        bool flag = iCoreControl.OperateGate(operateGateData);
                        rescode = "0";
                        gate_status = flag ? GateStatusType.Enum_open : GateStatusType.Closedoor;
                        resmsg = "success";
                    }
                    else
                    {
                        log.WriteLogMessage("道闸控制委托未注册");
                    }
                    
                }
                #endregion
            }
            catch (Exception ex)
            {
                resmsg += ";处理机器人开闸,异常" + ex.Message;
                log.WriteErrorLogMessage("处理机器人开闸,异常" + ex.ToString());
            }

            omodel.rescode = rescode;
            // The reply carries the enum's numeric value as text.
            omodel.gate_status = ((int)gate_status).ToString();
            omodel.operate_type = operate_type;
            omodel.ground_status = ground_status;
            omodel.resmsg = resmsg;
            return omodel;
        }

        /// <summary>
        /// 处理机器人纠正车牌
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override Out_equipment_correct_plate_no Process_equipment_correct_plate_no(In_equipment_correct_plate_no model)
        {
            // Corrects a plate only for the car in the cached bill. The in-lot record found by the
            // GUID derived from uuid is corrected. On exit channels, exit is then triggered again
            // with the in-lot record for the corrected plate. The reply's rescode is always "0",
            // and the real outcome is in correct_status.
            Out_equipment_correct_plate_no omodel = new Out_equipment_correct_plate_no(this.machineNo);
            #region

            string rescode = "-1";

            string resmsg = "";
            try
            {
                string plate_no = model.plate_no;
                // With no cached bill, or a plate other than its trigger plate, nothing is done
                // and correct_status stays "-1".
                if (carChargeData != null && carChargeData.triggerCarCode == plate_no)
                {
                    int channelID = this.modeltc_channel.ChannelID;
                    int inOrOut = this.modeltc_channel.InOrOut;
                    int stationID = this.modelpb_station.RecordID;
                    string billingid = model.billingid;
                    string correctedPlate = model.correct_inplate_no;
                    DateTime enteringDatetime = DateTime.Parse(model.entering_datetime);
                    DateTime operTime = DateTime.Now;
                    string saasUid = model.uuid;
                    string guid = OperateRecordsClass.Analyze_saas_uid(saasUid);
                    tc_usercrdtm_in modeltc_usercrdtm_in = blltc_usercrdtm_in.GetModelByGUID(guid);
                    bool isDelayProcess = false;
                    // The correction is skipped when no record matches the GUID or when billingid
                    // equals the corrected plate.
                    if (modeltc_usercrdtm_in != null && billingid != correctedPlate)
                    {
                        OperateRecordsClass.CorrectCarCode(ref modeltc_usercrdtm_in, correctedPlate, operTime, PublicData.remoteMsgOperatorID, modeltc_usercrdtm_in.Plate_Color, ref isDelayProcess);
                    }
                    // Only exit channels go on to re-trigger. Entrance channels end at the branch
                    // that reports success without action.
                    if (inOrOut == 1)
                    {
                        tc_cartriggerrecords modeltc_cartriggerrecords = blltc_cartriggerrecords.GetModelByChannelID(channelID, 0);
                        // Looked up by the corrected plate and the entry time given in the
                        // request.
                        tc_usercrdtm_in correctedModeltc_usercrdtm_in = blltc_usercrdtm_in.GetModelByCarCodeAndTime(correctedPlate, enteringDatetime);
                        // The channel's trigger record must still show the original plate, so a
                        // car that has since been replaced in the lane is not re-triggered.
                        if (modeltc_cartriggerrecords != null && modeltc_cartriggerrecords.CarCode == plate_no)
                        {

                            if (correctedModeltc_usercrdtm_in != null)
                            {

                                if (iCoreControl != null)
                                {
                                    // The exit is triggered with the corrected in-lot record but
                                    // the plate the camera recognised, in CorrectCarCode mode.
                                    TriggerCarCodeOutData triggerCarCodeOutData = new TriggerCarCodeOutData(correctedModeltc_usercrdtm_in, channelID, this.carChargeData.triggerCarCode, TriggerCarCodeOutData.TriggerCarCodeOutMode.CorrectCarCode);
                                    if (iCoreControl.TriggerCarCodeOut(triggerCarCodeOutData))
                                    {
                                        resmsg += "success";
                                    }
                                    else
                                    {
                                        resmsg += "纠正车牌:触发开闸处理失败;";
                                    }
                                }
                                else
                                {
                                    resmsg += "纠正车牌:触发开闸委托未注册;";
                                }
                                // correct_status becomes "0" once an in-lot record is found, even
                                // if the trigger fails or the delegate is missing. Only resmsg
                                // tells these cases apart.
                                rescode = "0";
                                
                            }
                            else
                            {
                                resmsg += "纠正车牌:" + plate_no + model.entering_datetime + "未找到对应的场内记录";
                                log.WriteLogMessage("++++++++++++++++++++++++++++++纠正车牌:" + plate_no + model.entering_datetime + "未找到对应的场内记录");
                            }
                        }
                        else
                        {
                            resmsg += "纠正车牌:" + plate_no + model.entering_datetime + "未找到对应的出场触发记录";
                            log.WriteLogMessage("++++++++++++++++++++++++++++++纠正车牌:" + plate_no + model.entering_datetime + "未找到对应的出场触发记录");
                        }
                    }
                    else
                    {
                        // Entrance robots get status "0" with no change made.
                        rescode = "0";
                        resmsg += "纠正车牌:进场机器人纠正不处理";
                        log.WriteLogMessage("++++++++++++++++++++++++++++++纠正车牌:进场机器人纠正不处理");
                    }
                }
                else
                {
                    resmsg += "纠正车牌:当前车牌与纠正识别车牌不一致不处理";
                    log.WriteLogMessage("++++++++++++++++++++++++++++++纠正车牌:当前车牌与纠正识别车牌不一致不处理");
                }
            }
            catch (Exception ex)
            {
                resmsg += ";处理机器人纠正车牌,异常" + ex.Message;
                log.WriteErrorLogMessage("++++++++++++++++++++++++++++++纠正车牌:异常" + ex.ToString());
            }

            #endregion
            // The outer code is fixed at "0". Callers must read correct_status for the result.
            omodel.rescode = "0";
            omodel.resmsg = resmsg;
            omodel.correct_status = rescode;
            return omodel;
        }

        /// <summary>
        /// 获取当前车道图片
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override Out_equipment_currentlane_image Process_equipment_currentlane_image(In_equipment_currentlane_image model)
        {
            // Builds the cloud key for the channel's last trigger image, starts a background
            // upload, and returns the key at once. event_time is the trigger date, or the current
            // time when the record has none.
            Out_equipment_currentlane_image omodel = new Out_equipment_currentlane_image(this.machineNo);
            string resmsg = "success";
            string imgpath = "";
            DateTime event_time = DateTime.Now;
            try
            {
                int channelID = this.modeltc_channel.ChannelID;
                int inOrOut = this.modeltc_channel.InOrOut;
                string fileName = "";
                tc_cartriggerrecords triggerModel = blltc_cartriggerrecords.GetModelByChannelID(channelID, 0);
                if (triggerModel != null)
                {
                    fileName = triggerModel.CarImage;
                    event_time = triggerModel.TriggerDate.HasValue ? triggerModel.TriggerDate.Value : event_time;
                    // LastIndexOf returns -1 when there is no backslash, so the index becomes 0
                    // and the whole name is kept. For "cam\a.jpg" it is 3 + 1 = 4, and
                    // Substring(4, 9 - 4) gives "a.jpg". A null CarImage throws and is caught.
                    int lastFileIndex = fileName.LastIndexOf('\\') + 1;

                    if (inOrOut == 0)
                    {
                        // Key layout: the entrance directory without trailing slashes, then the
                        // park ID, the event month as yyyyMM, and the bare file name. A directory
                        // "in/" gives "in/<park>/<yyyyMM>/a.jpg".
                        imgpath = ConfigInfo.publicParam.aliyun_parkingEntranceDir.TrimEnd('/') + "/" + ConfigInfo.publicParam.xb_car_park_id + "/" + event_time.ToString("yyyyMM") + "/" + fileName.Substring(lastFileIndex, fileName.Length - lastFileIndex);
                    }
                    else if (inOrOut == 1)
                    {
                        // Exit channels use the departure directory. Any other InOrOut leaves
                        // imgpath empty, so nothing is uploaded and the reply has an empty path.
                        imgpath = ConfigInfo.publicParam.aliyun_parkingDepartureDir.TrimEnd('/') + "/" + ConfigInfo.publicParam.xb_car_park_id + "/" + event_time.ToString("yyyyMM") + "/" + fileName.Substring(lastFileIndex, fileName.Length - lastFileIndex);
                    }
                }
                else
                {
                    log.WriteLogMessage("+++++++++++++远程协助获取当前通道图片，找不到触发的记录");
                }

                if (!string.IsNullOrEmpty(imgpath))
                {
                    // The local path uses the full CarImage value, subfolders included, while the
                    // key uses only the file name. The upload is not awaited, so a failed upload
                    // shows only in the log.
                    string filePath = TerminalInformation.PhotoPath + fileName;
                    SendAliyunImage(filePath, imgpath);
                }
                

            }
            catch (Exception ex)
            {
                resmsg = "远程协助获取当前通道图片:异常" + ex.Message;
                log.WriteErrorLogMessage("远程协助获取当前通道图片:异常" + ex.ToString());
            }

            // The code is always "0". Failures appear only in resmsg.
            omodel.rescode = "0";
            omodel.resmsg = resmsg;
            omodel.imagepath = imgpath;
            omodel.event_time = event_time.ToString("yyyy-MM-dd HH:mm:ss");
            return omodel;
        }


        /// <summary>
        /// 优惠券请求
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override Out_equipment_query_discount_info Process_equipment_query_discount_info(In_equipment_query_discount_info model)
        {
            // With discounts, the highest-index item's code is first tried as a system ticket
            // through ProcessSerial. If it is not one, all items are applied as reliefs to the
            // cached bill and the amounts are recalculated. With no discounts, exit is triggered
            // again for the cached bill when it matches.
            Out_equipment_query_discount_info omodel = new Out_equipment_query_discount_info(this.machineNo);
            string resmsg = "";
            try
            {
                
                if (model.discounts != null && model.discounts.Count > 0)
                {
                    List<DiscountClass> discount_items = model.discounts;
                    // Items are sorted by numeric index, and an index that does not parse counts
                    // as 0. LINQ OrderBy is stable, so ties keep their order: indices "2", "x",
                    // "1" sort as "x", "1", "2".
                    discount_items = discount_items.OrderBy(m =>
                    {
                        int i = 0;
                        int.TryParse(m.index, out i);
                        return i;

                    }).ToList();
                    // After sorting, the last item has the highest index, and its code is the one
                    // checked as a ticket serial.
                    string serial = discount_items[discount_items.Count-1].discount_code; 
                    bool isSystemSerial = false;
                    // ProcessSerial may trigger the exit itself and appends its messages to
                    // resmsg. It reports isSystemSerial for a code with the box QR prefix or one
                    // that matches a local record.
                    bool serialProcessed = ProcessSerial(serial, ref resmsg, out isSystemSerial);

                    // Non-system codes go on as discounts. A system code that could not be
                    // processed only gets the invalid-QR tip, and a processed one needs nothing
                    // more.
                    if (!isSystemSerial)
                    {
                        // Once cash has been applied to this bill through receive_cash, so the
                        // used-received amount is non-zero, no discount is accepted.
                        if (carChargeData == null || carChargeData.currentUsedReceivedAmount == 0)
                        {
                            // Discounts need a cached bill with an in-lot plate and entry time, a
                            // plate and leaving time that match it, and an amount still to pay.
                            if (carChargeData != null && !string.IsNullOrEmpty(carChargeData.carCodeIn) &&
                            carChargeData.inTime.HasValue && CheckCurrentPlateNo(model.plate_no, model.leaving_datetime)
                            && carChargeData.paidMoney > 0)
                            {
                                int stationID = modelpb_station.RecordID;
                                int channelID = modeltc_channel.ChannelID;
                                bool flag = false;
                                if (carChargeData.MallConsumerReliefModelList != null)
                                {
                                    // Earlier online reliefs are removed before the new set is
                                    // added: those from the remote-message operator, or those with
                                    // a data source other than "0". The loop runs backwards so a
                                    // removal does not shift entries not yet visited, and local
                                    // reliefs stay.
                                    for (int i = carChargeData.MallConsumerReliefModelList.Count - 1; i >= 0; i--)
                                    {
                                        if ((carChargeData.MallConsumerReliefModelList[i].JMOperatorID == PublicData.remoteMsgOperatorID) ||
                                            (!string.IsNullOrEmpty(carChargeData.MallConsumerReliefModelList[i].DiscountDataSource) && carChargeData.MallConsumerReliefModelList[i].DiscountDataSource != "0"))
                                        {
                                            carChargeData.MallConsumerReliefModelList.Remove(carChargeData.MallConsumerReliefModelList[i]);
                                        }

                                    }
                                }
                                else
                                {
                                    carChargeData.MallConsumerReliefModelList = new List<MallConsumerReliefModel>();
                                }
                                tc_usercrdtm_in modeltc_usercrdtm_in = blltc_usercrdtm_in.GetModelByCarCodeAndTime(carChargeData.carCodeIn, carChargeData.inTime.Value);
                                // The relief calculator starts from the in-lot record, the full
                                // charge, the pay time and the pruned relief list. Items added
                                // below go into the bill's list, which was handed to the
                                // calculator.
                                DisCountBarCodeAbstractClass disCountBarCodeClass = DisCountBarCodeAbstractClass.GetNewReliefOnline(modeltc_usercrdtm_in, carChargeData.chargeMoney, 0, carChargeData.payTime, PublicData.remoteMsgOperatorID, channelID, carChargeData.MallConsumerReliefModelList);

                                if (discount_items != null && discount_items.Count > 0)
                                {
                                    for (int i = 0; i < discount_items.Count; i++)
                                    {
                                        try
                                        {
                                            DiscountClass discountClass = discount_items[i];
                                            #region
                                           
                                            // Each item is handled one of three ways. A
                                            // discount_type recognised by IsXBJM is built
                                            // directly. An item with rule and operator source IDs
                                            // is mapped to a local relief type and operator.
                                            // Anything else is treated as a barcode, where "00"
                                            // from Process_BarCode means accepted.
                                            if (!string.IsNullOrEmpty(discountClass.discount_type) && blltc_Charge_JM.IsXBJM(int.Parse(discountClass.discount_type)))
                                            {
                                                MallConsumerReliefModel modelMallConsumerReliefModel = OperateDiscountClass.BuildXBCalcReliefModel(PublicData.remoteMsgOperatorID, channelID, discountClass.discount_type,
                                                discountClass.discount_name,discountClass.discount_code, discountClass.discount_key, discountClass.discount_value, discountClass.mch_id, discountClass.mch_name,
                                                      discountClass.card_id, discountClass.card_name);
                                                modelMallConsumerReliefModel.DiscountDataSource = discountClass.discount_data_source;
                                                carChargeData.MallConsumerReliefModelList.Add(modelMallConsumerReliefModel);
                                                flag = true;
                                            }
                                            else if (!string.IsNullOrEmpty(discountClass.discount_rule_source_id) && !string.IsNullOrEmpty(discountClass.discount_operator_source_id))
                                            {
                                                int JMTypeId = 0;
                                                int JMOperatorID = 0;
                                                if (blltc_Charge_JM.IsExistSourceid(discountClass.discount_rule_source_id, ref JMTypeId)
                                                    && bllpb_operator.IsExistSourceid(discountClass.discount_operator_source_id, ref JMOperatorID))
                                                {
                                                    MallConsumerReliefModel modelMallConsumerReliefModel = DisCountBarCodeAbstractClass.GetReliefByJMTypeID(JMTypeId, JMOperatorID, channelID);
                                                    // When the item gives no data source, a fixed source
                                                    // code is used, and the source IDs are kept for
                                                    // later reporting to the robot.
                                                    modelMallConsumerReliefModel.DiscountDataSource = !string.IsNullOrEmpty(discountClass.discount_data_source) ? discountClass.discount_data_source : "101";
                                                    modelMallConsumerReliefModel.SourceID_JMTypeID = discountClass.discount_rule_source_id;
                                                    modelMallConsumerReliefModel.SourceID_JMOperatorID = discountClass.discount_operator_source_id;
                                               
                                                    carChargeData.MallConsumerReliefModelList.Add(modelMallConsumerReliefModel);
                                                    flag = true;
                                                }
                                                else
                                                {
                                                    // When either source ID has no local match, the item
                                                    // is logged and skipped, and flag is not set for it.
                                                    log.WriteErrorLogMessage("线上下发下拉框减免请求,找不到对应的source_id");
                                                }
                                            }
                                            else
                                            {
                                                string realBarCode = "";
                                                string process_msg = "";
                                                bool barCodeFlag = disCountBarCodeClass.Process_BarCode(discountClass.discount_code, ref realBarCode, ref process_msg) == "00";
                                                // flag accumulates over the items: once one item is
                                                // accepted it stays true for the rest.
                                                flag = flag || barCodeFlag;
                                                if (barCodeFlag && !string.IsNullOrEmpty(discountClass.discount_data_source) && disCountBarCodeClass.MallConsumerReliefModelList != null)
                                                {

                                                    // The accepted barcode relief is tagged with the
                                                    // request's data source, so the next discount
                                                    // request's pruning step recognises it as online.
                                                    var reliefModel = disCountBarCodeClass.MallConsumerReliefModelList.Find(m => m.JMNumber == realBarCode);
                                                    if (reliefModel != null)
                                                    {
                                                        reliefModel.DiscountDataSource = discountClass.discount_data_source;
                                                    }
                                                }
                                            }
                                          #endregion

                                            // Because flag accumulates, RefreshTime runs after
                                            // every item from the first accepted one onward.
                                            if (flag)
                                            {
                                                disCountBarCodeClass.RefreshTime();
                                            }

                                           
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failing item, such as a non-numeric discount_type,
                                            // is logged and the loop continues with the next.
                                            log.WriteErrorLogMessage("线上下发优惠券请求,生成减免列表,异常" + ex.ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    flag = true;
                                    disCountBarCodeClass.RefreshTime();
                                }


                                // The bill's relief list is replaced by the calculator's list even
                                // when no item was accepted. The amounts are updated only when
                                // flag is set.
                                carChargeData.MallConsumerReliefModelList = disCountBarCodeClass.MallConsumerReliefModelList;
                                if (flag)
                                {

                                    // The discount is capped at the charge. With charge 20.00 and
                                    // reliefs of 25.00, JMMoney is 20.00 and paidMoney 0.00, which
                                    // takes the zero-pay branch. With reliefs of 5.00, paidMoney
                                    // is 15.00 and the LED shows 15.00.
                                    carChargeData.JMMoney = Math.Min(disCountBarCodeClass.totalJMMoney, carChargeData.chargeMoney);
                                    carChargeData.paidMoney = carChargeData.chargeMoney - carChargeData.JMMoney;

                                    carChargeData.carChargeType = CarChargeType.Immediate;

                                    decimal chargeMoney = carChargeData.paidMoney;
                                    string carCodeIn = carChargeData.carCodeIn;
                                    DateTime inTime = carChargeData.inTime.Value;
                                    int chargeRuleID = carChargeData.chargeRuleID;
                                    string triggerCarCodeOut = carChargeData.triggerCarCode;
                                    DateTime nowTime = carChargeData.payTime;
                                    // A bill reduced to zero is saved locally as a BeyondBill with
                                    // the gate open, and the exit is triggered. A remaining amount
                                    // is only shown on the LED.
                                    if (chargeMoney <= 0)
                                    {
                                        carChargeData.zeroOpenGate = GateStatusType.Enum_open;
                                        carChargeData.carChargeType = CarChargeType.BeyondBill;

                                        SureChargeData sureChargeData = new SureChargeData(PublicData.remoteMsgOperatorID,
                                                    1007, stationID, channelID, modeltc_usercrdtm_in.ParkingLotID, 0);
                                        if (chargeClass.AddCarChargeDataRecord(carChargeData, ref sureChargeData))
                                        {
                                            //触发开闸处理
                                            if (iCoreControl != null)
                                            {
                                                TriggerCarCodeOutData triggerCarCodeOutData = new TriggerCarCodeOutData(modeltc_usercrdtm_in, channelID, triggerCarCodeOut, TriggerCarCodeOutData.TriggerCarCodeOutMode.CorrectCarCode);
                                                iCoreControl.TriggerCarCodeOut(triggerCarCodeOutData);
                                            }
                                            else
                                            {
                                                resmsg += "线上下发优惠券请求,触发开闸委托未注册;";
                                            }
                                        }
                                        else
                                        {
                                            resmsg += "线上下发优惠券请求,减免至0元，保存缴费记录失败;";
                                        }

                                    }
                                    else
                                    {
                                        LedInfoData ledInfoData = new LedInfoData(carCodeIn,inTime,nowTime,chargeRuleID,channelID,1,chargeMoney, TimeClass.Get_StopTime(nowTime, inTime), !blltc_chargerule.IsTempRule(chargeRuleID), false, false, false,false);
                                        iCoreControl.ShowLed(ledInfoData);
                                    }

                                    // Either way the updated bill is sent to the robot and to
                                    // clients. A zero-pay bill goes out as BeyondBill, so the
                                    // robot sees it as immediately paid.
                                    SendCarOutDataByCarChargeData(carChargeData);

                                    if (iDataShare!=null)
                                    {
                                        iDataShare.Send_Client_CarCharge(carChargeData);
                                    }

                                }
                                else
                                {
                                    // No item was accepted: the robot shows the invalid-discount
                                    // tip and the amounts stay unchanged.
                                    SendByDicItemName(model.plate_no, TipsMessageType.Discount_Invalid.ToString());
                                    resmsg += "线上下发优惠券请求,无效优惠券,不处理;";
                                }



                            }
                            else
                            {
                                resmsg += "线上下发优惠券请求,错误的优惠减免调用，不存在当前车辆缴费信息或者当前的触发车牌和时间不匹配;";
                            }
                        }
                        else
                        {
                            resmsg += "线上下发优惠券请求,当前存在预缴金额,不能减免;";
                            SendByDicItemName(model.plate_no, TipsMessageType.QRCode_Invalid.ToString());
                        }
                    }
                    else if(!serialProcessed)
                    {
                        SendByDicItemName(model.plate_no, TipsMessageType.QRCode_Invalid.ToString());
                    }

                   
                }
                else
                {
                    // Without discount items, a matching cached bill only gets its exit triggered
                    // again from its in-lot record.
                    if (carChargeData != null && !string.IsNullOrEmpty(carChargeData.carCodeIn) &&
                      carChargeData.inTime.HasValue && CheckCurrentPlateNo(model.plate_no, model.leaving_datetime))
                    {
                        if (iCoreControl != null)
                        {
                               tc_usercrdtm_in modeltc_usercrdtm_in = blltc_usercrdtm_in.GetModelByCarCodeAndTime(carChargeData.carCodeIn,
                                    carChargeData.inTime.Value);
                            TriggerCarCodeOutData triggerCarCodeOutData = new TriggerCarCodeOutData(modeltc_usercrdtm_in,
                                modeltc_channel.ChannelID, carChargeData.triggerCarCode, TriggerCarCodeOutData.TriggerCarCodeOutMode.CorrectCarCode);
                            iCoreControl.TriggerCarCodeOut(triggerCarCodeOutData);

                        }
                        else
                        {
                            resmsg += "线上下发优惠券请求,触发开闸委托未注册;";
                        }
                    }
                    else
                    {
                        resmsg += "线上下发优惠券请求,没有优惠券信息,错误的优惠减免调用，不存在当前车辆缴费信息或者当前的触发车牌和时间不匹配;";
                    }
                }
            }
            catch (Exception ex)
            {
                resmsg += "机器人下发优惠券请求,异常" + ex.Message;
                log.WriteErrorLogMessage("机器人下发优惠券请求,异常" + ex.ToString());
            }
            // The code is always "0". resmsg becomes "success" only when nothing was appended
            // along the way.
            omodel.rescode = "0";
            omodel.resmsg = !string.IsNullOrEmpty(resmsg) ? resmsg : "success";
            return omodel;
        }

        /// <summary>
        /// 发送投入现金信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override Out_equipment_receive_cash Process_equipment_receive_cash(In_equipment_receive_cash model)
        {
            // Handles cash inserted at the robot. Each amount is first stored as a pre-charge row.
            // When the cached bill matches the plate and entry time, the cash is deducted from it.
            // Otherwise the channel's trigger record is used to trigger exit again.
            Out_equipment_receive_cash omodel = new Out_equipment_receive_cash(this.machineNo,model.uuid);
            string rescode = "0";
            string resmsg = "";
            try
            {
                int channelID = this.modeltc_channel.ChannelID;
                // Cents to yuan: "500" gives 5.00.
                decimal receive_cash = int.Parse(model.receive_cash) * 1.0M / 100;
                DateTime entering_datetime = DateTime.Parse(model.entering_datetime);
                tc_usercrdtm_in modeltc_usercrdtm_in = blltc_usercrdtm_in.GetModelByCarCodeAndTime(model.corrected_plate, entering_datetime);

                bool isAdded = this.blltc_chargerecordinfo_pre.Add(new tc_chargerecordinfo_pre()
                {
                    AddTime = DateTime.Now,
                    CarCode = model.corrected_plate,
                    ChargeSource = model.charge_source,
                    ChargeType = int.Parse(model.charge_type),
                    DeviceID = modelpb_station.RecordID,
                    GUID = model.uuid,
                    InTime = entering_datetime,
                    OperatorID = PublicData.remoteMsgOperatorID,
                    PreMoney = receive_cash,
                    Serial = modeltc_usercrdtm_in != null ? modeltc_usercrdtm_in.Serial : "",
                });

                if (isAdded)
                {
                    if (modeltc_usercrdtm_in != null)
                    {
                        // The entry time is matched as text, so the request's entering_datetime
                        // must be in exactly yyyy-MM-dd HH:mm:ss form.
                        if (carChargeData != null && carChargeData.carCodeIn == model.corrected_plate && carChargeData.inTime.Value.ToString("yyyy-MM-dd HH:mm:ss") == model.entering_datetime)
                        {
                            // Partial cash: with 15.00 owed and 5.00 inserted, the charge and the
                            // amount owed both drop by 5.00 to leave 10.00. Both received counters
                            // rise by 5.00, and the LED and the robot show the new amount.
                            if (receive_cash < carChargeData.paidMoney)
                            {
                                carChargeData.chargeMoney -= receive_cash;
                                carChargeData.paidMoney -= receive_cash;
                                carChargeData.currentReceivedAmount += receive_cash;
                                carChargeData.currentUsedReceivedAmount += receive_cash;
                                carChargeData.carChargeType = CarChargeType.Immediate;

                                LedInfoData ledInfoData = new LedInfoData(carChargeData.carCodeIn, carChargeData.inTime.Value, carChargeData.payTime, carChargeData.chargeRuleID, carChargeData.channelID, 1, carChargeData.paidMoney, TimeClass.Get_StopTime(carChargeData.payTime, carChargeData.inTime.Value), !blltc_chargerule.IsTempRule(carChargeData.chargeRuleID), false, false, false,false);
                               iCoreControl.ShowLed(ledInfoData);
                                SendCarOutDataByCarChargeData(carChargeData);

                                if (iDataShare != null)
                                {
                                    iDataShare.Send_Client_CarCharge(carChargeData);
                                }
                            }
                            else
                            {
                                // Full or excess cash: with 15.00 owed and 20.00 inserted, 15.00
                                // is used. chargeMoney drops by 15.00, the amount owed becomes 0,
                                // 20.00 is added as received and 15.00 as used.
                                decimal nowUsedMoney = carChargeData.paidMoney;
                                carChargeData.chargeMoney -= nowUsedMoney;
                                carChargeData.paidMoney = 0;
                                carChargeData.currentReceivedAmount += receive_cash;
                                carChargeData.currentUsedReceivedAmount += nowUsedMoney;

                                // A charge record is saved here only when some charge remains
                                // after the deduction, for example 5.00 left from a 20.00 bill
                                // that had 5.00 of discount.
                                if (carChargeData.chargeMoney > 0)
                                {
                                    carChargeData.zeroOpenGate = GateStatusType.Enum_open;
                                    carChargeData.carChargeType = CarChargeType.BeyondBill;

                                    SureChargeData sureChargeData = new SureChargeData(PublicData.remoteMsgOperatorID,
                                        1007, modelpb_station.RecordID, channelID, modeltc_usercrdtm_in.ParkingLotID, 0);
                                    chargeClass.AddCarChargeDataRecord(carChargeData, ref sureChargeData);

                                }

                                if (iCoreControl != null)
                                {
                                    TriggerCarCodeOutData triggerCarCodeOutData = new TriggerCarCodeOutData(modeltc_usercrdtm_in, channelID, this.carChargeData.triggerCarCode, TriggerCarCodeOutData.TriggerCarCodeOutMode.ByCashEnter);
                                    // The exit trigger runs on a background task and is not
                                    // awaited, so the reply does not reflect its result.
                                    Task.Factory.StartNew(() =>
                                    {
                                        iCoreControl.TriggerCarCodeOut(triggerCarCodeOutData);
                                    });
                                   
                                }
                                else
                                {
                                    resmsg += "机器人发送投入现金信息:触发出场委托未注册;";
                                }
                            }
                        }
                        else
                        {
                            // When the cached bill does not match, the channel's trigger record is
                            // accepted if its plate or in-lot plate equals the corrected plate.
                            // Exit is then triggered synchronously in ByCashEnter mode.
                            log.WriteLogMessage(";处理机器人发送投入现金信息:当前对象不匹配，尝试用触发记录进行出口重新计费");
                            tc_cartriggerrecords modeltc_cartriggerrecords = blltc_cartriggerrecords.GetModelByChannelID(channelID, 0);

                            if (modeltc_cartriggerrecords != null && (modeltc_cartriggerrecords.CarCode == model.corrected_plate || modeltc_cartriggerrecords.CarCodeIn == model.corrected_plate))
                            {
                                if (iCoreControl != null)
                                {
                                    
                                    TriggerCarCodeOutData triggerCarCodeOutData = new TriggerCarCodeOutData(modeltc_usercrdtm_in,
                                        channelID, modeltc_cartriggerrecords.CarCode,
                                        TriggerCarCodeOutData.TriggerCarCodeOutMode.ByCashEnter);
                                    if (iCoreControl.TriggerCarCodeOut(triggerCarCodeOutData))
                                    {
                                        resmsg += "success";
                                    }
                                    else
                                    {
                                        resmsg += "机器人发送投入现金信息:触发出场处理失败;";
                                    }
                                }
                                else
                                {
                                    resmsg += "机器人发送投入现金信息:触发出场委托未注册;";
                                }

                            }
                            else
                            {
                                resmsg += ";未找到" + model.corrected_plate + "对应的触发记录";
                            }

                        }
                    }
                    else
                    {
                        resmsg += ";保存投币记录成功,但场内实体为空不能处理后续业务";
                    }
                }
                else
                {
                    resmsg += ";保存投币记录失败";
                }
            }
            catch (Exception ex)
            {
                rescode = "-1";
                resmsg += ";处理机器人发送投入现金信息,异常" + ex.Message;
                log.WriteErrorLogMessage("处理机器人发送投入现金信息,异常" + ex.ToString());
            }
            omodel.rescode = rescode;
            omodel.resmsg = resmsg;
            return omodel;
        }

        /// <summary>
        /// 进口取票
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override Out_equipment_check_in Process_equipment_check_in(In_equipment_check_in model)
        {
            // Issues an entry ticket. The ticket serial is turned into an identifier that serves
            // as the car code for the entry trigger. Codes: "0" when the gate should open,
            // "170002" when it should not, "170001" on an exit channel, "-1" when the delegate is
            // missing or an exception occurs.
            Out_equipment_check_in omodel = new Out_equipment_check_in(this.machineNo,model.uuid);
            string rescode = "-1";
            string resmsg = "";
            try
            {
                int inOrOut = this.modeltc_channel.InOrOut;
                if (0 == inOrOut) 
                {
                    if (iCoreControl != null)
                    {
                        string realSerial = ParseBarCodeClass.GetRealSerial(model.serial);
                       
                        // The identifier built from the real serial is the car code. The real
                        // serial itself travels as the last argument of the entry data.
                        string rfid = OperateDataClass.BuildPXOpenid(realSerial);
                        int channelID = this.modeltc_channel.ChannelID;

                        DateTime inTime = DateTime.Parse(model.entering_datetime);
                        TriggerCarCodeInData triggerCarCodeInData = new TriggerCarCodeInData(rfid, channelID, inTime, 0, realSerial);
                        if (iCoreControl.TriggerCarCodeIn(triggerCarCodeInData))
                        {
                            if (iDataShare != null)
                            {
                                iDataShare.Send_Client_CarIn(triggerCarCodeInData);
                            }
                        }
                        else
                        {
                            if (triggerCarCodeInData.triggerCarCodeInType != TriggerCarCodeInType.Normal)
                            {
                                SendByDicItemName(rfid, triggerCarCodeInData.triggerCarCodeInType.ToString());
                            }
                        }

                        // The reply depends only on isNeedOpenGate, not on whether
                        // TriggerCarCodeIn returned true.
                        if (triggerCarCodeInData.isNeedOpenGate)
                        {
                            rescode = "0";
                            resmsg = "success";
                        }
                        else
                        {
                            rescode = "170002";
                            resmsg = ";未开闸:" + triggerCarCodeInData.triggerCarCodeInType.ToString();
                        }
                        
                    }
                    else
                    {
                        log.WriteLogMessage("车辆入场委托未注册");
                    }
                   
                }
                else 
                { 
                    rescode = "170001";
                    resmsg += ";该机器人是出口机器人,不支持进口取票业务";
                }
            }
            catch (Exception ex)
            {
                rescode = "-1";
                resmsg += ";机器人进口取票,异常" + ex.Message;
                log.WriteErrorLogMessage("机器人进口取票,异常" + ex.ToString());
            }
            omodel.rescode = rescode;
            omodel.resmsg = resmsg;
            return omodel;
        }


        /// <summary>
        /// 报警通知
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override Out_equipment_alarm Process_equipment_alarm(In_equipment_alarm model)
        {
            // Looks up the alarm's display name by code in the dictionary and stores the alarm for
            // this channel and station. A client tip is sent only when the alarm is saved and a
            // name was found. A non-numeric alarm_code throws and leaves rescode at "-1".
            Out_equipment_alarm omodel = new Out_equipment_alarm(this.machineNo,model.uuid);
            string rescode = "-1";
            string resmsg = "";
            try
            {
                string alarmDicValue = bllpb_dictype.Get_DicTypeName("通道警报类型", model.alarm_code);

                if (blltc_systemalarm.Save_SystemAlarm(this.modeltc_channel.ChannelID, this.modelpb_station.StationNo, int.Parse(model.alarm_code), alarmDicValue, DateTime.Now, 300))
                {
                    if (!string.IsNullOrEmpty(alarmDicValue))
                    {
                        // The tip is the channel name followed by the alarm name in parentheses.
                        string tip = modeltc_channel.ChannelName + "(" + alarmDicValue + ")";
                        log.WriteLogMessage(machineNo+":机器人报警发送：" + tip);
                        iDataShare.Send_Client_Tips(tip);
                    }
                }

                rescode = "0";
                resmsg = "";
            }
            catch (Exception ex)
            {
                log.WriteErrorLogMessage("++++++++++++++++++++++++++++++机器人报警通知:异常" + ex.ToString());
            }
            omodel.rescode = rescode;
            omodel.resmsg = resmsg;
            return omodel;
        }
        #endregion
        #region 重要方法
        /// <summary>
        /// 发送检测通道地感状态
        /// </summary>
        public bool SendCheckGeomagneticStatus()
        {
            //发送检测通道地感状态
            bool flag = false;
            // Queries the ground sensor on the station's port. Statuses 1 and 255 both give true
            // and anything else gives false. A failed query is logged and also gives false.
            try
            {
                int port = modelpb_station.Port;
                Int32 delayMillisecond = 0;
                int status = base.CheckGeomagneticStatus(port, ref delayMillisecond);
                flag = status == 1 || status == 255;
                log.WriteLogMessage($"地感状态（0:无车，1:有车，255：地感出错）：" + status + $";持续时间（毫秒）" + delayMillisecond);
            }
            catch (Exception ex)
            {
                log.WriteErrorLogMessage("查询地感状态异常" + ex.ToString());
            }

            return flag;
        }
        

        /// <summary>
        /// 发送进场
        /// </summary>
        /// <param name="channelID"></param>
        /// <param name="triggerCarCodeInData"></param>
        public void SendCarInData(int channelID, TriggerCarCodeInData triggerCarCodeInData)
        {
            try
            {
                // Records are reloaded when the pushed channel differs from the cached one, so the
                // message goes out with the current channel name.
                Init(channelID);
                SendCarInDataByTriggerCarCodeInData(triggerCarCodeInData);
            }
            catch (Exception ex)
            {
                log.WriteErrorLogMessage("发送进场,异常" + ex.ToString());
            }
        }



        /// <summary>
        /// 发送缴费信息
        /// </summary>
        /// <param name="channelID"></param>
        /// <param name="carChargeData"></param>
        public void SendCarOutData(int channelID, CarChargeData carChargeData)
        {
            try
            {
                // The bill is cached before it is sent. Later charge, discount and cash requests
                // from the robot are checked against this object.
                Init(channelID, carChargeData);
                SendCarOutDataByCarChargeData(carChargeData);
            }
            catch (Exception ex)
            {
                log.WriteErrorLogMessage("发送出场,异常" + ex.ToString());
            }
        }



        /// <summary>
        /// 发送核销优惠券信息
        /// </summary>
        public void SendWriteOffDiscount(string plate_no, DateTime leaving_datetime, string operation_type, string order_no, int order_amount, List<MallConsumerReliefModel> lstModelMallConsumerReliefModel)
        {
            try
            {

                // Only reliefs from the remote-message operator are written off. Nothing is sent
                // when there is no order number or no such relief.
                List<DiscountWriteOffClass> discounts = GetDiscountWriteOffModelList(order_no, order_amount, lstModelMallConsumerReliefModel);
                if (discounts != null && discounts.Count > 0)
                {
                    Send_car_park_write_off_discount(plate_no, leaving_datetime, operation_type, discounts, 2);
                }
            }
            catch (Exception ex)
            {
                log.WriteErrorLogMessage("优惠券核销异常" + ex.ToString());
            }


        }


        /// <summary>
        /// 根据对象触发车牌进场
        /// </summary>
        /// <param name="triggerCarCodeInData"></param>
        private void SendCarInDataByTriggerCarCodeInData(TriggerCarCodeInData triggerCarCodeInData)
        {
            // Normal and Rule_1105 entries send the plate-in message. For a long-term user,
            // usertype 1, whose validity is within the reminder window, only the validity tip is
            // sent. Every other entry type sends the tip named after that type.
            try
            {
                string carCode = triggerCarCodeInData.carCode;
                DateTime inTime = triggerCarCodeInData.inTime;
                TriggerCarCodeInType triggerCarCodeInType = triggerCarCodeInData.triggerCarCodeInType;
                int usertype = triggerCarCodeInData.usertype;
                if (triggerCarCodeInType == TriggerCarCodeInType.Normal|| triggerCarCodeInType== TriggerCarCodeInType.Rule_1105)
                {
                    if (usertype == 1)
                    {
                        //长期车有效期提醒

                        int validity_date = ValidationGateClass.GetLongUserInfor(carCode);
                        if (SendLongUserValidityDatyTips(carCode, validity_date))
                        {
                            return;
                        }

                    }
                    base.Send_car_park_plate_in(carCode, modeltc_channel.ChannelName, inTime,2);
                }
                else
                {
                    SendByDicItemName(carCode, triggerCarCodeInType.ToString());
                }
            }
            catch (Exception ex)
            {
                log.WriteErrorLogMessage("发送机器人入场信息异常" + ex.ToString());
            }
        }


        /// <summary>
        /// 通过字典项名称发送信息
        /// </summary>
        /// <param name="carCode"></param>
        /// <param name="dicItemName"></param>
        private void SendByDicItemName(string carCode, string dicItemName)
        {
            // The dictionary value is split on '|' into tip, audio URL, title and business code,
            // and missing parts are left empty. For example "Welcome|a.mp3" gives tip "Welcome",
            // audio "a.mp3" and empty title and code. An empty value sends nothing.
            string recordInfo = bllpb_dictype.Get_DicItemValue("机器人提示类型", dicItemName);
            if (!string.IsNullOrEmpty(recordInfo))
            {
                string[] messageArray = recordInfo.Split('|');
                string tipText = messageArray.Length >= 1 ? messageArray[0] : "";
                string audioUrl = messageArray.Length >= 2 ? messageArray[1] : "";
                string titleText = messageArray.Length >= 3 ? messageArray[2] : "";
                string bizCode = messageArray.Length >= 4 ? messageArray[3] : "";

                Send_car_park_show_message(tipText, audioUrl, carCode, titleText, bizCode, 2);
            }
        }
        /// <summary>
        /// 通过计费实体发送出场信息
        /// </summary>
        /// <param name="carChargeData"></param>
        private void SendCarOutDataByCarChargeData(CarChargeData carChargeData)
        {
            // Turns a bill into the robot's exit message. Bill type sends only the pending change
            // records. BeyondBill, Immediate and FreeChargeout send the exit bill. Any other type
            // sends the tip named after it. Bills marked for pursuit are never sent.
            try
            {
                string carCodeIn = carChargeData.carCodeIn;
                DateTime? inTime = carChargeData.inTime;
                DateTime outTime = carChargeData.outTime;
                string channelName = carChargeData.channelName;
                string triggerCarCode = carChargeData.triggerCarCode;
                DateTime payTime = carChargeData.payTime;
                decimal chargeMoney = carChargeData.chargeMoney;
                decimal paidMoney = carChargeData.paidMoney;
                decimal JMMoney = carChargeData.JMMoney;
                int parkinglotID = carChargeData.parkinglotID;
                List<MallConsumerReliefModel> MallConsumerReliefModelList = carChargeData.MallConsumerReliefModelList;
                List<DateTime> ListChargeTime = carChargeData.ListChargeTime;
                List<ChargeRecord> recordlist = new List<MachineLib.JQRXModel.ChargeRecord>();
                GateStatusType gateStatusType = carChargeData.zeroOpenGate;
                CarChargeType carChargeType = carChargeData.carChargeType;
                // The non-cash record ID is preferred, the same way the write-off order number is
                // chosen elsewhere.
                int tmpChargeRecordID = carChargeData.notCashChargeRecordID > 0 ? carChargeData.notCashChargeRecordID : carChargeData.cashChargeRecordID;
                string featuresCode = carChargeData.featuresCode;
                int usertype = carChargeData.usertype;
                string inChannelName = carChargeData.inChannelName;
                // 2 is the default source type. Only BeyondBill bills change it to 1.
                int sourceType = 2;

                if (carChargeData.isNeedPursue)
                {
                    log.WriteLogMessage("+++++++++++需要追缴的车不要发到机器人," + carCodeIn);
                    return;
                }

                if (carChargeType == CarChargeType.Bill)
                {
                    // Single quotes in the plate are doubled before being placed in the filter
                    // text, so "A'B" becomes "A''B". A bill without an entry time throws here, and
                    // the outer catch logs it.
                    List<tc_chargerecordinfo_change> chargerecordinfo_Changes = this.blltc_chargerecordinfo_change.GetModelList($"CarCode='{(carCodeIn ?? "").Replace("'", "''")}' and InTime='{inTime.Value.ToString("yyyy-MM-dd HH:mm:ss")}' and Status=0");
                    if (chargerecordinfo_Changes != null && chargerecordinfo_Changes.Count > 0)
                    {
                        foreach (var item in chargerecordinfo_Changes)
                        {
                            log.WriteLogMessage($"准备发送找零记录，id={item.GUID};车牌号={item.CarCode}");
                            // Change amounts go out in cents, so 3.50 is sent as 350.
                            Send_car_park_print_change(sourceType, item.GUID, OperateDataClass.GetDisPlayCarCode(item.CarCode), item.AddTime, (int)(item.ChangeMoney * 100), item.QRCode);
                        }
                    }

                }
                else if (carChargeType == CarChargeType.BeyondBill || carChargeType == CarChargeType.Immediate || carChargeType == CarChargeType.FreeChargeout)
                {


                    // A bill with a known in-lot record, nothing to pay and the gate not open is
                    // not sent.
                    if (!string.IsNullOrEmpty(carCodeIn) && inTime.HasValue && paidMoney <= 0 && gateStatusType != GateStatusType.Enum_open)
                    {
                        log.WriteLogMessage("+++++++++++0元未开闸不要发到机器人," + carCodeIn);
                        return;
                    }
                    // For a long-term user with the gate open, the validity tip replaces the exit
                    // bill when the remaining days are within the window.
                    if (usertype == 1 && gateStatusType == GateStatusType.Enum_open)
                    {
                        //长期车有效期提醒
                        int validity_date = ValidationGateClass.GetLongUserInfor(carCodeIn);
                        if (SendLongUserValidityDatyTips(triggerCarCode, validity_date))
                        {
                            log.WriteLogMessage("+++++++++++长期车有效期提醒出场," + carCodeIn);
                            return;
                        }
                    }
                    CheckStatusType check_status = CheckStatusType.FreeChargeForInOrOut;
                    UpdateStatusType update_status = UpdateStatusType.Normal;
                    // Casting to int truncates: 12.345 becomes 1234, not 1235.
                    int charge_money = (int)(chargeMoney * 100);
                    int not_pay_amount = (int)(paidMoney * 100);
                    int discount_amount = (int)(JMMoney * 100);
                    // Printing is refused ("0") once any inserted cash has been used for this
                    // bill.
                    string print_allowed_flag = carChargeData.currentUsedReceivedAmount > 0 ? "0" : "1";
                    // The latest payment time, or null when there is no payment history.
                    DateTime? pay_trade_time = ListChargeTime != null && ListChargeTime.Count > 0 ? ListChargeTime.Max() : null;
                    List<DiscountClass> discountitems = new List<DiscountClass>();
                    // No in-lot record, nothing to pay and the gate closed means a free
                    // pass-through status. The placeholder plate literal switches it to the
                    // blacklist no-plate status.
                    if ((string.IsNullOrEmpty(carCodeIn) || !inTime.HasValue) && paidMoney == 0 && gateStatusType != GateStatusType.Enum_open)
                    {
                        if (triggerCarCode == "无车牌")
                        {
                            check_status = CheckStatusType.BlacklistFreeChargeForNoPlate;
                        }
                        else
                        {
                            check_status = CheckStatusType.FreeChargeForInOrOut;
                        }
                    }
                    else
                    {


                        // BeyondBill is reported as immediately paid with source type 1. Immediate
                        // and FreeChargeout are reported as already paid, and Immediate
                        // additionally gets the cash-box update status.
                        if (carChargeType == CarChargeType.BeyondBill)
                        {
                            check_status = CheckStatusType.ImmediatelyPaid;
                            sourceType = 1;
                        }
                        else
                        {
                            check_status = CheckStatusType.AlreadyPaid;

                        }

                        if (carChargeType == CarChargeType.Immediate)
                        {
                            update_status = UpdateStatusType.Cashbox;
                        }

                        if (MallConsumerReliefModelList != null)
                        {
                            foreach (MallConsumerReliefModel model in MallConsumerReliefModelList)
                            {

                                DiscountClass discount = new MachineLib.JQRXModel.DiscountClass();
                                discount.discount_rule_id = model.JMTypeID.ToString();
                                discount.discount_name = model.JMTypeName;
                                discount.discount_type = model.JMKind.ToString();
                                // The cast applies before the multiplication, so a JMTime of 1.5
                                // gives 1 * 60 = 60.
                                discount.discount_time = ((int)model.JMTime * 60).ToString();
                                discount.discount_amount = ((int)(model.JMMoney * 100)).ToString();
                                discount.discount_amount_theory = ((int)(model.JMMoneyLY * 100)).ToString();
                                discount.discount_code = model.JMNumber;
                                discount.discount_operator_id = model.JMOperatorID.ToString();
                                // Source IDs carried in from a robot request take priority.
                                // Otherwise they are looked up from the local relief type and
                                // operator IDs.
                                discount.discount_rule_source_id = !string.IsNullOrEmpty(model.SourceID_JMTypeID) ? model.SourceID_JMTypeID : blltc_Charge_JM.GetSourceid(model.JMTypeID);
                                discount.discount_operator_source_id = !string.IsNullOrEmpty(model.SourceID_JMOperatorID) ? model.SourceID_JMOperatorID: bllpb_operator.GetSourceid(model.JMOperatorID);
                                discount.discount_data_source = model.DiscountDataSource;
                                discountitems.Add(discount);

                            }
                            // Reliefs are written off only when the gate has been set open for
                            // this bill.
                            if (gateStatusType == GateStatusType.Enum_open)
                            {
                                string orderNo = OperateDataClass.GetJQRXDiscountWriteOffOrderNo(tmpChargeRecordID.ToString(), payTime);

                                SendWriteOffDiscount(
                                    triggerCarCode,
                                     payTime,
                                    "1",
                                     orderNo,
                                     (int)(chargeMoney * 100),
                                    MallConsumerReliefModelList
                                    );
                            }
                            

                        }
                        #region 发送支付记录至出口机器人
                        try
                        {
                            // The payment history is loaded once and kept on the bill object, so
                            // later pushes of the same bill reuse it without querying again.
                            if (carChargeData.lstModeltc_chargerecordinfo == null)
                            {
                                string msg = null;
                                carChargeData.lstModeltc_chargerecordinfo = blltc_chargerecordinfo.GetModelListByDays("", carCodeIn, inTime.Value, parkinglotID, ref msg,90,"");

                            }
                            if (carChargeData.lstModeltc_chargerecordinfo != null)
                            {
                                foreach (var item in carChargeData.lstModeltc_chargerecordinfo)
                                {
                                    // Each payment becomes a record with the received and discount
                                    // amounts in cents, and with source and type names taken from
                                    // the dictionary.
                                    ChargeRecord record = new MachineLib.JQRXModel.ChargeRecord()
                                    {
                                        amount_received = ((int)(item.RealChargeAmount * 100)).ToString()
                                        ,
                                        charge_channel_name = bllpb_dictype.Get_DicTypeName("收费来源", item.ChargeSource.ToString())
                                        ,
                                        charge_datetime = item.ChargeDate.ToString("yyyy-MM-dd HH:mm:ss")
                                        ,
                                        charge_terminal_name = bllpb_dictype.Get_DicTypeName("收费类型", item.ChargeType.ToString())
                                        ,
                                        discount_amount = ((int)(item.ReductionAmount * 100)).ToString()
                                    };
                                    recordlist.Add(record);
                                }


                            }
                        }
                        catch (Exception ex)
                        {
                            log.WriteErrorLogMessage("生成缴费记录,异常" + ex.ToString());
                        }
                        #endregion

                    }


                    // When the entry time is missing, the current time is sent in its place.
                    base.Send_car_park_out_bill(triggerCarCode, carCodeIn, check_status, inTime.HasValue ? inTime.Value : DateTime.Now, outTime, payTime, charge_money, not_pay_amount,
                    discount_amount, channelName, usertype, pay_trade_time, update_status, featuresCode, discountitems, inChannelName, recordlist, sourceType, print_allowed_flag);
                }
               else
                {
                    SendByDicItemName(triggerCarCode, carChargeType.ToString());
                }


            }
            catch (Exception ex)
            {
                log.WriteErrorLogMessage("发送车牌出场至机器人异常" + ex.ToString());
            }
        }



        #endregion

        #region 私有方法
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {

            try
            {
                // The station is found by machine number, and the channel comes from the station's
                // ChannelID.
                modelpb_station = bllpb_station.GetModelBySerialNumber(this.machineNo);
                if (modelpb_station != null)
                {
                    // The channel is assigned only when a station is found, so with no station the
                    // previous channel stays cached.
                    modeltc_channel = blltc_channel.GetModel(modelpb_station.ChannelID);
                    
                }
            }
            catch (Exception ex)
            {
                log.WriteErrorLogMessage(this.machineNo + "初始化异常" + ex.ToString());
            }
        }
        private void Init(int channelID)
        {

            try
            {
                // Reloads when either record is missing, the ID is not positive, or it differs
                // from the cached channel. The reload still goes through the machine number, so
                // the result follows the station's channel, not the ID passed in.
                if (modeltc_channel == null || modelpb_station == null || channelID <= 0 || channelID != modeltc_channel.ChannelID)
                {
                    Init();
                }

                // When the connection's remote IP differs from the stored one, the station record
                // is updated in the database.
                if (!string.IsNullOrEmpty(this.remoteIp) && modelpb_station != null)
                {
                    if (this.remoteIp != modelpb_station.StationIp)
                    {
                        modelpb_station.StationIp = this.remoteIp;
                        bllpb_station.Update(modelpb_station);
                        log.WriteLogMessage("+++++机器人ip变化" + this.remoteIp);
                    }
                }
                

            }
            catch (Exception ex)
            {
                log.WriteErrorLogMessage(this.machineNo + "初始化异常" + ex.ToString());
            }
        }
        private void Init(int channelID,CarChargeData carChargeData)
        {

            try
            {
                Init(channelID);
                // Init(channelID) catches its own errors, so the bill is cached even when the
                // reload fails.
                this.carChargeData = carChargeData;

            }
            catch (Exception ex)
            {
                log.WriteErrorLogMessage(this.machineNo+ "初始化异常"+ex.ToString());
            }
        }

        private void SendAliyunImage(string filePath,string key)
        {
            // Runs on a background task that the caller does not wait for. A missing local file is
            // only logged.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        bool flag = false;
                        // Allows at most two PutObject calls. triesLeft is 1 after the first
                        // attempt and 0 after the second, and the loop also stops as soon as an
                        // attempt succeeds.
                        int triesLeft = 2;
                        do
                        {
                            triesLeft--;
                            try
                            {
                                flag = AliyunOSS.PutObject(filePath, key);
                                if (flag)
                                {
                                    log.WriteLogMessage("上传进出场图片，本地路径：" + filePath + ";云路径：" + key + "成功");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.WriteErrorLogMessage("循环上传进出场图片异常" + ex.ToString());
                            }
                        }
                        while (!flag && triesLeft > 0);

                    }
                    else
                    {
                        log.WriteLogMessage("上传进出场图片，找不到本地路径图片：" + filePath);
                    }

                }
                catch (Exception ex)
                {
                    log.WriteErrorLogMessage("上传进出场图片异常" + ex.ToString());
                }

            });
           
        }
        private bool CheckCurrentPlateNo(string plate_no, string leaving_datetime)
        {
            // Plate and time are compared as one joined string. The out time is formatted as
            // yyyy-MM-dd HH:mm:ss, so the request must use exactly that format. With no cached
            // bill the result is false.
            return carChargeData != null ? (plate_no + leaving_datetime) == (carChargeData.triggerCarCode + carChargeData.outTime.ToString("yyyy-MM-dd HH:mm:ss")) : false;
        }

        /// <summary>
        /// 获取优惠券列表
        /// </summary>
        /// <param name="order_no"></param>
        /// <param name="order_amount"></param>
        /// <param name="lstModelMallConsumerReliefModel"></param>
        /// <returns></returns>
        private List<DiscountWriteOffClass> GetDiscountWriteOffModelList(string order_no,int order_amount,List<MallConsumerReliefModel> lstModelMallConsumerReliefModel)
        {
            // Returns null when there is no order number, no reliefs, or no relief from the
            // remote-message operator. Every item carries the same order number and amount.
            List<DiscountWriteOffClass> discountWriteOffClasses = null;
            try
            {
                if (!string.IsNullOrEmpty(order_no) && lstModelMallConsumerReliefModel != null && lstModelMallConsumerReliefModel.Count > 0)
                {
                    var sourcelst= lstModelMallConsumerReliefModel.FindAll(m => m.JMOperatorID == PublicData.remoteMsgOperatorID);
                    if (sourcelst!=null && sourcelst.Count>0)
                    {
                        discountWriteOffClasses = new List<DiscountWriteOffClass>();
                        foreach (var item in sourcelst)
                        {
                            DiscountWriteOffClass discountWriteOffClass = new DiscountWriteOffClass();
                            discountWriteOffClass.order_no = order_no;
                            discountWriteOffClass.order_amount = order_amount.ToString();
                            discountWriteOffClass.discount_code = item.JMNumber;
                            discountWriteOffClass.discount_value = item.DiscountValue.ToString();

                            discountWriteOffClasses.Add(discountWriteOffClass);
                        }
                    }
                    else
                    {
                        log.WriteLogMessage("不存在线上优惠减免，不用核销");
                    }
                    
                }

            }
            catch (Exception ex)
            {
                log.WriteErrorLogMessage("获取核销优惠券列表，异常" + ex.ToString());
            }
            return discountWriteOffClasses;
        }


        /// <summary>
        /// 临期车有效期小于等于系统配置的ModelInfo.LongUserValidReminder天,发送临期长期车有效期信息
        /// </summary>
        /// <param name="carCode"></param>
        /// <param name="validityDate"></param>
        /// <returns></returns>
        private bool SendLongUserValidityDatyTips(string carCode,int validityDate)
        {
            // A tip is sent only when the remaining validity is between 0 and the configured
            // reminder value. Returning true tells callers to skip their normal message.
            if (validityDate <= ModelInfo.LongUserValidReminder && validityDate >= 0)
            {
                string recordInfo = bllpb_dictype.Get_DicItemValue("机器人提示类型", TriggerCarCodeInType.LongUserValidReminder.ToString());
                if (!string.IsNullOrEmpty(recordInfo))
                {
                    // The first part is a format string that receives the day count, so "{0} days
                    // left" with 3 gives "3 days left". The value must also contain a '|' for the
                    // audio part.
                    string tipText = string.Format(recordInfo.Split('|')[0], validityDate);
                    string audioUrl = recordInfo.Split('|')[1];

                    base.Send_car_park_show_message(tipText, audioUrl, carCode,2);
                    return true;
                   
                }
            }
            return false;
        }

        /// <summary>
        /// 处理进口、缴费小票
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="msg"></param>
        /// <param name="isSystemSerial"></param>
        private bool ProcessSerial(string serial, ref string msg, out bool isSystemSerial)
        {
            // Tries the code as a local ticket and returns whether an exit was triggered from it.
            // isSystemSerial reports whether the code belongs to this system, whether or not the
            // exit succeeds.
            bool flag = false;
            isSystemSerial = false;
            try
            {
                // A code that starts with the box QR address counts as a system code before any
                // lookup is made.
                isSystemSerial = !string.IsNullOrEmpty(ConfigInfo.BoxQRCodeAddress) && serial.StartsWith(ConfigInfo.BoxQRCodeAddress);

                string realSerial = ParseBarCodeClass.GetRealSerial(serial);
                if (!string.IsNullOrEmpty(realSerial))
                {
                    log.WriteLogMessage($"处理进口、缴费小票:{serial};{realSerial}");
                    tc_cartriggerrecords modelTcCartriggerRecords = blltc_cartriggerrecords.GetModelByChannelID(modeltc_channel.ChannelID, 0);
                    // The channel's trigger record and the in-lot record for the serial are both
                    // needed by the rules below.
                    tc_usercrdtm_in modeltc_usercrdtm_in = blltc_usercrdtm_in.GetModelBySerial(realSerial);

                    // When the serial is not an in-lot record, it is tried as a charge-record
                    // barcode. This needs a trigger record on the channel, and the car it
                    // describes becomes the in-lot record.
                    if (modeltc_usercrdtm_in == null)
                    {
                        //判断发票号是否是收费记录的Barcode字段并且找到对应车牌作为modeltc_usercrdtm_in

                        if (modelTcCartriggerRecords != null)
                        {
                            var model_chargerecordinfo = blltc_chargerecordinfo.GetChargeRecordInfoByBarcode(realSerial);
                            if (model_chargerecordinfo != null)
                            {
                                isSystemSerial = true;
                                // Accepted when the charge record's plate equals the trigger
                                // plate, or when the triggering car is not validated as inside the
                                // lot. CompareCarCode then makes the final decision.
                                if ((!string.IsNullOrEmpty(model_chargerecordinfo.CarCode) && modelTcCartriggerRecords.CarCode == model_chargerecordinfo.CarCode) ||
                                    !new ValidationGateClass().ValidationInField(modelTcCartriggerRecords))
                                {
                                    if (new ValidationGateClass().CompareCarCode(model_chargerecordinfo.CarCode, modelTcCartriggerRecords.CarCode))
                                    {
                                        modeltc_usercrdtm_in = blltc_usercrdtm_in.GetModel(model_chargerecordinfo.Serial, model_chargerecordinfo.CarCode, model_chargerecordinfo.GUID, model_chargerecordinfo.InTime, null);
                                    }
                                    else
                                    {
                                        msg += $";当前触发车牌为:{modelTcCartriggerRecords.CarCode};刷的缴费小票对应的车牌为：{model_chargerecordinfo.CarCode};不符合比对规则不处理";
                                    }

                                }
                                else
                                {
                                    msg += $";当前触发车牌为:{modelTcCartriggerRecords.CarCode};在场内,且和刷的缴费小票对应的车牌{model_chargerecordinfo.CarCode}不一致,不处理";
                                }
                            }
                            else
                            {
                                msg += $";收费小票没有对应的缴费记录，不处理{serial};{realSerial}";
                            }
                        }
                        else
                        {
                            msg += $";当前通道没有触发记录,不处理{serial};{realSerial}";
                        }
                    }
                    else
                    {
                        // The serial matches an in-lot record. With no trigger record, one is
                        // created with the placeholder trigger plate and the ticket's plate. A
                        // trigger car that is inside the lot blocks the ticket.
                        isSystemSerial = true;
                        if (modelTcCartriggerRecords == null)
                        {
                            blltc_cartriggerrecords.Save_TriggerRecordByCarCode(1, "无车牌", modeltc_usercrdtm_in.CarCode, modeltc_usercrdtm_in.Crdtm, "", modeltc_channel.ChannelID, DateTime.Now);
                            modelTcCartriggerRecords = blltc_cartriggerrecords.GetModelByChannelID(modeltc_channel.ChannelID, 0);
                        }
                        else
                        {
                            //查询触发车牌是否在场内
                            if (new ValidationGateClass().ValidationInField(modelTcCartriggerRecords))
                            {
                                //触发车牌在场内是要严格校验模式

                                modeltc_usercrdtm_in = null;
                                msg += $";当前触发车牌为:{modelTcCartriggerRecords.CarCode};在场内,不处理小票{serial};{realSerial}";
                            }
                        }
                    }
                    // Only a surviving in-lot record, together with a trigger record, leads to an
                    // exit trigger. Its result becomes the return value.
                    if (modeltc_usercrdtm_in != null)
                    {
                        if (modelTcCartriggerRecords != null)
                        {
                            if (iCoreControl != null)
                            {
                                TriggerCarCodeOutData triggerCarCodeOutData = new TriggerCarCodeOutData(modeltc_usercrdtm_in, modeltc_channel.ChannelID, modelTcCartriggerRecords.CarCode, TriggerCarCodeOutData.TriggerCarCodeOutMode.CorrectCarCode);
                                flag = iCoreControl.TriggerCarCodeOut(triggerCarCodeOutData);
                            }
                            else
                            {
                                msg += $";处理进口、缴费小票,找不到当前通道的触发记录,触发开闸委托未注册;";
                            }
                            
                        }
                        else
                        {
                            msg += $";处理进口、缴费小票,找不到当前通道的触发记录,通道id:{modeltc_channel.ChannelName}";
                        }
                    }
                    else
                    {
                        msg += string.Format(";处理进口、缴费小票,票号{0},16进制表示{1},未找到其对应的场内记录", serial, realSerial);
                    }
                }


            }
            catch (Exception ex)
            {
                msg += ";处理进口、缴费小票,异常:" + ex.Message;
                log.WriteErrorLogMessage("处理进口、缴费小票,异常:" + ex.ToString());
            }
            return flag;
        }

        #endregion
    }
}
