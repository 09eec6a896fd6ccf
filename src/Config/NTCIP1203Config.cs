/*
 * Tagged with section name NTCIP1203 through ConfigSection; public setters fill values that
 * INTCIP1203Config users see as getters only. Any value left unset stays at the int default 0, or
 * null for the owner string.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    [ConfigSection("NTCIP1203")]
    public class NTCIP1203Config : INTCIP1203Config
    {
        public string MessageOwner { get; set; }
        public int MessageDuration { get; set; }
        public int MessagePriority { get; set; }
        public int LedProblemThreshold_1 { get; set; }
        public int LedProblemThreshold_2 { get; set; }
        public int TimeoutToFlushVisStatusWhenDownInMinutes { get; set; }        
    }
}
