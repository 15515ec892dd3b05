/*
 * Describes one measurement channel of a device as a SqlSugar table row that also notifies a bound
 * view when display fields change. Stored columns hold the channel's setup, while fields marked
 * IsIgnore carry live state such as the raw reading and the alarm and enabled flags. The raw
 * reading comes in through MeasureVal, and Value turns it into the shown figure using FieldName
 * and the JSON in Additional; AlarmOffset is built on Value. Setting Additional also resolves a
 * method by name through reflection and keeps it in postMethod.
 */
using Newtonsoft.Json.Linq;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace StrandTest
{
    public class Channel : INotifyPropertyChanged
    {
        /// <summary>
        /// Auto-increment primary key, assigned by the database on insert.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public Int32 Id { get; set; }
        public Int32 DeviceId { get; set; }
        public Int32 SetIndex { get; set; } = 0;
        public Int32 ShowIndex { get; set; } = 0;
        public Int32 SaveIndex { get; set; } = 0;
        public Boolean CanSetZero { get; set; } = false;
        public Boolean CanSetReal { get; set; } = false;
        public Boolean CanSetSave { get; set; } = false;
        public Double ConvertRate { get; set; } = 1;
        /// <summary>
        /// FieldName selects the conversion in Value, so changing it changes how every reading is
        /// scaled.
        /// </summary>
        public String FieldName
        {
            get { return fieldName; }
            set
            {
                fieldName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FieldName)));
            }
        }
        private string fieldName = string.Empty;
        public String Color { get; set; } = string.Empty;
        public String ChannelNo { get; set; } = string.Empty;
        /// <summary>
        /// 设备名称，用于数据库的关联查询，在正式代码中无此字段
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public String DeviceName { get; set; }
        public String Title
        {
            get { return title; }
            set
            {
                title = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
            }
        }
        private string title = string.Empty;
        public Boolean IsOutPut { get; set; } = false;
        public String Unit
        {
            get { return unit; }
            set
            {
                unit = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Unit)));
            }
        }
        private string unit = string.Empty;
        public String Format { get; set; } = "F2";
        public double LowRange { get; set; } = 0;
        public double HighRange { get; set; } = 0;
        public double MinValue
        {
            get { return minValue; }
            set
            {
                minValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MinValue)));
            }
        }
        private double minValue = 0;
        public double MaxValue
        {
            get { return maxValue; }
            set
            {
                maxValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaxValue)));
            }
        }
        private double maxValue = 0;
        [SugarColumn(IsIgnore = true)]
        public Boolean IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }
        private bool isEnabled = false;
        /// <summary>
        /// Not stored in the table; holds the latest raw reading.
        /// </summary>
        [SugarColumn(IsIgnore =true)]
        public double MeasureVal
        {
            get
            {
                return measureVal;
            }
            set
            {
                measureVal = value;
                // Reads Value and discards the result, so the only visible effect is that a
                // failing conversion, such as bad JSON in Additional, is logged once per new
                // reading. No change notification is raised for MeasureVal or Value.
                _ = Value;
            }
        }
        private double measureVal = 0;
        public Location Location { get; set; } = Location.Left;
        /// <summary>
        /// The checks run in order: output channels, names starting with DI, and Time or
        /// CollectTime all return the raw reading unchanged. Otherwise ADXL357 axes are multiplied
        /// by 0.0098 and VMS axes by 0.1, unless Additional sets UseOriginalValues to true. For
        /// example, a raw 1000 on ADXL357AX gives 9.8, and a raw 250 on VMSAX gives 25.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public Double Value
        {
            get
            {
                try
                {
                    if (IsOutPut) return MeasureVal;
                    if (FieldName.StartsWith("DI")) return MeasureVal;
                    var addParm = JObject.Parse(string.IsNullOrEmpty(Additional) ? "{}" : Additional);
                    switch (FieldName)
                    {
                        case "Time":
                        case "CollectTime":
                            return MeasureVal;
                    }
                    double value = MeasureVal;
                    // A missing UseOriginalValues key gives a null token, which Convert.ToBoolean
                    // reads as false, so scaling applies by default.
                    if (!Convert.ToBoolean(addParm["UseOriginalValues"]))
                    {
                        if (FieldName == "ADXL357AX" || FieldName == "ADXL357AY" || FieldName == "ADXL357AZ")
                        {
                            double ADXLTOG = 0.0098;
                            return value = value * ADXLTOG;
                        }
                        else if (FieldName == "VMSAX" || FieldName == "VMSAY" || FieldName == "VMSAZ" || FieldName == "VMSVX" || FieldName == "VMSVY" || FieldName == "VMSVZ" || FieldName == "VMSXX" || FieldName == "VMSXY" || FieldName == "VMSXZ")
                        {
                            double VMSTOG = 0.1;
                            return value = value * VMSTOG;
                        }
                    }
                    return value;
                }
                catch (Exception ex)
                {
                    // Any failure, such as malformed JSON in Additional or a null FieldName, is
                    // logged here and the raw reading is returned instead.
                    App.Logger.Error($"Get Channel Value Error:{ex.Message}");
                    return MeasureVal;
                }
            }
        }
        /// <summary>
        /// Reset to zero whenever IsAlarm is set to true.
        /// </summary>
        private Int32 alarmCount = 0;
        [SugarColumn(IsIgnore = true)]
        public Boolean IsAlarm
        {
            get { return isAlarm; }
            set
            {
                isAlarm = value;
                if (value) alarmCount = 0;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAlarm)));
            }
        }
        private bool isAlarm = false;
        public Double? AlarmValueUp { get; set; }
        public Double? AlarmValueDown { get; set; }
        public Double CalibrationValue { get; set; }
        public Boolean CanSetAlarm { get; set; } = false;
        public Double Deviation { get; set; }
        public Double PlotHigh { get; set; }
        public Double PlotLow { get; set; }
        public String PlotGroup { get; set; }
        public Int32 PlotIndex { get; set; }
        private bool isSlowDown;
        private string additional;
        [SugarColumn(IsNullable = true)]
        public string Additional
        {
            get
            {
                return additional;
            }
            set
            {
                additional = value;
                // Null or blank text is parsed as an empty object. Malformed JSON throws from the
                // setter after the field has already taken the new text.
                var p = JObject.Parse(string.IsNullOrWhiteSpace(Additional) ? "{}" : Additional);
                string post_class = p["PostCalc"]?["Class"]?.ToString();
                string post_mothed = p["PostCalc"]?["Method"]?.ToString();
                // postMethod is replaced only when PostCalc.Method is given, so text without it
                // keeps the method resolved earlier. With Class A.B the type looked up is
                // MetV6.A.B, and an unknown type leaves postMethod null.
                if(post_mothed is not null)
                {
                    postMethod = Assembly.GetExecutingAssembly().GetType("MetV6." + post_class)?.GetMethod(post_mothed);
                }    
            }
        }
        public String LogTitle { get; set; }

        private System.Reflection.MethodInfo postMethod;
        public event PropertyChangedEventHandler PropertyChanged;
        [SugarColumn(IsIgnore = true)]
        public bool IsSlowDown
        {
            get
            {
                return isSlowDown;
            }
            set
            {
                isSlowDown = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSlowDown)));
            }
        }
        [SugarColumn(IsIgnore = true)]
        public double OutValue { get; set; } = 0;
        [SugarColumn(IsIgnore = true)]
        public double AlarmOffset
        {
            get
            {
                // The result is negative when Value lies outside the limits. With an upper limit
                // of 10 and a lower limit of 2, a Value of 12 gives -2, 5 gives 3 and 1 gives -1.
                // A missing limit counts as 0.
                return Value > AlarmValueUp.GetValueOrDefault() ? AlarmValueUp.GetValueOrDefault() - Value : Value - AlarmValueDown.GetValueOrDefault();
            }
        }
        static DateTime prevAlarmTime = DateTime.MinValue;
        public Boolean CanSetKaerman { get; set; } = false;
        public Boolean IsKaermanCalc { get; set; } = false;
    }
}
