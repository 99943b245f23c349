/*
 * Settable implementation of the diagnostic task settings, tagged with the "TaskDiagnostic"
 * section name through its ConfigSection attribute; the public setters let values be filled in,
 * while consumers read them through the interface.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Config
{
    [ConfigSection("TaskDiagnostic")]
    public class TaskDiagnosticConfig : ITaskDiagnosticConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
        public string DiagnosticStatusQueue { get; set; }
        public string AlarmQueue { get; set; }
        public int MaxNumberOfTries { get; set; }
        public int RecoveryTimerInterval { get; set; }
        public int StoreTimerInterval { get; set; }
    }
}
