// Stand-in for the parking host's data access: SQLite through Dapper, the schema created when missing.
using Dapper;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ACS_Parking.DAL
{
    public static class DbHelperSQLite
    {
        /// <summary>
        /// 数据库连接
        /// </summary>
        public static string connectionString = "Data Source=parking.db";

        private static readonly HashSet<string> created = new HashSet<string>();

        private const string Schema = @"
create table if not exists pb_station(RecordID integer primary key autoincrement, SerialNumber text, StationNo text, StationIp text, Port integer, ChannelID integer, RunState text);
create table if not exists tc_channel(ChannelID integer primary key, ChannelName text, ParkingLotID integer, InOrOut integer);
create table if not exists tc_usercrdtm_in(GUID text, Serial text, CarCode text, Crdtm text, UserName text, ChargeRuleID integer, ParkingLotID integer, Plate_Color text);
create table if not exists tc_usercrdtm(GUID text, Serial text, CarCode text, Crdtm text, UserName text, ChargeRuleID integer, ParkingLotID integer, Plate_Color text);
create table if not exists tc_cartriggerrecords(RecordID integer primary key autoincrement, ChannelID integer, InOrOut integer, CarCode text, CarCodeIn text, InTime text, CarImage text, TriggerDate text, Status integer);
create table if not exists tc_chargerecordinfo(RecordID integer primary key autoincrement, GUID text, Serial text, CarCode text, InTime text, ParkingLotID integer, ChargeDate text, RealChargeAmount numeric, ReductionAmount numeric, ChargeSource integer, ChargeType integer, Barcode text);
create table if not exists tc_chargerecordinfo_pre(AddTime text, CarCode text, ChargeSource text, ChargeType integer, DeviceID integer, GUID text, InTime text, OperatorID integer, PreMoney numeric, Serial text);
create table if not exists tc_chargerecordinfo_change(GUID text, CarCode text, InTime text, AddTime text, ChangeMoney numeric, QRCode text, Status integer);
create table if not exists tc_Charge_JM(JMTypeID integer primary key, JMTypeName text, JMKind integer, JMMoney numeric, JMTime numeric, Sourceid text, IsXB integer);
create table if not exists pb_operator(OperatorID integer primary key, Sourceid text);
create table if not exists pb_dictype(DicType text, ItemCode text, ItemName text, ItemValue text);
create table if not exists tc_chargerule(ChargeRuleID integer primary key, IsTemp integer);
create table if not exists tc_systemalarm(ChannelID integer, StationNo text, AlarmCode integer, AlarmName text, AlarmTime text);
create table if not exists tc_longuser(CarCode text, EndDate text);";

        public static SqliteConnection Open()
        {
            SqliteConnection conn = new SqliteConnection(connectionString);
            conn.Open();
            lock (created)
            {
                if (created.Add(connectionString))
                {
                    conn.Execute(Schema);
                }
            }
            return conn;
        }

        public static int Execute(string sql, object param = null)
        {
            using (SqliteConnection conn = Open())
            {
                return conn.Execute(sql, Args(param));
            }
        }

        public static T Scalar<T>(string sql, object param = null)
        {
            using (SqliteConnection conn = Open())
            {
                return conn.ExecuteScalar<T>(sql, Args(param));
            }
        }

        public static List<T> Query<T>(string sql, object param = null)
        {
            using (SqliteConnection conn = Open())
            {
                return conn.Query<T>(sql, Args(param)).ToList();
            }
        }

        public static T First<T>(string sql, object param = null)
        {
            return Query<T>(sql, param).FirstOrDefault();
        }

        /// <summary>
        /// Times are stored to the second, as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        private static DynamicParameters Args(object param)
        {
            DynamicParameters args = new DynamicParameters();
            if (param != null)
            {
                foreach (var property in param.GetType().GetProperties())
                {
                    object value = property.GetValue(param);
                    args.Add(property.Name, value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss") : value);
                }
            }
            return args;
        }
    }
}
