// Stand-in for MachineLib.JQRXModel: the lane robot's messages (one JSON line each, snake_case fields).
using System.Collections.Generic;

namespace MachineLib.JQRXModel
{
    public enum CheckStatusType
    {
        FreeChargeForInOrOut,
        BlacklistFreeChargeForNoPlate,
        ImmediatelyPaid,
        AlreadyPaid,
    }

    public enum UpdateStatusType
    {
        Normal,
        Cashbox,
    }

    public class DiscountClass
    {
        public string index;
        public string discount_rule_id;
        public string discount_rule_source_id;
        public string discount_name;
        public string discount_type;
        public string discount_time;
        public string discount_amount;
        public string discount_amount_theory;
        public string discount_code;
        public string discount_key;
        public string discount_value;
        public string discount_operator_id;
        public string discount_operator_source_id;
        public string discount_data_source;
        public string mch_id;
        public string mch_name;
        public string card_id;
        public string card_name;
    }

    public class ChargeRecord
    {
        public string amount_received;
        public string charge_channel_name;
        public string charge_datetime;
        public string charge_terminal_name;
        public string discount_amount;
    }

    public class DiscountWriteOffClass
    {
        public string order_no;
        public string order_amount;
        public string discount_code;
        public string discount_value;
    }

    /// <summary>
    /// Every message names its service and the robot's serial.
    /// </summary>
    public class JQRXMessage
    {
        public string service;
        public string machine_no;
        public string uuid;
    }

    /// <summary>
    /// A reply takes its service from its class name (Out_xxx answers xxx).
    /// </summary>
    public class JQRXReply : JQRXMessage
    {
        public string rescode;
        public string resmsg;

        public JQRXReply(string machine_no, string uuid = null)
        {
            this.service = GetType().Name.Substring("Out_".Length);
            this.machine_no = machine_no;
            this.uuid = uuid;
        }
    }

    public class BizDataClass
    {
        public string corrected_plate;
        public string zero_pay_type;
        public string entering_datetime;
        public string plate_no;
        public string leaving_datetime;
        public string charge_datetime;
        public string amount_receivable;
        public string amount_received;
        public string discount_amount;
        public List<DiscountClass> discount_items;
    }

    public class PayClass
    {
        public string out_trade_no;
        public string total_fee;
        public string receipt_no;
        public string charge_channel;
        public string charge_terminal;
        public string charge_channel_new;
    }

    public class CashClass
    {
        public string amount;
    }

    public class In_equipment_confirm_charge : JQRXMessage
    {
        public BizDataClass biz_data;
        public PayClass pay;
        public CashClass cash;
        public string invoice_trade_no;
        public string extend_info;
        public string ground_status;
    }

    public class In_equipment_operate_gate : JQRXMessage
    {
        public string plate_no;
        public string operate_type;
        public string ground_status;
    }

    public class In_equipment_correct_plate_no : JQRXMessage
    {
        public string plate_no;
        public string billingid;
        public string correct_inplate_no;
        public string entering_datetime;
    }

    public class In_equipment_currentlane_image : JQRXMessage
    {
    }

    public class In_equipment_query_discount_info : JQRXMessage
    {
        public string plate_no;
        public string leaving_datetime;
        public List<DiscountClass> discounts;
    }

    public class In_equipment_receive_cash : JQRXMessage
    {
        public string receive_cash;
        public string entering_datetime;
        public string corrected_plate;
        public string charge_source;
        public string charge_type;
    }

    public class In_equipment_check_in : JQRXMessage
    {
        public string serial;
        public string entering_datetime;
    }

    public class In_equipment_alarm : JQRXMessage
    {
        public string alarm_code;
    }

    public class Out_equipment_confirm_charge : JQRXReply
    {
        public string gate_status;
        public string zero_pay_type;
        public Out_equipment_confirm_charge(string machine_no) : base(machine_no) { }
    }

    public class Out_equipment_operate_gate : JQRXReply
    {
        public string gate_status;
        public string operate_type;
        public string ground_status;
        public Out_equipment_operate_gate(string machine_no) : base(machine_no) { }
    }

    public class Out_equipment_correct_plate_no : JQRXReply
    {
        public string correct_status;
        public Out_equipment_correct_plate_no(string machine_no) : base(machine_no) { }
    }

    public class Out_equipment_currentlane_image : JQRXReply
    {
        public string imagepath;
        public string event_time;
        public Out_equipment_currentlane_image(string machine_no) : base(machine_no) { }
    }

    public class Out_equipment_query_discount_info : JQRXReply
    {
        public Out_equipment_query_discount_info(string machine_no) : base(machine_no) { }
    }

    public class Out_equipment_receive_cash : JQRXReply
    {
        public Out_equipment_receive_cash(string machine_no, string uuid) : base(machine_no, uuid) { }
    }

    public class Out_equipment_check_in : JQRXReply
    {
        public Out_equipment_check_in(string machine_no, string uuid) : base(machine_no, uuid) { }
    }

    public class Out_equipment_alarm : JQRXReply
    {
        public Out_equipment_alarm(string machine_no, string uuid) : base(machine_no, uuid) { }
    }
}
