/*
 * Read-only view of one stored measurement record, exposing its key, two timestamps, lane
 * identifier, speed and vehicle length.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Abstractions.Data.Models
{
    public interface IMarksmanMeasureDb
    {
        int Id { get; }
        DateTime TimeStamp { get; }
        DateTime MeasurementTime { get; }
        string LaneIdentifier { get; }
        int Speed { get;  }
        int VehicleLength { get; }
    }
}
