/*
 * Read-only settings for the diagnostic task: an on/off switch, timer options, alarm and
 * diagnostic status queue names, a maximum try count and two intervals.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Config
{
    public interface ITaskDiagnosticConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get; }
        string AlarmQueue { get; }
        string DiagnosticStatusQueue { get; }
        int MaxNumberOfTries { get; }
        int RecoveryTimerInterval { get; }
        int StoreTimerInterval { get; }
    }
}
