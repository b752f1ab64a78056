// Stand-in for MachineLib.Machine and MachineLib.MachineFactory: a lane robot behind one TCP connection (JSON lines).
using MachineLib.JQRXModel;
using MachineLib.MachineFactory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UtilsLib.IO.Log;

namespace MachineLib.Machine
{
    public class RFMachine
    {
        public string machineNo;
        public ILog log;
        public string remoteIp;
        internal StreamWriter writer;
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss", NullValueHandling = NullValueHandling.Ignore };

        public RFMachine(string machineNo, ILog log)
        {
            this.machineNo = machineNo;
            this.log = log;
        }

        public virtual void ProcessData(byte[] data)
        {
        }

        /// <summary>
        /// Writes one line to the robot; throws when it is not connected.
        /// </summary>
        protected void Send(string service, object fields)
        {
            JObject message = new JObject { ["service"] = service, ["machine_no"] = machineNo };
            message.Merge(JObject.FromObject(fields, JsonSerializer.Create(settings)));
            StreamWriter current = writer ?? throw new IOException(machineNo + " is not connected");
            lock (current)
            {
                current.Write(JsonConvert.SerializeObject(message, settings) + "\n");
                current.Flush();
            }
        }
    }

    public class JQRXMachine : RFMachine
    {
        private TaskCompletionSource<JObject> geomagneticAnswer;

        public JQRXMachine(string machineNo, ILog log, RFMachineFactory machineFactory)
            : base(machineNo, log)
        {
        }

        public override void ProcessData(byte[] data)
        {
            JObject message = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(data), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            string service = (string)message["service"];
            switch (service)
            {
                case "equipment_confirm_charge": Reply(message.ToObject<In_equipment_confirm_charge>(), Process_equipment_confirm_charge); break;
                case "equipment_operate_gate": Reply(message.ToObject<In_equipment_operate_gate>(), Process_equipment_operate_gate); break;
                case "equipment_correct_plate_no": Reply(message.ToObject<In_equipment_correct_plate_no>(), Process_equipment_correct_plate_no); break;
                case "equipment_currentlane_image": Reply(message.ToObject<In_equipment_currentlane_image>(), Process_equipment_currentlane_image); break;
                case "equipment_query_discount_info": Reply(message.ToObject<In_equipment_query_discount_info>(), Process_equipment_query_discount_info); break;
                case "equipment_receive_cash": Reply(message.ToObject<In_equipment_receive_cash>(), Process_equipment_receive_cash); break;
                case "equipment_check_in": Reply(message.ToObject<In_equipment_check_in>(), Process_equipment_check_in); break;
                case "equipment_alarm": Reply(message.ToObject<In_equipment_alarm>(), Process_equipment_alarm); break;
                case "check_geomagnetic_status": geomagneticAnswer?.TrySetResult(message); break;
            }
        }

        private void Reply<TIn, TOut>(TIn request, Func<TIn, TOut> process) where TOut : JQRXReply
        {
            TOut reply = process(request);
            Send(reply.service, reply);
        }

        public virtual Out_equipment_confirm_charge Process_equipment_confirm_charge(In_equipment_confirm_charge model) { return new Out_equipment_confirm_charge(machineNo); }
        public virtual Out_equipment_operate_gate Process_equipment_operate_gate(In_equipment_operate_gate model) { return new Out_equipment_operate_gate(machineNo); }
        public virtual Out_equipment_correct_plate_no Process_equipment_correct_plate_no(In_equipment_correct_plate_no model) { return new Out_equipment_correct_plate_no(machineNo); }
        public virtual Out_equipment_currentlane_image Process_equipment_currentlane_image(In_equipment_currentlane_image model) { return new Out_equipment_currentlane_image(machineNo); }
        public virtual Out_equipment_query_discount_info Process_equipment_query_discount_info(In_equipment_query_discount_info model) { return new Out_equipment_query_discount_info(machineNo); }
        public virtual Out_equipment_receive_cash Process_equipment_receive_cash(In_equipment_receive_cash model) { return new Out_equipment_receive_cash(machineNo, model.uuid); }
        public virtual Out_equipment_check_in Process_equipment_check_in(In_equipment_check_in model) { return new Out_equipment_check_in(machineNo, model.uuid); }
        public virtual Out_equipment_alarm Process_equipment_alarm(In_equipment_alarm model) { return new Out_equipment_alarm(machineNo, model.uuid); }

        /// <summary>
        /// 查询地感状态: waits up to 3 s for the robot's answer
        /// </summary>
        public int CheckGeomagneticStatus(int port, ref int delayMillisecond)
        {
            TaskCompletionSource<JObject> answer = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            geomagneticAnswer = answer;
            Send("check_geomagnetic_status", new { port });
            if (!answer.Task.Wait(TimeSpan.FromSeconds(3)))
            {
                throw new TimeoutException(machineNo + " did not answer check_geomagnetic_status");
            }
            delayMillisecond = (int)answer.Task.Result["duration"];
            return (int)answer.Task.Result["status"];
        }

        public void Send_car_park_plate_in(string plate_no, string channel_name, DateTime entering_datetime, int source_type)
        {
            Send("car_park_plate_in", new { plate_no, channel_name, entering_datetime, source_type });
        }

        public void Send_car_park_show_message(string tip_text, string audio_url, string plate_no, string title_text, string biz_code, int source_type)
        {
            Send("car_park_show_message", new { tip_text, audio_url, plate_no, title_text, biz_code, source_type });
        }

        public void Send_car_park_show_message(string tip_text, string audio_url, string plate_no, int source_type)
        {
            Send("car_park_show_message", new { tip_text, audio_url, plate_no, source_type });
        }

        public void Send_car_park_write_off_discount(string plate_no, DateTime leaving_datetime, string operation_type, List<DiscountWriteOffClass> discounts, int source_type)
        {
            Send("car_park_write_off_discount", new { plate_no, leaving_datetime, operation_type, discounts, source_type });
        }

        public void Send_car_park_print_change(int source_type, string change_id, string plate_no, DateTime change_datetime, int change_amount, string qrcode)
        {
            Send("car_park_print_change", new { source_type, change_id, plate_no, change_datetime, change_amount, qrcode });
        }

        public void Send_car_park_out_bill(string plate_no, string entering_plate_no, CheckStatusType check_status, DateTime entering_datetime, DateTime leaving_datetime,
            DateTime charge_datetime, int amount_receivable, int amount_unpaid, int discount_amount, string channel_name, int user_type, DateTime? pay_trade_time,
            UpdateStatusType update_status, string features_code, List<DiscountClass> discount_items, string entering_channel_name, List<ChargeRecord> charge_records,
            int source_type, string print_allowed_flag)
        {
            Send("car_park_out_bill", new
            {
                plate_no, entering_plate_no, check_status, entering_datetime, leaving_datetime, charge_datetime, amount_receivable, amount_unpaid, discount_amount,
                channel_name, user_type, pay_trade_time, update_status, features_code, discount_items, entering_channel_name, charge_records, source_type, print_allowed_flag,
            });
        }
    }
}

namespace MachineLib.MachineFactory
{
    public class RFMachineFactory
    {
        public virtual MachineLib.Machine.RFMachine CreateInstance(string machineNo, ILog log)
        {
            return new MachineLib.Machine.RFMachine(machineNo, log);
        }
    }

    public class JQRXMachineFactory : RFMachineFactory
    {
    }
}
