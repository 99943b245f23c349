/*
 * Read-only settings for the alarm task: an on/off switch, timer options, the alarm queue name and
 * two timer intervals.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Config
{
    public interface ITaskAlarmConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get; }
        string AlarmQueue { get; }
        int RecoveryTimerInterval { get; }
        int StoreTimerInterval { get; }
    }
}
