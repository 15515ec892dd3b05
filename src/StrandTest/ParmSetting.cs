/*
 * Holds one device parameter row that SqlSugar stores and a UI binds to through PropertyChanged.
 * The typed views Type, MinValue, MaxValue and TValue are ignored columns computed from the string
 * columns SType, SMinValue, SMaxValue and Value. Only the string forms are stored, and the type
 * name in SType decides how each one is converted back.
 */
using Newtonsoft.Json;
using SqlSugar;
using System;
using System.ComponentModel;

namespace StrandTest
{
    public class ParmSetting : INotifyPropertyChanged
    {
        private string title;
        private string pvalue;

        /// <summary>
        /// SqlSugar treats this as an auto-increment primary key, filled in by the database on
        /// insert.
        /// </summary>
        [SugarColumn(IsPrimaryKey=true,IsIdentity =true)]
        public int Id { get; set; }
        public string ParmNo { get; set; }
        public int DeviceId { get; set; }

        public ParmSetting()
        { }

        public string Name { get; set; }
        public int ShowIndex { get; set; }

        public string Group { get; set; }

        public string Title 
        {
            get => title;
            set {

                title=value;
                // Among the plain properties, only Title raises a change notice, so edits to the
                // others do not refresh bindings.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Title"));
            }
        }
        
        public string Format { get; set; }

        /// <summary>
        /// Not stored. Only SType is persisted, and it holds the short name of a System type.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public Type Type
        {
            // Prefixes the stored short name, so SType "UInt16" resolves to System.UInt16; a name
            // that is not a System type resolves to null.
            get { return Type.GetType("System." + SType); }
            set
            {
                // Keeps only the bare name without its namespace, which is why the getter can
                // rebuild only System types.
                SType = value.Name;
            }
        }

        /// <summary>
        /// 数据类型
        /// </summary>
        [SugarColumn(IsNullable = true, ColumnName = "Type")]
        public string SType { get; set; }

        /// <summary>
        /// 最小值
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public object MinValue 
        {
            get
            {
                // Only the five listed names are converted; any other SType, including null,
                // yields the int 0 rather than the stored text.
                switch (SType)
                {
                    case "SByte":
                        return Convert.ToSByte(SMinValue);
                    case "Byte":
                        return Convert.ToByte(SMinValue);
                    case "UInt16":
                        return Convert.ToUInt16(SMinValue);
                    case "UInt32":
                        return Convert.ToUInt32(SMinValue);
                    case "Single":
                        return Convert.ToSingle(SMinValue);
                    default:
                        return 0;
                }
            }
            // Stores the text form, and the change notice names SMinValue rather than MinValue.
            set { SMinValue = value.ToString(); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SMinValue")); } 
        }
        [SugarColumn(ColumnName = "MinValue")]
        public string SMinValue { get; set; }

        /// <summary>
        ///最大值
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public object MaxValue
        {
            get
            {
                // Uses the same conversion table as MinValue but reads from SMaxValue; for example
                // SType "Byte" with SMaxValue "255" gives byte 255.
                switch (SType)
                {
                    case "SByte":
                        return Convert.ToSByte(SMaxValue);
                    case "Byte":
                        return Convert.ToByte(SMaxValue);
                    case "UInt16":
                        return Convert.ToUInt16(SMaxValue);
                    case "UInt32":
                        return Convert.ToUInt32(SMaxValue);
                    case "Single":
                        return Convert.ToSingle(SMaxValue);
                    default:
                        return 0;
                }
            }
            set { SMaxValue = value.ToString(); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SMaxValue")); }
        }
        [SugarColumn(ColumnName = "MaxValue")]
        public string SMaxValue { get; set; }

        /// <summary>
        /// 参数值
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public object TValue
        {
            get
            {
                try
                {
                    // Unlike MinValue and MaxValue, an unlisted SType returns the raw Value
                    // string, and any conversion failure returns 0 instead of throwing.
                    switch (SType)
                    {
                        case "SByte":
                            return Convert.ToSByte(Value);
                        case "Byte":
                            return Convert.ToInt16(Value);
                        case "UInt16":
                            return Convert.ToUInt16(Value);
                        case "UInt32":
                            return Convert.ToUInt32(Value);
                        case "Single":
                            return Convert.ToSingle(Value);
                        default:
                            return Value;
                    }
                }
                catch
                {
                    return 0;
                }
            }
            // For SByte, integers above 127 are treated as unsigned bytes and wrapped to signed,
            // so 200 becomes 200-256 = -56. Both TValue and Value are announced because Value's
            // own setter raises no event.
            set { Value = SType=="SByte"&&int.Parse(value.ToString()??"0")>127? (int.Parse(value.ToString()??"0") - 256).ToString(): value.ToString(); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TValue")); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value")); }
        }
        public string Value
        {
            get => pvalue;
            set
            {
                // Assigns only when the value changes and raises no PropertyChanged; notification
                // for Value comes from the TValue setter.
                if (pvalue != value)
                {
                    pvalue = value;
                }
            }
        }
        public decimal Interval { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
