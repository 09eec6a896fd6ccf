/*
 * Tagged with section name TaskDisplayed; queue names stay null and IntervalRefreshDisplayedStatus
 * stays 0 until set, since no property has an initializer.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    [ConfigSection("TaskDisplayed")]
    public class TaskDisplayedConfig : ITaskDisplayedConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
        public string DisplayedStatusQueue { get; set; }
        public string AlarmQueue { get; set; }
        public int IntervalRefreshDisplayedStatus { get; set; }
    }
}
