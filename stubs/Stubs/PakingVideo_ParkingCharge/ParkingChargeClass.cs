// Stand-in for PakingVideo_ParkingCharge, the parking host's charging: a payment becomes one tc_chargerecordinfo row.
using ACS_Parking.Commons.CommonData;
using ACS_Parking.DAL;
using System;

namespace PakingVideo_ParkingCharge
{
    public class ParkingChargeClass
    {
        public bool AddBillDataRecord(BillData billData, ref SureChargeData sureChargeData)
        {
            return Save(billData.serial, billData.carCode, billData.inTime, billData.chargeTime, billData.paidMoney, billData.JMMoney, ref sureChargeData);
        }

        public bool AddCarChargeDataRecord(CarChargeData carChargeData, ref SureChargeData sureChargeData)
        {
            return Save("", carChargeData.carCodeIn, carChargeData.inTime.Value, carChargeData.payTime, carChargeData.currentUsedReceivedAmount, carChargeData.JMMoney, ref sureChargeData);
        }

        /// <summary>
        /// 在线支付记入notCashChargeRecordID，否则记入cashChargeRecordID
        /// </summary>
        private bool Save(string serial, string carCode, DateTime inTime, DateTime chargeDate, decimal realChargeAmount, decimal reductionAmount, ref SureChargeData sureChargeData)
        {
            int recordID = DbHelperSQLite.Scalar<int>("insert into tc_chargerecordinfo(GUID, Serial, CarCode, InTime, ParkingLotID, ChargeDate, RealChargeAmount, ReductionAmount, ChargeSource, ChargeType, Barcode) " +
                "values(@guid, @serial, @carCode, @inTime, @parkingLotID, @chargeDate, @realChargeAmount, @reductionAmount, @chargeSource, @chargeChannel, @receiptNo); select last_insert_rowid();",
                new { guid = Guid.NewGuid().ToString("N"), serial, carCode, inTime, sureChargeData.parkingLotID, chargeDate, realChargeAmount, reductionAmount, sureChargeData.chargeSource, sureChargeData.chargeChannel, sureChargeData.receiptNo });
            if (sureChargeData.nonCashMoney > 0)
            {
                sureChargeData.notCashChargeRecordID = recordID;
            }
            else
            {
                sureChargeData.cashChargeRecordID = recordID;
            }
            return recordID > 0;
        }
    }
}
