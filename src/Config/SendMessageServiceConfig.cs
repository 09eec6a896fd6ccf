/*
 * Tagged with section name SendMessageService; left unset, IncomingQueues and
 * PictogramsFilesLocation stay null and both flags stay false, since no property has an
 * initializer.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    [ConfigSection("SendMessageService")]
    public class SendMessageServiceConfig : ISendMessageServiceConfig
    {
        public List<string> IncomingQueues { get; set; }
        public string PictogramsFilesLocation { get; set; }
        public bool BypassCrc { get; set; }
        public bool SimulatedMode { get; set; }
    }
}
