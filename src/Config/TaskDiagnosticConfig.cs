/*
 * Tagged with section name TaskDiagnostic; implements getter-only ITaskDiagnosticConfig but
 * exposes setters, and both queue names are null until assigned.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    [ConfigSection("TaskDiagnostic")]
    public class TaskDiagnosticConfig : ITaskDiagnosticConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
        public string DiagnosticStatusQueue { get; set; }
        public string AlarmQueue { get; set; }
    }
}
