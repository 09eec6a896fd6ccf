/*
 * Settable displayed-status task settings with their own alarm queue, timer options and a refresh
 * interval given as a plain int.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    public interface ITaskDisplayedConfig
    {
        bool Enabled { get; set; }
        TimerOptions Timer { get; set; }
        string DisplayedStatusQueue { get; set; }
        string AlarmQueue { get; set; }
        int IntervalRefreshDisplayedStatus { get; set; }
    }
}
