/*
 * Getter-only diagnostic task settings, naming separate queues for alarms and diagnostic status,
 * plus timer options.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    public interface ITaskDiagnosticConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get; }
        string AlarmQueue { get; }
        string DiagnosticStatusQueue { get; }
    }
}
