/*
 * Send-message settings, all with setters; IncomingQueues is a mutable List, so holders can also
 * change its contents.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    public interface ISendMessageServiceConfig
    {
        List<string> IncomingQueues { get; set; }
        string PictogramsFilesLocation { get; set; }
        bool BypassCrc { get; set; }
        bool SimulatedMode { get; set; }
    }
}
