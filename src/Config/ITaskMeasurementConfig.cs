/*
 * Read-only settings for the measurement task: enable and recover switches, timer options, one
 * incoming and two outgoing queue names, and two timer intervals.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Config
{
    public interface ITaskMeasurementConfig
    {
        bool Enabled { get; }
        bool RecoverEnabled { get; }
        TimerOptions Timer { get; }
        string IncomingQueue { get; }
        string OutcomingQueueLive { get; }
        string OutcomingQueueOffline { get; }
        int RecoveryTimerInterval { get; }
        int StoreTimerInterval { get; }
    }
}
