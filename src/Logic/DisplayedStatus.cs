/*
 * Polls each cached sign's modules over SNMP for the message in their current buffer, rewrites its
 * graphic and font tags into name-based forms, and publishes the per-module strings to a message
 * queue. GetDisplayedStatus fans out over signs in parallel. GetDisplayedStatusSign fans out over
 * each sign's modules in parallel and calls GetCurrentBufferMessageAndPriority for each module's
 * read, which marks the module and sign as down when the read returns nothing. Modules are changed
 * in place (DisplayedStatus, DisplayedStatusTime, DisplayedStatusLastRefresh, error fields), so
 * the cache carries state from one poll to the next. A sign is reported only when one of its
 * modules changed in this pass or its refresh interval has lapsed, and the queue is sent to only
 * when at least one sign is reported.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic
{
    /// <summary>
    /// Displayed Status
    /// </summary>
    public class DisplayedStatus : IDisplayedStatus
    {
        /// <summary>
        /// utils carries every SNMP read in this class: GetOIDs for the current buffer and
        /// priority, GetOID for graphic names.
        /// </summary>
        private readonly IUtils utils;
        private readonly IStatusCache statusCache;
        private readonly INTCIP1203Config ntcip1203Config;
        private readonly ITaskDisplayedConfig taskDisplayedConfig;
        private readonly IMessageBroker messageBroker;
        private readonly ICommon common;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException at
        /// construction rather than failing later during a poll.
        /// </summary>
        public DisplayedStatus(
            IUtils utils,
            IStatusCache statusCache,
            INTCIP1203Config ntcip1203Config,
            ITaskDisplayedConfig taskDisplayedConfig,
            IMessageBroker messageBroker,
            ICommon common)
        {
            this.utils = utils ?? throw new ArgumentNullException(nameof(utils));
            this.statusCache = statusCache ?? throw new ArgumentNullException(nameof(statusCache));
            this.ntcip1203Config = ntcip1203Config ?? throw new ArgumentNullException(nameof(ntcip1203Config));
            this.taskDisplayedConfig = taskDisplayedConfig ?? throw new ArgumentNullException(nameof(taskDisplayedConfig));
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.common = common ?? throw new ArgumentNullException(nameof(common));
        }

        /// <summary>
        /// INotification to fetch displayed status
        /// </summary>
        public void GetDisplayedStatus()
        {
            Logger.Info($"Retrieved {statusCache.GetAllSigns().Count} signs from cache. Start get displayed status.");

            // Results from the parallel sign loop are gathered in this one list, which is why each
            // Add below holds a lock on it; List<T> does not support concurrent writes.
            OperativeStatusCollection operativeStatusCollection = new OperativeStatusCollection(Items: new List<OperativeStatus>());

            Parallel.ForEach(statusCache.GetAllSigns(), sign =>
            {
                // A failure on one sign is swallowed so the other signs are still polled;
                // GetDisplayedStatusSign logs its own errors and returns null.
                try
                {
                    OperativeStatus displayedStatusSign = GetDisplayedStatusSign(sign);
                    if (displayedStatusSign != null)
                    {
                        lock (operativeStatusCollection.Items)
                        {
                            operativeStatusCollection.Items.Add(displayedStatusSign);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            );

            // Nothing is sent when no sign changed or needed a refresh, so an idle poll produces
            // no queue message.
            if (operativeStatusCollection.Items != null && operativeStatusCollection.Items.Count() > 0)
            {
                SendDisplayedStatus(operativeStatusCollection);
            }

            Logger.Info($"End get displayed status on {statusCache.GetAllSigns().Count} signs.");
        }

        /// <summary>
        /// Gets a displayed status single sign
        /// </summary>
        /// <param name="sign"></param>
        /// <returns></returns>
        private OperativeStatus GetDisplayedStatusSign(SignDTO sign)
        {
            OperativeStatus result = null;

            try
            {
                // Newest change time across the sign's modules before this pass; comparing it with
                // the same maximum after the module loop tells whether any module changed now.
                DateTime cachedDisplayedStatusTime = sign.Modules.Max(f => f.DisplayedStatusTime);

                // Modules are handled concurrently; an exception in any module is wrapped in an
                // AggregateException and lands in the catch below, so the whole sign yields null.
                Parallel.ForEach(sign.Modules, module =>
                {
                    // Get current buffer message and priority
                    GetCurrentBufferMessageAndPriority(sign, module, out string messageMultiStringCurrentBufferToResolve, out int dmsMessageRunTimePriorityCurrentBuffer);

                    Logger.Debug($"SignId: {sign.SignId} " +
                        $"ModuleId {module.ModuleId}. " +
                        $"Raw multistring from currentBuffer {messageMultiStringCurrentBufferToResolve}");

                    //get resolved [g..] defined in the rawCurrentBufferMessage and send it to mimic
                    List<int> graphicList = new List<int>();
                    // Tag scan works on a copy; strings are immutable, so whatever GetTag does to
                    // graphicsToParse through ref leaves the buffer text intact for the
                    // replacements below.
                    string graphicsToParse = messageMultiStringCurrentBufferToResolve;
                    while (graphicsToParse.Contains("[g"))
                    {
                        string graphicToReplace = "";
                        common.GetTag("[g", ref graphicsToParse, ref graphicToReplace);

                        // For a tag such as [g12,1,1], stripping "[g" and "]" gives "12,1,1" and
                        // the first comma part "12" is the graphic id; non-numeric ids and repeats
                        // are skipped.
                        var graphicTagParts = graphicToReplace.Replace("[g", "").Replace("]", "").Split(',');
                        var idGraphicPresentInTheMultistring = graphicTagParts[0];

                        if (int.TryParse(idGraphicPresentInTheMultistring, out int value) && !graphicList.Contains(value))
                        {
                            graphicList.Add(value);
                        }
                    }

                    // A limited module's whole message becomes one bitmap reference named after
                    // the permanent message whose MULTI string equals the buffer text, e.g. entry
                    // 4 gives [g#VSLS_4.bmp#,1,1]; with no match, FirstOrDefault yields the key
                    // type's default.
                    if (module.SignModuleType == (int)EnumSignModuleType.limited)
                    {
                        Logger.Debug($"Limited sign. SignId: {sign.SignId} " +
                            $"ModuleId {module.ModuleId}. " +
                            $"messageMultiStringCurrentBufferToResolve before resolving {messageMultiStringCurrentBufferToResolve}");

                        var msgId = module.Dict_dmsPermanentMsgEntriesPresentOnModule.FirstOrDefault(x => x.Value.dmsMessageMultiString == messageMultiStringCurrentBufferToResolve).Key;
                        messageMultiStringCurrentBufferToResolve = $"[g#VSLS_{msgId.ToString()}.bmp#,1,1]";

                        Logger.Debug($"Limited sign. SignId: {sign.SignId} " +
                            $"ModuleId {module.ModuleId}. " +
                            $"messageMultiStringCurrentBufferToResolve after resolving {messageMultiStringCurrentBufferToResolve}");
                    }
                    else
                    {
                        // For other modules, each graphic id is resolved to its name on the
                        // controller, and both tag forms [gN,…] and [gN] become [g#name#,…] and
                        // [g#name#], so the graphic is referenced by file name.
                        foreach (int id in graphicList)
                        {
                            string name = "";
                            utils.GetOID(module.Uri, sign.SnmpVersion, sign.ReadCommunity, OIDLibrary.dmsGraphicName, null, id, out name);

                            if (name != null && name != String.Empty)
                            {
                                // Example: SWM_arrow_bmp becomes arrow.bmp; a null or empty name
                                // leaves the numeric tag unchanged.
                                name = name.Replace("SWM_", "");
                                if (name.EndsWith("_bmp"))
                                {
                                    name = name.Replace("_bmp", ".bmp");
                                }
                                if (name.EndsWith("_BMP"))
                                {
                                    name = name.Replace("_BMP", ".BMP");
                                }

                                //Entry permanent memory that use graphic file
                                messageMultiStringCurrentBufferToResolve = messageMultiStringCurrentBufferToResolve.Replace($"[g{id.ToString()},", $"[g#{name}#,");
                                messageMultiStringCurrentBufferToResolve = messageMultiStringCurrentBufferToResolve.Replace($"[g{id.ToString()}]", $"[g#{name}#]");

                            }
                        }

                        Logger.Debug($"SignId: {sign.SignId} " +
                            $"ModuleId {module.ModuleId} " +
                            $"CurrentMessageId {sign.CurrentMessageId}. " +
                            $"messageMultiStringCurrentBufferToResolve: {messageMultiStringCurrentBufferToResolve}");
                    }

                    // Font scan runs on another copy taken after graphic resolution, so a limited
                    // module, now reduced to a single graphic tag, has no font tags left.
                    var rawCurrentBufferMessage = messageMultiStringCurrentBufferToResolve;

                    // Decode font to send to mimic
                    var dict_found_fonts_in_rawCurrentBufferMessage = new Dictionary<string, string>();
                    while (rawCurrentBufferMessage.Contains("[fo"))
                    {
                        string fontToReplace = "";
                        common.GetTag("[fo", ref rawCurrentBufferMessage, ref fontToReplace);

                        // For [fo3], stripping "[fo" gives "3]" and cutting at the last "]" leaves
                        // "3"; a tag like [fo3,1234] fails to parse and leaves 0, which the value
                        // > 0 test rejects, as it does fonts the module does not list.
                        var font = fontToReplace.Replace("[fo", "");
                        var idFont = font.Remove(font.LastIndexOf("]"));
                        int.TryParse(idFont, out int value);

                        if (value > 0
                            && !dict_found_fonts_in_rawCurrentBufferMessage.ContainsKey(fontToReplace)
                            && module.Dict_dmsFontsPresentOnModule.ContainsKey(value))
                        {
                            var f = module.Dict_dmsFontsPresentOnModule[value];
                            dict_found_fonts_in_rawCurrentBufferMessage.Add(fontToReplace, f.fontName + "|" + f.fontHeight.ToString().Trim());
                        }
                    }

                    // Each distinct font tag is replaced everywhere in the message by
                    // [fo#fontName|fontHeight#], giving the font by name and height instead of by
                    // controller number.
                    foreach (var kvp in dict_found_fonts_in_rawCurrentBufferMessage)
                    {
                        var newvalue = $"[fo#{kvp.Value}#]";

                        messageMultiStringCurrentBufferToResolve = messageMultiStringCurrentBufferToResolve.Replace(kvp.Key, newvalue);
                    }

                    //detect any change in the displayed status
                    if (module.DisplayedStatus != messageMultiStringCurrentBufferToResolve)
                    {
                        //save the new messageMultiStringCurrentBufferToResolve
                        module.DisplayedStatus = messageMultiStringCurrentBufferToResolve;
                        // DisplayedStatusTime moves only when the rewritten text differs from the
                        // cached one, and that move is what the sign-level comparison after the
                        // loop detects.
                        module.DisplayedStatusTime = Clock.Now;

                        Logger.Debug(
                            $"SignId: {sign.SignId} - " +
                            $"Module: {module.ModuleId}. " +
                            $"New displayed status: {module.DisplayedStatus}");
                    }
                });

                DateTime displayedStatusTime = sign.Modules.Max(f => f.DisplayedStatusTime);
                DateTime displayedStatusLastRefresh = sign.Modules.Max(f => f.DisplayedStatusLastRefresh);

                List<Parameter> parameters = new List<Parameter>();
                // Report when a module changed, or when the newest refresh is older than
                // IntervalRefreshDisplayedStatus seconds; with 60, a refresh 61 s ago triggers a
                // resend of unchanged text.
                if ((displayedStatusTime > cachedDisplayedStatusTime) || ((Clock.Now - displayedStatusLastRefresh).TotalSeconds > taskDisplayedConfig.IntervalRefreshDisplayedStatus ))
                {
                    // Every module is included, not just changed ones, and every refresh stamp is
                    // reset, so the next periodic resend counts from now.
                    foreach (var module in sign.Modules)
                    {
                        module.DisplayedStatusLastRefresh = Clock.Now;
                        parameters.Add(new Parameter($"{module.ModuleId.ToString().Trim()}", module.DisplayedStatus));
                    }

                    // Keyed by the sign's Uid, with one parameter per module named by its trimmed
                    // ModuleId and holding its displayed text.
                    result = new OperativeStatus
                    {
                        AssociatedAsset = sign.Uid,
                        StatusTime = Clock.Now,
                        Parameters = parameters
                    };
                }
            }
            catch (Exception exception)
            {
                // Also catches failures from the module loop, so a sign with any failing module
                // reports nothing in this pass and result stays null.
                Logger.Error($"###ERROR SignId: {sign.SignId}: {exception.Message}-{exception.InnerException}");
            }
            return result;
        }

        /// <summary>
        /// Reads the module's current-buffer MULTI string and run-time priority in one SNMP
        /// request; the outputs stay "" and -1 when nothing comes back.
        /// </summary>
        private void GetCurrentBufferMessageAndPriority(SignDTO sign, ModuleMultiDTO module, out string messageMultiStringCurrentBuffer, out int dmsMessageRunTimePriorityCurrentBuffer)
        {
            //initialize
            messageMultiStringCurrentBuffer = "";
            dmsMessageRunTimePriorityCurrentBuffer = -1;

            Dictionary<string, string> valuesFromSign = null;
            var timeout = false;

            var oidsToRetrieve = new List<string>();
            oidsToRetrieve.Add(Mibs.strOID_dmsMessageMultiStringCurrentBuffer);
            oidsToRetrieve.Add(Mibs.strOID_dmsMessageRunTimePriorityCurrentBuffer);

            utils.GetOIDs(module.Uri, sign.SnmpVersion, sign.ReadCommunity, oidsToRetrieve, null, null, out valuesFromSign, out timeout);
            if (valuesFromSign != null && valuesFromSign.Count > 0)
            {
                // Get current buffer message and priority
                messageMultiStringCurrentBuffer = valuesFromSign[Mibs.strOID_dmsMessageMultiStringCurrentBuffer];

                int.TryParse(valuesFromSign[Mibs.strOID_dmsMessageRunTimePriorityCurrentBuffer], out dmsMessageRunTimePriorityCurrentBuffer);
            }
            else //set errors
            {
                // An empty or null reply marks the module as down and resets the message ids on
                // module and sign to -1.
                module.LogicalStatus = (int)moduleLogicStatus.VMS_DOWN;
                module.Messageid = -1;
                sign.CurrentMessageId = -1;
                sign.DesideredMessageId = -1;

                // Cached text is cleared only once the last confirmed activation is older than
                // TimeoutToFlushVisStatusWhenDownInMinutes; with 30, a sign last confirmed 45
                // minutes ago is flushed, one confirmed 10 minutes ago keeps its text.
                if (sign.LastConfirmedActivateMsg < DateTime.Now.AddMinutes(-ntcip1203Config.TimeoutToFlushVisStatusWhenDownInMinutes))
                {
                    module.DisplayedStatus = "";
                }
            }
        }

        private void SendDisplayedStatus(OperativeStatusCollection operativeStatusCollection)
        {
            // Send's result only picks the log level; change times and refresh stamps were already
            // updated, so unsent changes are reported again only after the refresh interval
            // lapses.
            if (messageBroker.Send(taskDisplayedConfig.DisplayedStatusQueue, operativeStatusCollection))
            {
                Logger.Info($"Sent displayed status on {operativeStatusCollection.Count()} signs");
            }
            else
            {
                Logger.Warn($"Displayed status on {operativeStatusCollection.Count()} signs has not been sent");
            }
        }
    }
}
