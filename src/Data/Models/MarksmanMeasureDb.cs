/*
 * Persisted measurement record that adds a DetectionUnitId to the interface's read-only fields and
 * gives every property a setter so Entity Framework can populate it.
 */
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Abstractions.Data.Models;
using System;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data.Models
{

    public class MarksmanMeasureDb : IMarksmanMeasureDb, IPersistenceEntity
    {
        public int Id { get; set; }
        public int DetectionUnitId { get; set; }
        public DateTime TimeStamp { get; set; }
        public DateTime MeasurementTime { get; set; }
        public string LaneIdentifier { get; set; }
        public int Speed { get; set; }
        public int VehicleLength { get; set; }

        /// <summary>
        /// Joins unit, timestamp, lane, speed and length with spaces; Id and MeasurementTime are
        /// left out.
        /// </summary>
        public override string ToString()
        {
            return $"{DetectionUnitId} {TimeStamp} {LaneIdentifier} {Speed} {VehicleLength}";
        }
    }
}
