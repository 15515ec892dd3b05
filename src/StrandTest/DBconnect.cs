/*
 * Holds a device's stored settings as a SqlSugar row. Its span settings are kept as JSON text in
 * DeviceSpanJson and exposed as a DeviceSpan object that writes itself back to the database when
 * it changes.
 */
using SqlSugar;
using System.Collections.Generic;

namespace StrandTest
{
    /// <summary>
    /// 设备基本数据参数，所有的数据库操作及程序内部均可使用
    /// </summary>
    
    public class DeviceParms
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public int SystemId { get; set; } = 0;
        public string Name { get; set; }
        public string MotorType { get; set; } = string.Empty;
        public string MotoConnectString { get; set; } = string.Empty;
        public uint CollectRate { get; set; }
        public int SampleAvGNumber { get; set; } = 10;
        public bool IsSubmit { get; set; } = false;
        public string DeviceSpanJson { get; set; } = "{}";
        [SugarColumn(IsIgnore = true)]
        public DeviceSpan DeviceSpan
        {
            // Each read deserializes a new object, so changing a property on it has no effect
            // until the whole object is assigned back. The default text {} yields all four spans
            // at 10.0.
            get
            { 
                return Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceSpan>(DeviceSpanJson);
            }
            set
            {
                var newstr = Newtonsoft.Json.JsonConvert.SerializeObject(value);
                // Only a change in the serialized text triggers the update, which writes this row
                // by its Id at once through a fresh client.
                if (DeviceSpanJson != newstr)
                {
                    DeviceSpanJson = newstr;
                    App.dbContext.db.Updateable(this).ExecuteCommand();
                }
            }
        }
        /// <summary>
        /// Not stored in the table; both lists start empty.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public List<Channel> Channels { get; set; } = new List<Channel>();
        [SugarColumn(IsIgnore = true)]
        public List<ParmSetting> ParmSettings { get; set; } = new List<ParmSetting>();
    }
    public class DeviceSpan
    {
        
        public double PullSpan { get; set; } = 10.0;
        public double TorqueSpan { get; set; } = 10.0;
        public double VolSpan { get; set; } = 10.0;
        public double CurrentSpan { get; set; } = 10.0;
        
    }
}
