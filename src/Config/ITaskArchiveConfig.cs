/*
 * Getter-only archive task settings: an on switch, timer options and subsystem ids.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    public interface ITaskArchiveConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get; }
        int[] SubSystemIdList { get; }
    }
}
