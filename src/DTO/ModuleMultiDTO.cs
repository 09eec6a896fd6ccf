using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    /// <summary>
    /// State of one module of a sign: its address, statuses with timestamps, the graphics, messages
    /// and fonts stored on it, and alarm flags.
    /// </summary>
    public class ModuleMultiDTO
    {
        public int ModuleId { get; set; }
        public int SignId { get;set; }
        public int LogicalStatus { get; set; }
        public int DiagnosticStatus { get; set; }
        public DateTime DiagnosticStatusTime { get; set; }
        public string DisplayedStatus { get; set; }
        public DateTime DisplayedStatusTime { get; set; }
        public DateTime DisplayedStatusLastRefresh { get; set; }

        public long Messageid { get; set; }
        public string IP { get; set; }
        public string Port { get; set; }
        public int SignModuleType { get; set; }
        /// <summary>
        /// Joined as IP:Port, e.g. "host" and "161" give "host:161". A null part becomes empty.
        /// </summary>
        public string Uri
        {
            get
            {
                return IP + ":" + Port;
            }
        }

        public int DmsGraphicMaxEntries { get; set; }
        public int DmsGraphicBlockSize { get; set; }

        /// <summary>
        /// DateTime.MaxValue means no loss is in progress. Set it to MaxValue before first use,
        /// because the default MinValue already counts as a loss, so a first timeout would record
        /// nothing.
        /// </summary>
        public DateTime TimeCommLossStart { get; set; }

        public Dictionary<int, GraphicData> Dict_dmsGraphicEntriesPresentOnModule { get; set; }
        public Dictionary<int, MessageData> Dict_dmsPermanentMsgEntriesPresentOnModule { get; set; }
        public Dictionary<int, DmsFont> Dict_dmsFontsPresentOnModule { get; set; }

        public bool alarm_MessageWithHighPrioFromOtherSource { get; set; }

        //non ho ricevuto conferma a valle di attivazione
        //non conosco il motivo
        public bool alarm_DesiredMessageNotSet_Generic { get; set; }
        
        //sotto allarme specifico
        // -> scopri motivo dell'assenza della grafica sul modulo
        public bool alarm_DesiredMessageNotSet_GraphicNotUploaded { get; set; }

        // sotto allarme specifico
        // -> il messaggio non era definito (capita se definizione in centrale è stata 
        //    errata per qualunque motivo, anche legato al fatto che la grafica non è stata 
        //    correttamente caricata)
        public bool alarm_DesiredMessageNotSet_MessageNotDefined { get; set; }
        
        // sotto allarme specifico
        // -> messaggio non è stato giustamente attivato, ci riprovo!
        public bool alarm_DesiredMessageNotSet_ActivationFailed { get; set; }

        /// <summary>
        /// Tracks one comm-loss period: a timeout starts it, a success ends it, and only these
        /// changes are logged.
        /// </summary>
        public void ManageModuleTimeCommLoss(bool timeout)
        {
            if (timeout)
            {
                if (this.TimeCommLossStart == DateTime.MaxValue)
                {
                    // Local time, the same clock as the stop log.
                    this.TimeCommLossStart = DateTime.Now;

                    Logger.Info(string.Format("SignId: {0}; ModuleId: {1}. Time comm loss start: {2}",
                        SignId,
                        ModuleId,
                        this.TimeCommLossStart));
                }
            }
            else
            {
                if (this.TimeCommLossStart != DateTime.MaxValue)
                {
                    this.TimeCommLossStart = DateTime.MaxValue;

                    Logger.Info(string.Format("SignId: {0}; ModuleId: {1}. Time comm loss stop: {2}",
                        SignId,
                        ModuleId,
                        DateTime.Now));
                }
            }
        }
    }
}
