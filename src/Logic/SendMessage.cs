/*
 * Drives each requested operative status onto an NTCIP 1203 sign over SNMP in three passes for
 * each sign. First, each module's MULTI text has its named graphic and font tags rewritten to
 * device indexes, and graphics the module lacks are uploaded; limited modules instead take the
 * MULTI text of a permanent message stored on the device. Next, each module whose current buffer
 * differs gets its message defined, or gets a permanent message found by its content, and the
 * message number and CRC are kept for that module. Activation runs only when every module resolved
 * and no definition failed. Modules already showing the text get an error check or a time refresh
 * instead. Alarm flags on the cached module objects record which step failed.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Braroro.Elvovia.TC.Libs;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Messaging;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic
{
    /// <summary>
    /// Holds the SNMP helpers and configuration that the send path needs. No field is reassigned
    /// after construction, so the state that changes while sending lives on the cached sign and
    /// module objects: their graphic dictionaries and alarm flags.
    /// </summary>
    public class SendMessage : ISendMessage
    {

        private IDMSGraphic dmsGraphic;
        private IDMSMessage dmsMessage;
        private IDMSStatus dmsStatus;
        private IGraphicsAndFonts graphicsAndFonts;
        private readonly IUtils utils;
        private readonly IStatusCache statusCache;
        private readonly ISendMessageServiceConfig sendMessageServiceConfig;
        private readonly INTCIP1203Config ntcip1203Config;
        private readonly ICommon common;

        /// <summary>
        /// Each stored dependency is null-checked in turn, so a null one throws
        /// ArgumentNullException naming it and no instance is built.
        /// </summary>
        public SendMessage(IDMSGraphic dmsGraphic, IDMSMessage dmsMessage, IDMSStatus dmsStatus, IGraphicsAndFonts graphicsAndFonts, IUtils utils, IStatusCache statusCache, ISendMessageServiceConfig sendMessageServiceConfig, INTCIP1203Config ntcip1203Config, IMessageBroker messageBroker, ICommon common)
        {
            this.dmsGraphic = dmsGraphic ?? throw new ArgumentNullException(nameof(dmsGraphic));
            this.dmsMessage = dmsMessage ?? throw new ArgumentNullException(nameof(dmsMessage));
            this.dmsStatus = dmsStatus ?? throw new ArgumentNullException(nameof(dmsStatus));
            this.graphicsAndFonts = graphicsAndFonts ?? throw new ArgumentNullException(nameof(graphicsAndFonts));
            this.utils = utils ?? throw new ArgumentNullException(nameof(utils));
            this.statusCache = statusCache ?? throw new ArgumentNullException(nameof(statusCache));
            this.sendMessageServiceConfig = sendMessageServiceConfig ?? throw new ArgumentNullException(nameof(sendMessageServiceConfig));
            this.ntcip1203Config = ntcip1203Config ?? throw new ArgumentNullException(nameof(ntcip1203Config));
            this.common = common ?? throw new ArgumentNullException(nameof(common));
        }

        /// <summary>
        /// Statuses are handled one after another on the calling thread; parallelism exists only
        /// across the modules of one sign inside SetMessage.
        /// </summary>
        public void ProcessMessages(List<OperativeStatus> messagesToSend)
        {
            foreach (OperativeStatus message in messagesToSend)
            {
                SetMessage(message);
            }
        }

        #region SetMessage
        /// <summary>
        /// The outcome is tracked in setMessageOK, which becomes true only when the activation pass
        /// ran and every module succeeded; every other path reaches the cleanup call at the end.
        /// </summary>
        private void SetMessage(OperativeStatus message)
        {
            #region Get Sign
            // The match ignores case on both sides, so an asset id in upper case still finds a
            // sign whose Uid is lower case; if the cache holds duplicates, the first match wins.
            var sign = statusCache.GetAllSigns().FirstOrDefault(s => s.Uid.ToLower() == message.AssociatedAsset.ToLower());

            if (sign == null)
            {
                Logger.Warn($"Sign not found in cache. Sign GUID: {message.AssociatedAsset}. Message not sent.");
                return;
            }
            #endregion Get Sign

            bool setMessageOK = false;

            try
            {
                #region Check if pageCount is the same on every module involved on the message to be sent
                // The value -1 marks that no module has been counted yet, so the first module sets
                // the reference count and later modules are compared with it.
                int pagecount = -1;
                foreach (var module in sign.Modules)
                {
                    // A module with no known graphic entries ends the whole call here. Because
                    // this return is inside the try, the cleanup after the catch does not run and
                    // no alarm flag is touched.
                    if (module.Dict_dmsGraphicEntriesPresentOnModule == null || module.Dict_dmsGraphicEntriesPresentOnModule.Count() == 0)
                    {
                        return;
                    }

                    // Parameters are keyed by the module id as text, so module 3 looks for the key
                    // "3".
                    var paramMsg = message.Parameters.FirstOrDefault(i => i.Key == module.ModuleId.ToString().Trim());
                    // Pages are counted by splitting on the MULTI new-page tag: "A[np]B[np]C"
                    // gives 3, and text with no such tag gives 1. A module with no matching
                    // parameter yields null here, so Split throws and the outer catch handles it.
                    int modulePageCount = (paramMsg?.Value?.ToString()).Split(new string[] { "[np]" }, StringSplitOptions.None).Count();

                    if (pagecount == -1)
                    {
                        pagecount = modulePageCount;
                    }
                    else
                    {
                        // A mismatch is only logged and ends this check loop; sending still goes
                        // on with the modules' texts as given.
                        if (pagecount != modulePageCount)
                        {
                            Logger.Warn($"###WARN SignId: {sign.SignId} module {module.ModuleId}; pageCount not consistent in every module pageCount: {pagecount} != curPageCount: {modulePageCount}");
                            break;
                        }
                    }

                }
                #endregion Check if pageCount is the same on every module involved on the message to be sent

                #region Serch graphic indexes
                // Collects each module's fully resolved MULTI text by module id. Only non-empty
                // results are added, so the count of entries later shows whether every module
                // resolved.
                Dictionary<int, String> Dict_ModuleMessageMULTIStringResolved = new Dictionary<int, string>();

                // Modules resolve in parallel; each touches only its own module object plus this
                // shared dictionary, which is why additions to the dictionary are locked.
                Parallel.ForEach(sign.Modules, module =>
                    {
                        // First throws when a module has no parameter; inside Parallel.ForEach
                        // that surfaces as an AggregateException, which the outer catch handles.
                        var parameter = message.Parameters.First(i => i.Key == module.ModuleId.ToString().Trim());

                        string strModuleMessageMULTIString = parameter?.Value?.ToString();
                        string strModuleMessageMULTIStringGraphicResolved = "";

                        // Limited modules take their text from a permanent message on the device;
                        // other modules get graphic names and then font names replaced by indexes.
                        // Empty text from the graphic step passes through the font step unchanged,
                        // since empty text holds no font tag.
                        if (module.SignModuleType == (int)EnumSignModuleType.limited)
                        {
                            strModuleMessageMULTIStringGraphicResolved = ResolveGraphicIndexesOnLimitedSignModule(sign, module, strModuleMessageMULTIString);
                        }
                        else
                        {
                            strModuleMessageMULTIStringGraphicResolved = ResolveGraphicIndexes(sign, module, strModuleMessageMULTIString);
                            strModuleMessageMULTIStringGraphicResolved = ResolveFontIndexes(sign, module, strModuleMessageMULTIStringGraphicResolved);
                        }

                        if (strModuleMessageMULTIStringGraphicResolved != "")
                        {
                            // Dictionary is not thread-safe, so concurrent Add calls from the
                            // parallel loop must be serialized.
                            lock (Dict_ModuleMessageMULTIStringResolved)
                            {
                                Dict_ModuleMessageMULTIStringResolved.Add(module.ModuleId, strModuleMessageMULTIStringGraphicResolved);
                            }
                            Logger.Debug($"SignId: {sign.SignId} module {module.ModuleId}. After ResolveGraphicIndexes(). strModuleMessageMULTIStringGraphicResolved: {strModuleMessageMULTIStringGraphicResolved}");
                        }
                        else
                        {
                            Logger.Warn($"SignId: {sign.SignId} module {module.ModuleId}. After ResolveGraphicIndexes(). Empty MULTI string. Graphics not resolved.");
                        }
                    });
                #endregion Search graphic indexes

                #region Check Dictionary content
                // Holds a define result only for modules whose current buffer differs from the
                // desired text; a module absent from it already shows that text.
                var messageList = new Dictionary<int, DefineMsg>();
                // Equal counts mean no module produced empty text. For example, three modules with
                // one failed resolution leave two entries, and the send is aborted.
                if (Dict_ModuleMessageMULTIStringResolved.Count == sign.Modules.Count)
                {

                    #region DefineMessage
                    Parallel.ForEach(sign.Modules, module =>
                    {
                        // This lookup cannot miss, because the count check above ensured every
                        // module id was added; a duplicate id would already have made Add throw.
                        string strModuleMessageMULTIString = Dict_ModuleMessageMULTIStringResolved[module.ModuleId];

                        //Check last define message
                        ushort messageCRC = 0;
                        int dmsMessageNumberToActivate = -1;
                        bool messageDefined = false;

                        string multiString, owner;
                        int runTimePriority, beacon, pixelService, crc;
                        // Reads the text in slot 1 of the current buffer so that a module already
                        // holding the desired text is not defined again.
                        dmsMessage.GetDmsMessageData(module.Uri, sign.SnmpVersion, sign.ReadCommunity, EnumDmsMessageMemoryType.currentBuffer, 1, out multiString, out owner, out runTimePriority, out beacon, out pixelService, out crc);
                        Logger.Debug($"SignId: {sign.SignId} module {module.ModuleId}. compare Des Multi {strModuleMessageMULTIString} with currentBuffer {multiString}");

                        // The comparison is exact and case-sensitive, so any difference, even in
                        // whitespace, leads to a new definition.
                        if (multiString != strModuleMessageMULTIString)
                        {
                            if (module.SignModuleType == (int)EnumSignModuleType.limited)
                            {
                                // Limited modules define nothing; they look up an existing
                                // permanent message whose text matches and use its number and CRC.
                                messageDefined = RetrievePermanentMessageData(sign, module, strModuleMessageMULTIString, out messageCRC, out dmsMessageNumberToActivate);
                            }
                            else
                            {
                                StringBuilder trace_parametersPatterns = new StringBuilder();
                                trace_parametersPatterns.AppendLine($"SignId: {sign.SignId}; ModuleId: {module.ModuleId}");

                                // Defines the text on the module with the configured owner,
                                // priority and duration, returning the CRC and message number that
                                // activation needs. The call fills the trace builder, which is
                                // logged afterwards.
                                messageDefined = dmsMessage.DefineMessage(module.Uri, sign.SnmpVersion, sign.ReadCommunity, sign.WriteCommunity, strModuleMessageMULTIString, ntcip1203Config.MessageOwner, ntcip1203Config.MessagePriority, ntcip1203Config.MessageDuration, sendMessageServiceConfig.BypassCrc, out messageCRC, out dmsMessageNumberToActivate, ref trace_parametersPatterns);

                                // In simulated mode the desired text is also written into slot 1
                                // of the current buffer, so the comparison above treats it as
                                // already displayed on the next pass.
                                if (sendMessageServiceConfig.SimulatedMode)
                                {
                                    string valueFromSign;
                                    bool timeout;
                                    utils.SetOID_String(module.Uri, sign.SnmpVersion, sign.ReadCommunity, sign.WriteCommunity, OIDLibrary.dmsMessageMultiString, (int)EnumDmsMessageMemoryType.currentBuffer, 1, strModuleMessageMULTIString, strModuleMessageMULTIString, out valueFromSign, out timeout);
                                }

                                Logger.Debug(trace_parametersPatterns.ToString());
                            }

                            // Every module that needed a change gets an entry, even when its
                            // definition failed, so the all-defined check below can see the
                            // failure.
                            var definedMsg = new DefineMsg();
                            definedMsg.MessageCRC = messageCRC;
                            definedMsg.DmsMessageNumberToActivate = dmsMessageNumberToActivate;
                            definedMsg.MessageDefined = messageDefined;

                            // Clearing the alarm on success lets a later successful send remove an
                            // earlier failure flag.
                            if (messageDefined == false)
                            {
                                module.alarm_DesiredMessageNotSet_MessageNotDefined = true;
                            }
                            else
                            {
                                module.alarm_DesiredMessageNotSet_MessageNotDefined = false;
                            }

                            // Serializes Add calls from the parallel modules, as for the
                            // resolved-text dictionary.
                            lock (messageList)
                            {
                                messageList.Add(module.ModuleId, definedMsg);
                            }
                        }
                    });
                    #endregion DefineMessage

                    //Only if all message has been defined, proceed to activate message
                    if (messageList.Where(f => f.Value.MessageDefined == false).Count() == 0)
                    {
                        #region ActivateMessage
                        // Starts true and is set false by any module whose activation,
                        // re-activation or time refresh fails; it becomes the overall result. This
                        // point is also reached when messageList is empty, that is, when every
                        // module already shows the text.
                        var activateMsgOnAllModules = true;
                        Parallel.ForEach(sign.Modules, module =>
                        {
                            // A module with an entry needed a new definition; a module without one
                            // already shows the desired text.
                            if (messageList.Where(f => f.Key == module.ModuleId).Count() == 1)
                            {
                                var definedMessage = messageList[module.ModuleId];

                                //Procedure to set proper MaxPrio value from receiver in order to set desired message
                                StringBuilder trace_parametersPatterns = new StringBuilder();
                                trace_parametersPatterns.AppendLine($"SignId: {sign.SignId}; ModuleId: {module.ModuleId}");

                                // Called for every module about to activate, with the same
                                // configured priority that is used for the definition and the
                                // activation.
                                dmsMessage.CheckAndSolveMaxPrioIssue(module.Uri, sign.SnmpVersion, sign.ReadCommunity, sign.WriteCommunity, ntcip1203Config.MessagePriority, ref trace_parametersPatterns);

                                Logger.Debug(trace_parametersPatterns.ToString());

                                // Both values must be positive, so a CRC of 0 or a message number
                                // of -1 counts as undefined and that module is not activated.
                                if (definedMessage.MessageCRC > 0 && definedMessage.DmsMessageNumberToActivate > 0)
                                {
                                    // Activation must name the memory that holds the message:
                                    // changeable for defined messages, permanent for those found
                                    // on limited modules.
                                    var messageMemoryType = EnumDmsMessageMemoryType.changeable;
                                    if (module.SignModuleType == (int)EnumSignModuleType.limited)
                                    {
                                        messageMemoryType = EnumDmsMessageMemoryType.permanent;
                                    }

                                    //Activate message
                                    StringBuilder _txt = new StringBuilder();
                                    _txt.AppendLine($"SignId: {sign.SignId}; ModuleId: {module.ModuleId}");
                                    if (!dmsMessage.ActivateMessage(module.Uri, sign.SnmpVersion, sign.ReadCommunity, sign.WriteCommunity, ntcip1203Config.MessageDuration, ntcip1203Config.MessagePriority, definedMessage.DmsMessageNumberToActivate, (int)messageMemoryType, definedMessage.MessageCRC, ref _txt))
                                    {
                                        activateMsgOnAllModules = false;

                                        _txt.AppendLine($"ActivateMessage() failed");

                                        module.alarm_DesiredMessageNotSet_ActivationFailed = true;
                                    }
                                    else
                                    {
                                        module.alarm_DesiredMessageNotSet_ActivationFailed = false;
                                    }

                                    Logger.Debug(_txt.ToString());
                                }
                                else
                                {
                                    // This return leaves only the current module's lambda; the
                                    // other modules keep running.
                                    activateMsgOnAllModules = false;
                                    return;
                                }
                            }
                            else
                            {
                                StringBuilder _txt = new StringBuilder();
                                _txt.AppendLine($"SignId: {sign.SignId}; ModuleId: {module.ModuleId}. Des == Vis");

                                //Check if MESSAGE_ERROR is present even with Des == Vis
                                bool dmsActivationError;
                                // Even when the text matches, the module may report a message
                                // error. In that case slot 1 of changeable memory is re-activated,
                                // using the CRC read back from that slot.
                                var ret = dmsStatus.GetDmsShortErrorStatus(module.Uri, sign.SnmpVersion, sign.ReadCommunity, out dmsActivationError);
                                if (ret.isMessageErrorIncluded)
                                {
                                    string multiString, owner;
                                    int runTimePriority, beacon, pixelService, crc;
                                    // Of these outputs only the CRC is used; it is narrowed to
                                    // ushort for the activation call.
                                    dmsMessage.GetDmsMessageData(module.Uri, sign.SnmpVersion, sign.ReadCommunity, EnumDmsMessageMemoryType.changeable, 1, out multiString, out owner, out runTimePriority, out beacon, out pixelService, out crc);

                                    _txt.AppendLine($"Des == Vis but MESSAGE_ERROR is present, re-activate");
                                    //Activate message
                                    if (!dmsMessage.ActivateMessage(module.Uri, sign.SnmpVersion, sign.ReadCommunity, sign.WriteCommunity, ntcip1203Config.MessageDuration, ntcip1203Config.MessagePriority, 1, (int)EnumDmsMessageMemoryType.changeable, (ushort)crc, ref _txt))
                                    {
                                        activateMsgOnAllModules = false;
                                        module.alarm_DesiredMessageNotSet_ActivationFailed = true;
                                    }
                                    else
                                    {
                                        module.alarm_DesiredMessageNotSet_ActivationFailed = false;
                                    }
                                }
                                else
                                {
                                    // With no error reported, only the remaining display time is
                                    // reset to the configured duration. A failure clears the
                                    // overall flag and also triggers cleanup for the sign.
                                    if (!dmsMessage.SetDmsMessageTimeRemaining(module.Uri, sign.SnmpVersion, sign.ReadCommunity, sign.WriteCommunity, ntcip1203Config.MessageDuration))
                                    {
                                        activateMsgOnAllModules = false;
                                        RemoveMessageToSendForAllModules(sign);
                                    }
                                }

                                Logger.Debug(_txt.ToString());
                            }
                        });
                        #endregion ActivateMessage

                        // Reflects all modules, including those whose lambda returned early.
                        setMessageOK = activateMsgOnAllModules;
                    }
                    else
                    {
                        // Reached when at least one module returned false from its definition or
                        // from its permanent-message lookup.
                        Logger.Warn($"###WARN SignId: {sign.SignId}; Cannot proceed to activate message because the definition of the message failed for 1 or more modules");
                        setMessageOK = false;

                        RemoveMessageToSendForAllModules(sign);
                    }
                }
                else
                {
                    // Reached when resolution gave empty text for any module, for example after a
                    // failed graphic check, a missing font table or an exception.
                    Logger.Warn($"SignId: {sign.SignId}, not all module messages has been correctly resolved. SET MESSAGE ABORTED");
                    setMessageOK = false;

                    RemoveMessageToSendForAllModules(sign);
                }
                #endregion Check Dictionary content
            }
            catch (Exception e)
            {
                // Any exception escaping the passes lands here and marks the send as failed,
                // including an AggregateException from a parallel loop.
                setMessageOK = false;

                Logger.Error($"###ERROR SignId: {sign.SignId}; {e.Message} - {e.InnerException}");
            }

            //If not OK, remove message from dictionary
            if (!setMessageOK)
            {
                RemoveMessageToSendForAllModules(sign);
            }
        }
        #endregion SetMessage

        #region Animations/Fonts/Graphics indexes search (ResolveGraphicIndexesOnLimitedSignModule)
        /// <summary>
        /// Limited modules get no uploads here. The number after the underscore in the graphic name
        /// selects a permanent message, and that slot's stored text replaces the whole input.
        /// Returns the input unchanged when no name parses, and empty text on any exception.
        /// </summary>
        private string ResolveGraphicIndexesOnLimitedSignModule(SignDTO sign, ModuleMultiDTO module, String strModuleMessageMULTIString)
        {
            string strModuleMessageMULTIStringGraphicResolved = "";

            try
            {
                List<String> listGraphicName = new List<string>();

                strModuleMessageMULTIStringGraphicResolved = strModuleMessageMULTIString;

                Logger.Debug($"SignId: {sign.SignId}; input strMultiString: {strModuleMessageMULTIStringGraphicResolved}");

                // The loop relies on GetTag taking the first tag out of the working copy by ref,
                // and it ends once no "[g#" remains.
                while (strModuleMessageMULTIStringGraphicResolved.Contains("[g#"))
                {
                    String tagToReplace = "";

                    common.GetTag("[g#", ref strModuleMessageMULTIStringGraphicResolved, ref tagToReplace);

                    var auxGraphicName = tagToReplace.Replace("[g#", "");
                    // The length arithmetic reduces to the index of the first '#', keeping the
                    // name before it. Text with no '#' makes Substring throw, and the catch below
                    // turns that into empty text.
                    auxGraphicName = auxGraphicName.Substring(0, auxGraphicName.Length - (auxGraphicName.Length - auxGraphicName.IndexOf("#")));

                    if (!listGraphicName.Contains(auxGraphicName))
                    {
                        listGraphicName.Add(auxGraphicName);
                    }
                }

                // Restored from the input because the scan above consumed tags from the working
                // copy.
                strModuleMessageMULTIStringGraphicResolved = strModuleMessageMULTIString;


                foreach (var g in listGraphicName)
                {
                    Logger.Debug($"SignId: {sign.SignId}; graphic index to find: {g}");

                    // The number is the part after the first underscore once ".bmp" is removed, so
                    // "pict_12.bmp" gives 12. A name without an underscore throws, which yields
                    // empty text.
                    if (int.TryParse(g.Replace(".bmp", "").Split(new char[] { '_' })[1], out int iGraphicIndexFound))
                    {
                        string dmsMessageMultiString, dmsMessageOwner;
                        int dmsMessageRunTimePriority, dmsMessageBeacon, dmsMessagePixelService, dmsMessageCRC;
                        dmsMessage.GetDmsMessageData(module.Uri, sign.SnmpVersion, sign.ReadCommunity, EnumDmsMessageMemoryType.permanent, iGraphicIndexFound, out dmsMessageMultiString, out dmsMessageOwner, out dmsMessageRunTimePriority, out dmsMessageBeacon, out dmsMessagePixelService, out dmsMessageCRC);
                        // Each parsed name overwrites the result, so with several graphic tags the
                        // last parsed one decides the text.
                        strModuleMessageMULTIStringGraphicResolved = dmsMessageMultiString;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"###ERROR SignId: {sign.SignId}; {e.Message} - {e.InnerException}");
                strModuleMessageMULTIStringGraphicResolved = "";
            }

            return strModuleMessageMULTIStringGraphicResolved;
        }
        #endregion Animations/Fonts/Graphics indexes search (ResolveGraphicIndexesOnLimitedSignModule)

        #region Animations/Fonts/Graphics indexes search (ResolveGraphicIndexes)
        /// <summary>
        /// Returns the text with graphic names replaced by module indexes, or empty text when the
        /// existing-graphic check fails or an exception occurs. Names that are not found, or not
        /// stored, are then uploaded one by one, and each upload can rewrite the text through its
        /// ref argument.
        /// </summary>
        private string ResolveGraphicIndexes(SignDTO sign, ModuleMultiDTO module, String strModuleMessageMULTIString)
        {
            string strModuleMessageMULTIStringGraphicResolved = "";

            try
            {
                List<String> listGraphicName = new List<string>();
                List<int> listIndexForbiddenForUpload = new List<int>();
                bool isResolveProcedureOK = false;

                string strMultiStringWithMissingGraphics = ResolveGraphicIndexesWithExistingGraphics(sign, module, strModuleMessageMULTIString, module.DmsGraphicBlockSize, out listGraphicName, out listIndexForbiddenForUpload, out isResolveProcedureOK);

                Logger.Debug($"SignId: {sign.SignId} ModuleId {module.ModuleId}. strMultiStringWithMissingGraphics: {strMultiStringWithMissingGraphics}");

                strModuleMessageMULTIStringGraphicResolved = strMultiStringWithMissingGraphics;

                // A failed check means the module's graphic store could not be confirmed, so no
                // upload is tried and the caller treats the module as unresolved.
                if (!isResolveProcedureOK)
                {
                    return "";
                }

                try
                {
                    bool mustUpdateGraphics = false;
                    for (int i = 0; i < listGraphicName.Count; i++)
                    {
                        StringBuilder trace_getGraphicFlagFile_All = new StringBuilder();

                        int retCode_UploadError = -1;
                        // Only names left over from the existing-graphic step reach here. The
                        // forbidden list keeps uploads away from indexes that hold graphics this
                        // text already uses.
                        var retValues = dmsGraphic.UploadMissingImage(sign.SignId, module.ModuleId, module.Uri, sign.SnmpVersion, sign.ReadCommunity, sign.WriteCommunity, sendMessageServiceConfig.PictogramsFilesLocation, listGraphicName[i], module.DmsGraphicBlockSize, module.Dict_dmsGraphicEntriesPresentOnModule, sendMessageServiceConfig.BypassCrc, ref strModuleMessageMULTIStringGraphicResolved, ref listIndexForbiddenForUpload, ref trace_getGraphicFlagFile_All, sendMessageServiceConfig.SimulatedMode, out bool timeout, ref retCode_UploadError);

                        if (retValues != null)
                        {
                            // Stores the uploaded graphic under the index it was written to, so
                            // later sends find it in the module dictionary.
                            module.Dict_dmsGraphicEntriesPresentOnModule[retValues.dmsGraphicIndex] = retValues;

                            Logger.Warn($"{trace_getGraphicFlagFile_All.ToString()}");

                            module.alarm_DesiredMessageNotSet_GraphicNotUploaded = false;
                        }
                        else
                        {
                            module.alarm_DesiredMessageNotSet_GraphicNotUploaded = true;

                            Logger.Warn($"{trace_getGraphicFlagFile_All.ToString()}");
                            Logger.Warn($"SignId: {sign.SignId}; ModuleId: {module.ModuleId}. Graphic '{listGraphicName[i]}' upload failed, SETMESSAGE stop");

                            // The code stays -1 when the upload call set none; only in that case
                            // is the graphic list rechecked after the loop.
                            if (retCode_UploadError == -1)
                            {
                                mustUpdateGraphics = true;
                            }
                        }
                    }

                    //If an upload failed without an error code, the graphics known for the modules may no longer be valid
                    //and DmsGraphicEntriesOnModules must be checked
                    if (mustUpdateGraphics)
                    {
                        // Rechecks the known graphic entries of all modules of the sign, not only
                        // this module.
                        graphicsAndFonts.CheckWorkingDmsGraphicEntriesOnModules(sign);
                    }
                }
                catch (Exception e2i)
                {
                    Logger.Error($"###ERROR SignId: {sign.SignId} ModuleId {module.ModuleId}.  {e2i.Message} - {e2i.InnerException}");
                    return "";
                }

                return strModuleMessageMULTIStringGraphicResolved;
            }
            catch (Exception e1)
            {
                Logger.Error($"###ERROR SignId: {sign.SignId}; {e1.Message} - {e1.InnerException}");
                strModuleMessageMULTIStringGraphicResolved = "";
            }

            return strModuleMessageMULTIStringGraphicResolved;
        }

        #region ResolveGraphicIndexes - ResolveGraphicIndexesWithExistingGraphics
        /// <summary>
        /// Scans the text for graphic names and substitutes indexes for graphics the device already
        /// holds with matching CRCs. The remaining names are returned in listGraphicNames for
        /// upload. isResolveProcedureOK keeps the value from the last name handled, and a graphic
        /// that is not stored stops the scan when the flag is false.
        /// </summary>
        private string ResolveGraphicIndexesWithExistingGraphics(SignDTO sign, ModuleMultiDTO module, String strModuleMessageMULTIString, int dmsGraphicBlockSize, out List<String> listGraphicNames, out List<int> listIndexForbiddenForUpload, out bool isResolveProcedureOK)
        {
            isResolveProcedureOK = false;
            listGraphicNames = new List<string>();
            listIndexForbiddenForUpload = new List<int>();

            var strModuleMessageMULTIStringGraphicResolved = "";

            try
            {
                strModuleMessageMULTIStringGraphicResolved = strModuleMessageMULTIString;

                Logger.Debug($"SignId: {sign.SignId}. Start analysis on strMultiString: {strModuleMessageMULTIStringGraphicResolved}");

                while (strModuleMessageMULTIStringGraphicResolved.Contains("[g#"))
                {
                    string tagToReplace = "";

                    common.GetTag("[g#", ref strModuleMessageMULTIStringGraphicResolved, ref tagToReplace);

                    var auxGraphicName = tagToReplace.Replace("[g#", "");

                    // A tag with coordinates such as "[g#arrow#,2,3]" is cut before "#,", and any
                    // other tag before its first '#'; both ways give the name arrow.
                    if (auxGraphicName.IndexOf("#,") < 0)
                    {
                        auxGraphicName = auxGraphicName.Substring(0, auxGraphicName.Length - (auxGraphicName.Length - auxGraphicName.IndexOf("#")));
                    }
                    else
                    {
                        auxGraphicName = auxGraphicName.Substring(0, auxGraphicName.Length - (auxGraphicName.Length - auxGraphicName.IndexOf("#,")));
                    }

                    if (!listGraphicNames.Contains(auxGraphicName))
                    {
                        listGraphicNames.Add(auxGraphicName);
                    }
                }

                strModuleMessageMULTIStringGraphicResolved = strModuleMessageMULTIString;

                // With no graphic tags the text needs no change, and the check counts as
                // successful.
                if (listGraphicNames.Count() > 0)
                {
                    var listGraphicResolved = new List<string>();

                    foreach (var graphicNameToFind in listGraphicNames)
                    {
                        // Names are matched exactly among the graphics known for this module, and
                        // the first match is used. A name not known for the module sets the flag
                        // true and stays in the list for upload.
                        var graphicFound = module.Dict_dmsGraphicEntriesPresentOnModule.Values.Where(vv => vv.dmsGraphicName == graphicNameToFind).FirstOrDefault();

                        if (graphicFound != null)
                        {
                            Logger.Debug($"SignId: {sign.SignId}. ModuleId {module.ModuleId}. Graphic '{graphicNameToFind}' is present on internal module ({graphicFound.dmsGraphicName}) graphic dictionary. Check on module at position {graphicFound.dmsGraphicIndex}");

                            //Get graphic CRCs
                            Stopwatch stopWatch = Stopwatch.StartNew();
                            int calculatedCrc16_X25, calculatedCrc16_X25BlockFilledWithZero, calculatedCrcCrc16_CCITTFalse;
                            // Three CRC variants are computed from the local file at the known
                            // index and block size, so the store check can compare them with the
                            // device.
                            dmsGraphic.GetGraphicsCRCs(sendMessageServiceConfig.PictogramsFilesLocation, graphicNameToFind, graphicFound.dmsGraphicIndex, dmsGraphicBlockSize, out calculatedCrc16_X25, out calculatedCrc16_X25BlockFilledWithZero, out calculatedCrcCrc16_CCITTFalse);
                            stopWatch.Stop();
                            long elapsedMs_to_calculate_crc_for_one_graphic_file = stopWatch.ElapsedMilliseconds;
                            Logger.Debug($"SignId: {sign.SignId}; moduleId: {module.ModuleId}, elapsed time(ms): {elapsedMs_to_calculate_crc_for_one_graphic_file}");

                            StringBuilder trace_isAlreadyStored = new StringBuilder();
                            bool isAlreadyStored = dmsGraphic.IsGraphicAlreadyStored(module.Uri, sign.SnmpVersion, sign.ReadCommunity, graphicFound.dmsGraphicIndex, graphicFound.dmsGraphicNumber, graphicNameToFind, calculatedCrc16_X25, calculatedCrc16_X25BlockFilledWithZero, calculatedCrcCrc16_CCITTFalse, out isResolveProcedureOK, ref trace_isAlreadyStored);
                            Logger.Debug(trace_isAlreadyStored.ToString());

                            // A stored graphic has "#name#" replaced by its index, so
                            // "[g#arrow#,1,1]" with index 3 becomes "[g3,1,1]", and that index is
                            // barred from uploads.
                            if (isAlreadyStored)
                            {
                                Logger.Debug($"SignId: {sign.SignId}; ModuleId {module.ModuleId}. Graphic '{graphicNameToFind}' is already present on module. Just use it");

                                //Just use index
                                strModuleMessageMULTIStringGraphicResolved = strModuleMessageMULTIStringGraphicResolved.Replace($"#{graphicFound.dmsGraphicName}#", graphicFound.dmsGraphicIndex.ToString());

                                listGraphicResolved.Add(graphicNameToFind);

                                //This graphic is already present on module, so must not attempt to upload it
                                listIndexForbiddenForUpload.Add(graphicFound.dmsGraphicIndex);
                            }
                            else
                            {
                                // When the check ran but the graphic differs, the module graphic
                                // entries are rechecked and the name stays in the list for upload;
                                // when the check itself failed, the scan stops.
                                if (isResolveProcedureOK)
                                {
                                    graphicsAndFonts.CheckWorkingDmsGraphicEntriesOnModules(sign);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            //This graphic is not in the module presently (or maybe there is a problem using GraphicsDictionary on IGraphicsAndFonts)
                            isResolveProcedureOK = true;
                        }
                    }

                    //Remove graphics already solved
                    foreach (var g in listGraphicResolved)
                    {
                        // Leaves only the names that still need upload, which the caller iterates.
                        listGraphicNames.Remove(g);
                    }
                }
                else
                {
                    isResolveProcedureOK = true;
                }
            }
            catch (Exception e1)
            {
                Logger.Error($"###ERROR SignId: {sign.SignId}; {e1.Message} - {e1.InnerException}");
                strModuleMessageMULTIStringGraphicResolved = "";
            }

            return strModuleMessageMULTIStringGraphicResolved;
        }
        #endregion ResolveGraphicIndexes - ResolveGraphicIndexesWithExistingGraphics
        #endregion Animations/Fonts/Graphics indexes search (ResolveGraphicIndexes)

        #region Animations/Fonts/Graphics indexes search (ResolveFontIndexes)
        /// <summary>
        /// Replaces named font tags with module font numbers, loading the module's fonts first if
        /// none are known. Text without "[fo#" is returned unchanged; empty text is returned when
        /// no fonts can be loaded or when an exception occurs.
        /// </summary>
        private string ResolveFontIndexes(SignDTO sign, ModuleMultiDTO module, String strModuleMessageMULTIString)
        {
            string strModuleMessageMULTIStringGraphicResolved = "";

            try
            {
                strModuleMessageMULTIStringGraphicResolved = strModuleMessageMULTIString;

                if (strModuleMessageMULTIStringGraphicResolved.Contains("[fo#"))
                {
                    //Check load fonts on module
                    if (module.Dict_dmsFontsPresentOnModule == null || module.Dict_dmsFontsPresentOnModule.Count() == 0)
                    {
                        // Loads fonts for every module of the sign, after which this module is
                        // checked again.
                        graphicsAndFonts.LoadFontsOnModules(sign);

                        if (module.Dict_dmsFontsPresentOnModule == null || module.Dict_dmsFontsPresentOnModule.Count() == 0)
                        {
                            Logger.Warn($"###Warning SignId: {sign.SignId} moduleId {module.ModuleId}. There is not font on module or the panel is down");
                            return "";
                        }
                    }

                    Dictionary<String, int> dict_FONT_FontId_Replacement = new Dictionary<string, int>();

                    Logger.Debug($"SignId: {sign.SignId}. Start analysis on strMultiString: {strModuleMessageMULTIStringGraphicResolved}");

                    while (strModuleMessageMULTIStringGraphicResolved.Contains("[fo#"))
                    {
                        String tagToReplace = "";

                        common.GetTag("[fo#", ref strModuleMessageMULTIStringGraphicResolved, ref tagToReplace);

                        var fontNameAndHeight = tagToReplace.Replace("[fo#", "");

                        // Cuts at the last '#', so "[fo#Arial|16#]" leaves "Arial|16".
                        fontNameAndHeight = fontNameAndHeight.Remove(fontNameAndHeight.LastIndexOf("#"));

                        // Each distinct font tag is looked up only once, even if it appears on
                        // several pages.
                        if (!dict_FONT_FontId_Replacement.ContainsKey(fontNameAndHeight))
                        {
                            string fontName = "";
                            int fontHeight = -1;

                            try
                            {
                                // Name and height are split on '|'. A missing height leaves -1
                                // because the exception is swallowed, while a non-numeric height
                                // becomes 0 through TryParse; either way, a font matches only if
                                // it has that height.
                                String[] listFontParameters = fontNameAndHeight.Split('|');
                                fontName = listFontParameters[0];
                                int.TryParse(listFontParameters[1], out fontHeight);
                            }
                            catch { }

                            //0 should not be used
                            int iFontIndex = 1;
                            // Without a matching name and height the tag falls back to font number
                            // 1; with several matches, the first key in dictionary order is used.
                            if (module.Dict_dmsFontsPresentOnModule.Where(f => f.Value.fontName == fontName && f.Value.fontHeight == fontHeight).Count() > 0)
                            {
                                iFontIndex = module.Dict_dmsFontsPresentOnModule.Where(f => f.Value.fontName == fontName && f.Value.fontHeight == fontHeight).First().Key;
                            }

                            // The key keeps both '#' marks so the replacement hits only the tag
                            // body: "#Arial|16#" mapped to 5 turns "[fo#Arial|16#]" into "[fo5]".
                            dict_FONT_FontId_Replacement.Add("#" + fontNameAndHeight + "#", iFontIndex);
                        }
                    }

                    // Restored from the input because the scan consumed tags from the working
                    // copy.
                    strModuleMessageMULTIStringGraphicResolved = strModuleMessageMULTIString;

                    foreach (KeyValuePair<String, int> kv in dict_FONT_FontId_Replacement)
                    {
                        strModuleMessageMULTIStringGraphicResolved = strModuleMessageMULTIStringGraphicResolved.Replace(kv.Key, kv.Value.ToString().Trim());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"###ERROR SignId: {sign.SignId}; {e.Message} - {e.InnerException}");
                strModuleMessageMULTIStringGraphicResolved = "";
            }

            return strModuleMessageMULTIStringGraphicResolved;
        }
        #endregion Animations/Fonts/Graphics indexes search (ResolveFontIndexes)

        #region PermanentDefineMsg
        /// <summary>
        /// For limited modules, finds the permanent message whose text equals the resolved text and
        /// reads its CRC. The result is "not defined" when the CRC read fails. The message number
        /// is passed on even when no text matched, and activation then rejects it because it is not
        /// positive.
        /// </summary>
        private bool RetrievePermanentMessageData(SignDTO sign, ModuleMultiDTO module, String strSignMessageMULTIString, out ushort messageCRC, out int dmsMessageNumberToActivate)
        {
            bool messageDefined = true;
            messageCRC = 0;
            dmsMessageNumberToActivate = -1;

            try
            {
                dmsMessageNumberToActivate = GetDmsPermanentMsgNumberByContent(sign, module, strSignMessageMULTIString);

                int iCrc = GetDmsMessageCRC(sign, module, EnumDmsMessageMemoryType.permanent, dmsMessageNumberToActivate);

                if (iCrc != -1)
                {
                    // A CRC of 0 still counts as defined here, although activation requires a CRC
                    // above 0.
                    messageCRC = (ushort)iCrc;
                }
                else
                {
                    messageDefined = false;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"###ERROR SignId: {sign.SignId}; {e.Message} - {e.InnerException}");
                messageDefined = false;
                return messageDefined;
            }

            return messageDefined;
        }

        /// <summary>
        /// Walks permanent slots from 1 to the count the device reports, reading each slot's number
        /// and text. Returns the number of the first exact text match, or -1 when nothing matches
        /// or any read or parse fails.
        /// </summary>
        private int GetDmsPermanentMsgNumberByContent(SignDTO sign, ModuleMultiDTO module, String strSignMessageMULTIString)
        {
            int dmsPermanentMessageNumber = -1;

            try
            {
                String numberOfDefinedMessages;
                utils.GetOID(module.Uri, sign.SnmpVersion, sign.ReadCommunity, OIDLibrary.dmsNumPermanentMsg, null, null, out numberOfDefinedMessages);

                int definedMessages = int.Parse(numberOfDefinedMessages);

                Boolean timeout = false;
                for (int loop = 1; loop <= definedMessages; loop++)
                {
                    //Get all message information
                    Dictionary<string, string> dmsMessageMemoryType_dmsMessageNumber_dmsMessageMultiString_VALUES = new Dictionary<string, string>();

                    List<string> oids = new List<string>();
                    oids.Add(OIDLibrary.dmsMessageNumber);
                    oids.Add(OIDLibrary.dmsMessageMultiString);

                    utils.GetOIDs(module.Uri, sign.SnmpVersion, sign.ReadCommunity, oids, (int)EnumDmsMessageMemoryType.permanent, loop, out dmsMessageMemoryType_dmsMessageNumber_dmsMessageMultiString_VALUES, out timeout);

                    // Results are keyed as the OID, the memory type and the slot joined by dots; a
                    // missing key throws, which gives -1.
                    int dmsMessageNumber = int.Parse(dmsMessageMemoryType_dmsMessageNumber_dmsMessageMultiString_VALUES[$"{OIDLibrary.dmsMessageNumber}.{(int)EnumDmsMessageMemoryType.permanent}.{loop}"]);
                    var dmsMessageMultiString = dmsMessageMemoryType_dmsMessageNumber_dmsMessageMultiString_VALUES[$"{OIDLibrary.dmsMessageMultiString}.{(int)EnumDmsMessageMemoryType.permanent}.{loop}"];

                    if (dmsMessageMultiString == strSignMessageMULTIString)
                    {
                        //Obtain msg
                        dmsPermanentMessageNumber = dmsMessageNumber;

                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"###ERROR SignId: {sign.SignId}. {e.Message} - {e.InnerException}");
                dmsPermanentMessageNumber = -1;
            }

            return dmsPermanentMessageNumber;
        }

        /// <summary>
        /// Returns the CRC as an int so that -1 can signal failure; a parsed ushort lies between 0
        /// and 65535 and so never clashes with it.
        /// </summary>
        private int GetDmsMessageCRC(SignDTO sign, ModuleMultiDTO module, EnumDmsMessageMemoryType dmsMessagememoryType, int iDmsMessageNumber)
        {
            try
            {
                string dmsMessageCRCString;
                utils.GetOID(module.Uri, sign.SnmpVersion, sign.ReadCommunity, Mibs.strOID_dmsMessageCRC, (int)dmsMessagememoryType, iDmsMessageNumber, out dmsMessageCRCString);

                return ushort.Parse(dmsMessageCRCString);
            }
            catch (Exception e)
            {
                Logger.Error($"###ERROR SignId: {sign.SignId}. {e.Message} - {e.InnerException}");
                return -1;
            }
        }
        #endregion PermanentDefineMsg

        #region RemoveMessageToSendForAllModules
        private void RemoveMessageToSendForAllModules(SignDTO sign)
        {
            try
            {
                foreach (var module in sign.Modules)
                {
                    int moduleId = module.ModuleId;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"###ERROR: RemoveVmsMessageFromMsgToSendDict(): signId: {sign.SignId}. {e.ToString()}");
            }
        }
        #endregion RemoveMessageToSendForAllModules
    }
}
