// Stand-in for ACS_Parking.Commons.CommonInterface: what the parking host hands the plug-in.
using ACS_Parking.Commons.CommonData;

namespace ACS_Parking.Commons.CommonInterface
{
    public interface ICoreControl
    {
        bool TriggerCarCodeIn(TriggerCarCodeInData triggerCarCodeInData);
        bool TriggerCarCodeOut(TriggerCarCodeOutData triggerCarCodeOutData);
        bool OperateGate(OperateGateData operateGateData);
        void ShowLed(LedInfoData ledInfoData);
    }

    public interface IDataShare
    {
        void Send_Client_CarIn(TriggerCarCodeInData triggerCarCodeInData);
        void Send_Client_CarCharge(CarChargeData carChargeData);
        void Send_Client_Tips(string tips);
    }
}
