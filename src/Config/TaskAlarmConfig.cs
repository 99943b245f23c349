/*
 * Settable implementation of the alarm task settings, tagged with the "TaskAlarm" section name
 * through its ConfigSection attribute; consumers read it through the read-only interface.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Config
{
    [ConfigSection("TaskAlarm")]
    public class TaskAlarmConfig : ITaskAlarmConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
        public string AlarmQueue { get; set; }
        public int RecoveryTimerInterval { get; set; }
        public int StoreTimerInterval { get; set; }
    }
}
