// Stand-in for the maker's data models: assets from the status map, and the diagnostic statuses
// and alarms that the adapter sends.
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public class Asset
    {
        public int Id { get; set; }
        public string Uid { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// The kind that the status map files the asset under, such as "DetectionUnit".
        /// </summary>
        public string Type { get; set; }
        public string DeviceType { get; set; }
        public List<Parameter> Parameters { get; set; }
    }

    public class Parameter
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }

    public class DiagnosticStatus
    {
        public string AssociatedAsset { get; set; }
        public DateTime StatusTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public List<Parameter> Parameters { get; set; }
    }

    public class DiagnosticStatusCollection
    {
        public List<DiagnosticStatus> Items { get; set; }
    }

    public class Alarm
    {
        public string AssociatedAsset { get; set; }
        public DateTime AlarmTime { get; set; }
    }

    public class AlarmCollection
    {
        public List<Alarm> Items { get; set; }
    }

    public enum WellKnownParameterKey
    {
        DetectionUnitStatus = 1
    }

    public enum WellKnownDetectionUnitStatusType
    {
        Active,
        Inactive
    }
}
