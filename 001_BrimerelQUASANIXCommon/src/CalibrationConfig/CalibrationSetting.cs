/*
 * Data-contract model for one named calibration setting, in three concrete shapes: a mass-to-value
 * link table, a single scalar and a multi-dimensional array. The KnownType attributes let
 * DataContractSerializer carry any of the three through a member typed as CalibrationSetting. Each
 * constructor stamps a CalSettingType string naming its shape, while Value is kept out of the
 * contract and exposes the shape's payload as object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brimerel.QUASANIX.Common.Config;

namespace Brimerel.QUASANIX.Common.CalibrationConfig
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(LinkTableCalSetting))]
    [KnownType(typeof(ScalarCalSetting))]
    [KnownType(typeof(MDArrayCalSetting))]
    public abstract class CalibrationSetting
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int SubID { get; set; }
        /// <summary>
        /// Left out of the contract because it only reflects a subclass member that is already
        /// serialized.
        /// </summary>
        [IgnoreDataMember]
        public abstract object Value { get; }
        [DataMember]
        public string CalSettingType { get; protected set; }
        /// <summary>
        /// Nullable, so a setting may carry no mix type.
        /// </summary>
        [DataMember]
        public eCalMixType? CalMix { get; set; }
        [DataMember]
        public CalibrationPolarity Polarity { get; set; }
    }

    [DataContract]
    public class LinkTableSettingEntry
    {
        /// <summary>
        /// There is no parameterless constructor, and DataContractSerializer does not need one
        /// because it creates instances without calling constructors.
        /// </summary>
        public LinkTableSettingEntry(double mass, double value)
        {
            Mass = mass;
            Value = value;
        }

        [DataMember]
        public double Mass { get; set; }
        [DataMember]
        public double Value { get; set; }
    }

    [DataContract]
    public class LinkTableCalSetting: CalibrationSetting
    {
        [DataMember]
        public List<LinkTableSettingEntry> LinkTable { get; set; }

        public override object Value => LinkTable;

        public LinkTableCalSetting()
        {
            // Deserialization skips constructors, so after a round trip this value comes from the
            // serialized data.
            CalSettingType = "LinkTable";
        }
    }

    [DataContract]
    public class ScalarCalSetting: CalibrationSetting
    {
        [DataMember]
        public double ScalarValue { get; set; }
        /// <summary>
        /// Boxes the double, so changing the returned object does not change ScalarValue.
        /// </summary>
        public override object Value => ScalarValue;

        public ScalarCalSetting()
        {
            CalSettingType = "Scalar";
        }
    }

    [DataContract]
    public class MDArrayCalSetting: CalibrationSetting
    {
        [DataMember]
        public MDArray<double?> MDArray { get; set; }
        /// <summary>
        /// Elements are nullable so that cells without a value can hold null.
        /// </summary>
        public override object Value => MDArray;

        public MDArrayCalSetting()
        {
            CalSettingType = "MDArray";
        }
    }

}
