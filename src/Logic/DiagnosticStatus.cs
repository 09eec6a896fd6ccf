/*
 * Polls every cached sign module over SNMP, turns its error bits and sensor tables into alarms and
 * one diagnostic level, and publishes the results. GetDiagnostic runs the signs in parallel and
 * hands each one to GetDiagnosticSign, which handles that sign's modules one after another. Each
 * module gets a first GET of summary OIDs. A second GET runs only for the tables its error bits
 * point to. The module's alarms go to the alarm manager as one snapshot, and the module's level is
 * then sent through SendDiagnosticStatus. Two helpers do the shared work:
 * SwitchToNewStatusIfIsMoreSerious keeps the most serious level seen so far, and NewAlarm builds
 * each alarm.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Adapters;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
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
    /// Holds no per-run state of its own. Every value computed for a module lives in locals of
    /// GetDiagnosticSign, so the only state shared between parallel signs is the injected services
    /// and the sign and module objects from the cache.
    /// </summary>
    public class DiagnosticStatus : IDiagnosticStatus
    {
        /// <summary>
        /// Used only when a module carries the high-priority-message flag, to read the message in
        /// the controller's current buffer and see who owns it and at what priority.
        /// </summary>
        private DMSMessage dmsMessage;
        private readonly IUtils utils;
        private readonly IStatusCache statusCache;
        private readonly INTCIP1203Config ntcip1203Config;
        private readonly ITaskDiagnosticConfig taskDiagnosticConfig;
        private readonly IAlarmManagerClient alarmManagerClient;
        private readonly IMessageBroker messageBroker;

        /// <summary>
        /// All seven dependencies are required. A null for any of them throws ArgumentNullException
        /// at construction, so later code never checks these fields for null.
        /// </summary>
        public DiagnosticStatus(DMSMessage dmsMessage, IUtils utils, IStatusCache statusCache, INTCIP1203Config ntcip1203Config, ITaskDiagnosticConfig taskDiagnosticConfig, IAlarmManagerClient alarmManagerClient, IMessageBroker messageBroker)
        {
            this.dmsMessage = dmsMessage ?? throw new ArgumentNullException(nameof(dmsMessage));
            this.utils = utils ?? throw new ArgumentNullException(nameof(utils));
            this.statusCache = statusCache ?? throw new ArgumentNullException(nameof(statusCache));
            this.ntcip1203Config = ntcip1203Config ?? throw new ArgumentNullException(nameof(ntcip1203Config));
            this.taskDiagnosticConfig = taskDiagnosticConfig ?? throw new ArgumentNullException(nameof(taskDiagnosticConfig));
            this.alarmManagerClient = alarmManagerClient ?? throw new ArgumentNullException(nameof(alarmManagerClient));
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
        }

        /// <summary>
        /// Entry point for one diagnostic pass over every sign in the status cache. It returns only
        /// after all signs have been processed.
        /// </summary>
        public void GetDiagnostic()
        {
            Logger.Info($"Retrieved {statusCache.GetAllSigns().Count} signs from cache. Start get diagnostic status and generate alarmas.", nameof(GetDiagnostic));

            // Signs are handled concurrently on thread-pool workers, so the utils, dmsMessage,
            // alarm client and message broker are called from several threads at once. Each sign's
            // modules are still handled one at a time within GetDiagnosticSign.
            Parallel.ForEach(statusCache.GetAllSigns(), sign =>
            {
                try
                {
                    // GetDiagnosticSign already catches and logs errors per module. This outer try
                    // only guards against anything thrown outside that per-module handling, such
                    // as iterating the modules themselves.
                    GetDiagnosticSign(sign);
                    Logger.Debug($"SignId: {sign.SignId}. End diagnostic", nameof(GetDiagnostic));
                }
                catch (Exception)
                {
                }
            });

            // Reaching this line means Parallel.ForEach has finished every sign, because ForEach
            // blocks until all iterations complete.
            Logger.Info($"End get diagnostic status and generate alarmas on {statusCache.GetAllSigns().Count} signs.", nameof(GetDiagnostic));
        }

        /// <summary>
        /// Diagnoses each module of one sign and writes the outcome back onto the module:
        /// LogicalStatus, DiagnosticStatus and, on no answer, the message ids. Each module ends in
        /// a status send, unless an exception cuts its pass short. An exception in one module is
        /// logged and the loop moves on, so one bad module does not stop the others.
        /// </summary>
        private void GetDiagnosticSign(SignDTO sign)
        {
            foreach (ModuleMultiDTO module in sign.Modules)
            {
                // Logs the sign's total module count once per module, not once per sign.
                Logger.Debug($"SignId: {sign.SignId}. Modules count: {sign.Modules.Count}", nameof(GetDiagnosticSign));
                try
                {
                    // Starts each module at Normal. Only SwitchToNewStatusIfIsMoreSerious raises
                    // it, or the direct Warning assignment taken when the error status is
                    // negative.
                    WellKnownVariableMessageSignStatusType diagnosticStatus = WellKnownVariableMessageSignStatusType.Normal;
                    // Filled with brightness mode, brightness level, heating system and door state
                    // from the first GET. Those fields are only assigned when the short error
                    // status parses to a non-negative value.
                    T_Status status = new T_Status();
                    // Collects every alarm raised for this module. They are sent together as one
                    // snapshot near the end, and only if the list is not empty.
                    List<Alarm> alarms = new List<Alarm>();

                    /// PARAMETERS ERROR STATUS
                    List<string> listOIDs = new List<string>();
                    // The short error status must be in this first request. Its parse decides
                    // whether the module counts as answering, and its bits decide which follow-up
                    // tables are read.
                    listOIDs.Add(Mibs.strOID_shortErrorStatus);
                    // The four NumRows values give how many rows each sensor table has. They set
                    // the upper bound of the 1-based index loops that build the table OIDs for the
                    // second GET.
                    listOIDs.Add(Mibs.strOID_dmsClimateCtrlNumRows);
                    listOIDs.Add(Mibs.strOID_dmsTempSensorNumRows);
                    listOIDs.Add(Mibs.strOID_dmsLightSensorNumRows);
                    listOIDs.Add(Mibs.strOID_dmsHumiditySensorNumRows);
                    listOIDs.Add(Mibs.strOID_dmsStatDoorOpen);
                    listOIDs.Add(Mibs.strOID_dmsIllumControl);
                    listOIDs.Add(Mibs.strOID_dmsIllumManLevel);
                    listOIDs.Add(Mibs.strOID_dmsIllumBrightLevelStatus);
                    listOIDs.Add(Mibs.strOID_dmsControlMode);
                    listOIDs.Add(Mibs.strOID_dmsControllerErrorStatus);
                    listOIDs.Add(OIDLibrary.auxIOv2PortValue);   // backlight mode

                    Dictionary<string, string> dmsParametersOIDs = null;
                    bool CommError = false;
                    // First SNMP GET, using the sign's version and read community against this
                    // module's Uri. A null or empty dictionary in dmsParametersOIDs is treated
                    // below as the module not answering.
                    utils.GetOIDs(module.Uri, sign.SnmpVersion, sign.ReadCommunity, listOIDs, null, null, out dmsParametersOIDs, out CommError);

                    // Stays -1 only when the check below short-circuits before parsing.
                    // int.TryParse always assigns its out value, so a failed parse leaves 0
                    // instead.
                    int dmsParametersErrorStatus = -1;
                    // Each flag mirrors one bit of the short error status. A flag left false means
                    // the bit was clear or the status was never decoded.
                    bool error_commError = false;
                    bool error_attachedDeviceError = false;
                    bool error_lampError = false;
                    bool error_pixel = false;
                    bool error_lightSensor = false;
                    bool error_message = false;
                    bool error_temperature = false;
                    bool error_heat = false;
                    bool error_criticalTemperature = false;
                    bool error_drumSignRotorError = false;
                    bool error_door = false;
                    bool error_humidity = false;

                    //Nomes informatiu
                    int brightnessAutomatic = -1;
                    // Like every int.TryParse target in this method, a field whose text does not
                    // parse ends up 0, not -1. So -1 remains only for fields that are never
                    // parsed.
                    int maintenanceBrightnessLevel = -1;
                    int manualLevel = -1;
                    int dmsRgbBacklightMode = -1;
                    int controlMode = -1;
                    int dmsControllerErrorStatus = -1;
                    // A count of 0, whether from the initial value or from a failed parse, makes
                    // the matching table loop run zero times, so no row OIDs are requested for
                    // that table.
                    int dmsClimateCtrlStatus_Cnt = 0;
                    int dmsTempSensorStatus_Cnt = 0;
                    int dmsLightSensorStatus_Cnt = 0;
                    int dmsHumiditySensorErrorStatus_Cnt = 0;

                    // a module that doesn't answer is reported Unknown, as one that answers without its status
                    {
                        //PARAMETERS ERROR STATUS
                        if (dmsParametersOIDs != null && dmsParametersOIDs.Count > 0 && int.TryParse(dmsParametersOIDs[Mibs.strOID_shortErrorStatus], out dmsParametersErrorStatus))
                        {
                            // A negative short error status is a read the code does not decode. It
                            // takes the else branch, which sets Warning without raising alarms or
                            // reading any more OIDs.
                            if (dmsParametersErrorStatus >= 0)
                            {
                                // Bits are tested by mask. For example, 8256 (0b00100000_01000000)
                                // sets only bit 6 (light sensor) and bit 13 (door), so only those
                                // two flags become true. Bits 0, 2 and 8 are never looked at.
                                error_commError = (dmsParametersErrorStatus & 0b0010) > 0;
                                error_attachedDeviceError = (dmsParametersErrorStatus & 0b00001000) > 0;
                                error_lampError = (dmsParametersErrorStatus & 0b00010000) > 0;
                                error_pixel = (dmsParametersErrorStatus & 0b00100000) > 0;
                                error_lightSensor = (dmsParametersErrorStatus & 0b01000000) > 0;
                                error_message = (dmsParametersErrorStatus & 0b10000000) > 0;
                                error_temperature = (dmsParametersErrorStatus & 0b00000010_00000000) > 0;
                                error_heat = (dmsParametersErrorStatus & 0b00000100_00000000) > 0;
                                error_criticalTemperature = (dmsParametersErrorStatus & 0b00001000_00000000) > 0;
                                error_drumSignRotorError = (dmsParametersErrorStatus & 0b00010000_00000000) > 0;
                                error_door = (dmsParametersErrorStatus & 0b00100000_00000000) > 0;
                                error_humidity = (dmsParametersErrorStatus & 0b01000000_00000000) > 0;

                                // All these lookups use the dictionary indexer, which throws
                                // KeyNotFoundException for a key that is absent. The outer catch
                                // would then log the error, and this module's status would not be
                                // sent in this pass.
                                int.TryParse(dmsParametersOIDs[Mibs.strOID_dmsIllumControl], out brightnessAutomatic);              // brightnessAutomatic
                                int.TryParse(dmsParametersOIDs[Mibs.strOID_dmsIllumManLevel], out manualLevel);                      // manualLevel
                                int.TryParse(dmsParametersOIDs[Mibs.strOID_dmsIllumBrightLevelStatus], out maintenanceBrightnessLevel);       // maintenanceBrightnessLevel
                                int.TryParse(dmsParametersOIDs[OIDLibrary.auxIOv2PortValue], out dmsRgbBacklightMode);           // for self test, if backlight mode is 12--> is on--> show heatingSystem=1
                                // Only the L2 value counts as automatic, and then the reported
                                // brightness comes from the bright-level status. Any other value,
                                // including 0 from a failed parse, is reported as manual with the
                                // manual level.
                                if (brightnessAutomatic == (int)Enumerates.enumBrightnessAutomatic.L2)
                                {
                                    status.brightnessAutoMode = ((int)Enumerates.enumBrightnessAutoMode.Automatico).ToString();
                                    status.brightness = maintenanceBrightnessLevel.ToString();
                                }
                                else
                                {
                                    status.brightnessAutoMode = ((int)Enumerates.enumBrightnessAutoMode.Manual).ToString();
                                    status.brightness = manualLevel.ToString();
                                }

                                // Heating is reported ON only for an exact match with the standby
                                // member of the backlight enum. Every other value, including an
                                // unparsed 0, gives OFF.
                                if (dmsRgbBacklightMode == (int)Enumerates.enumRgbBacklightMode.standby)                    // for self test, if backlight mode is 12--> is on--> show heatingSystem=1
                                {
                                    status.heatingSystem = ((int)Enumerates.enumHeatingSystem.ON).ToString();
                                }
                                else
                                {
                                    status.heatingSystem = ((int)Enumerates.enumHeatingSystem.OFF).ToString();
                                }

                                // Door state here comes from the summary error bit alone. The
                                // separate Door open alarm further down also requires the door OID
                                // itself to read "1".
                                if (error_door)
                                {
                                    status.doorStatus = Enumerates.enumDoorStatus.OPEN.ToString();
                                }
                                else
                                {
                                    status.doorStatus = Enumerates.enumDoorStatus.CLOSED.ToString();
                                }

                                int.TryParse(dmsParametersOIDs[Mibs.strOID_dmsControlMode], out controlMode);                                       // controlMode
                                int.TryParse(dmsParametersOIDs[Mibs.strOID_dmsControllerErrorStatus], out dmsControllerErrorStatus);
                                int.TryParse(dmsParametersOIDs[Mibs.strOID_dmsClimateCtrlNumRows], out dmsClimateCtrlStatus_Cnt);
                                int.TryParse(dmsParametersOIDs[Mibs.strOID_dmsTempSensorNumRows], out dmsTempSensorStatus_Cnt);
                                int.TryParse(dmsParametersOIDs[Mibs.strOID_dmsLightSensorNumRows], out dmsLightSensorStatus_Cnt);
                                int.TryParse(dmsParametersOIDs[Mibs.strOID_dmsHumiditySensorNumRows], out dmsHumiditySensorErrorStatus_Cnt);

                                // This method only ever clears this module flag; it never sets it.
                                // The flag stays raised across passes until a pass finds the
                                // current buffer no longer meets the condition below.
                                if (module.alarm_MessageWithHighPrioFromOtherSource)
                                {
                                    string msgOwner;
                                    string msg;
                                    int msgPrio;
                                    int msgBeacon;
                                    int msgPixelService;
                                    int msgCrc;
                                    // Reads the current-buffer message in slot 1 of the module,
                                    // returning its text, owner, run priority and other fields
                                    // through out parameters.
                                    dmsMessage.GetDmsMessageData(module.Uri, sign.SnmpVersion, sign.ReadCommunity, EnumDmsMessageMemoryType.currentBuffer, 1, out msg, out msgOwner, out msgPrio, out msgBeacon, out msgPixelService, out msgCrc);

                                    // All three checks must hold to keep the alarm: the owner
                                    // differs from the configured owner, the text is not empty,
                                    // and the priority is strictly above the configured priority.
                                    // For example, with a configured priority of 3, a foreign
                                    // message at 3 clears the flag, while one at 4 raises GEN003.
                                    if (msgOwner != ntcip1203Config.MessageOwner && msg != "" && msgPrio > ntcip1203Config.MessagePriority)
                                    {
                                        string sAlarm = $"Message With High Prio end-or From external Source MessageOwner: '{msgOwner}'; MessageRunPriority: {msgPrio}";
                                        Alarm alarm = NewAlarm(sign, module, "GEN003", sAlarm);
                                        alarms.Add(alarm);
                                        diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Expired);
                                    }
                                    else
                                    {
                                        module.alarm_MessageWithHighPrioFromOtherSource = false;
                                    }
                                }

                                // The four desired-message flags are only read here, never reset.
                                // Each one that is set adds its own GEN alarm and raises the level
                                // to at least Expired in every pass while it stays set.
                                if (module.alarm_DesiredMessageNotSet_Generic)
                                {
                                    string sAlarm = $"Desired Message not set";
                                    Alarm alarm = NewAlarm(sign, module, "GEN004", sAlarm);
                                    alarms.Add(alarm);
                                    diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Expired);
                                }

                                if (module.alarm_DesiredMessageNotSet_GraphicNotUploaded)
                                {
                                    string sAlarm = $"Desired Message not set. Graphic not uploaded";
                                    Alarm alarm = NewAlarm(sign, module, "GEN005", sAlarm);
                                    alarms.Add(alarm);
                                    diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Expired);
                                }

                                if (module.alarm_DesiredMessageNotSet_MessageNotDefined)
                                {
                                    string sAlarm = $"Desired Message not set. Message not defined";
                                    Alarm alarm = NewAlarm(sign, module, "GEN006", sAlarm);
                                    alarms.Add(alarm);
                                    diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Expired);
                                }

                                if (module.alarm_DesiredMessageNotSet_ActivationFailed)
                                {
                                    string sAlarm = $"Desired Message not set. Activation failed";
                                    Alarm alarm = NewAlarm(sign, module, "GEN007", sAlarm);
                                    alarms.Add(alarm);
                                    diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Expired);
                                }

                                // Builds the second GET from only the tables whose error bit is
                                // set. For example, with the temperature bit set and 2 sensors, it
                                // adds 5 OIDs per row, 10 in total, each being a table base OID
                                // followed by the 1-based row number.
                                List<string> listErrorOids = new List<string>();

                                //ERRORS PER TAULA
                                if (error_lightSensor && dmsLightSensorStatus_Cnt > 0)
                                {
                                    for (int i = 1; i <= dmsLightSensorStatus_Cnt; i++)
                                    {
                                        listErrorOids.Add(Mibs.strOID_dmsLightSensorStatus + i.ToString().Trim());
                                    }
                                }

                                // The normal and critical temperature bits share one table read,
                                // so either bit pulls in status, description, reading and both
                                // thresholds for every temperature row.
                                if ((error_temperature || error_criticalTemperature) && dmsTempSensorStatus_Cnt > 0)
                                {
                                    Logger.Debug($"SignId: {module.SignId} ModuleId {module.ModuleId} uri: {module.Uri}: TemperatureWarningIncluded", nameof(GetDiagnosticSign));
                                    for (int i = 1; i <= dmsTempSensorStatus_Cnt; i++)
                                    {
                                        listErrorOids.Add(Mibs.strOID_dmsTempSensorStatus + i.ToString().Trim());
                                        listErrorOids.Add(Mibs.strOID_dmsTempSensorDescription + i.ToString().Trim());
                                        listErrorOids.Add(Mibs.strOID_dmsTempSensorCurrentReading + i.ToString().Trim());

                                        listErrorOids.Add(Mibs.strOID_dmsTempSensorHighWarningTemperature + i.ToString().Trim());
                                        listErrorOids.Add(Mibs.strOID_dmsTempSensorHighCriticalTemperature + i.ToString().Trim());
                                    }
                                }

                                if (error_heat && dmsClimateCtrlStatus_Cnt > 0)
                                {
                                    for (int i = 1; i <= dmsClimateCtrlStatus_Cnt; i++)
                                    {
                                        listErrorOids.Add(Mibs.strOID_dmsClimateCtrlErrorStatus + i.ToString().Trim());
                                    }
                                }

                                if (error_humidity && dmsHumiditySensorErrorStatus_Cnt > 0)
                                {
                                    for (int i = 1; i <= dmsHumiditySensorErrorStatus_Cnt; i++)
                                    {
                                        listErrorOids.Add(Mibs.strOID_dmsHumiditySensorStatus + i.ToString().Trim());
                                    }
                                }

                                if (error_door)
                                {
                                    listErrorOids.Add(Mibs.strOID_dmsStatDoorOpen);
                                }

                                // Pixel diagnosis needs both failure row counts and the sign's
                                // maximum width and height to work out a failure ratio over the
                                // whole panel.
                                if (error_pixel)
                                {
                                    listErrorOids.Add(Mibs.strOID_dmsPixelFailureTestRows);
                                    listErrorOids.Add(Mibs.strOID_dmsPixelFailureMessageRows);
                                    listErrorOids.Add(Mibs.strOID_getSignMaxWidth);
                                    listErrorOids.Add(Mibs.strOID_getSignMaxHeight);
                                }

                                if (error_message)
                                {
                                    listErrorOids.Add(Mibs.strOID_dmsActivateMsgError);
                                }

                                //COMMERROR
                                if (error_commError)
                                {
                                    // A communications error bit is logged only. It adds no alarm
                                    // and does not change the diagnostic level.
                                    Logger.Info($"SignId: {module.SignId} CommunicationsError");
                                }

                                // Raises DIA017 but leaves the diagnostic level unchanged, unlike
                                // most other alarms in this method.
                                if (error_attachedDeviceError)
                                {
                                    string sAlarm = "Attached Device error: ";
                                    Alarm alarm = NewAlarm(sign, module, "DIA017", sAlarm);
                                    alarms.Add(alarm);
                                }

                                //LAMPERROR
                                if (error_lampError)
                                {
                                    // Like the communications and drum bits, a lamp error is
                                    // logged only, with no alarm and no level change.
                                    Logger.Info($"SignId: {module.SignId} LampError");
                                }

                                //DRUM ERROR
                                if (error_drumSignRotorError)
                                {
                                    Logger.Info($"SignId: {module.SignId} DrumSignRotorError");
                                }

                                // A failed parse leaves controlMode at 0, so an unanswered control
                                // mode raises GEN002 only if Local happens to be the member with
                                // value 0.
                                if (controlMode == (int)Enumerates.enumControlMode.Local)
                                {
                                    Alarm alarm = NewAlarm(sign, module, "GEN002", "Control Mode is Local");
                                    alarms.Add(alarm);
                                    diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Expired);
                                }

                                //Show parameters Error Status
                                if (dmsControllerErrorStatus > 0)
                                {
                                    // Each controller error flag is tested by its mask from
                                    // ControllerErrorFlags. Several can be set at once, and each
                                    // set flag adds its own segment to the description.
                                    bool otherError = (dmsControllerErrorStatus & (int)ControllerErrorFlags.otherControllerError) != 0;
                                    bool promError = (dmsControllerErrorStatus & (int)ControllerErrorFlags.PROMError) != 0;
                                    bool PPError = (dmsControllerErrorStatus & (int)ControllerErrorFlags.ProgramProcessorError) != 0;
                                    bool ramError = (dmsControllerErrorStatus & (int)ControllerErrorFlags.RAMError) != 0;
                                    bool controllerToDisplayError = (dmsControllerErrorStatus & (int)ControllerErrorFlags.ControllerToDisplayInterfaceError) != 0;

                                    string msg = "Controller error: ";
                                    if (otherError)
                                    {
                                        msg = msg + "Other Controller Error - ";
                                    }
                                    if (promError)
                                    {
                                        msg = msg + "PROM Error - ";
                                    }
                                    if (PPError)
                                    {
                                        msg = msg + "Program Processor Error - ";
                                    }
                                    if (ramError)
                                    {
                                        msg = msg + "RAM Error - ";
                                    }
                                    if (controllerToDisplayError)
                                    {
                                        msg = msg + "Controller to Display Interface - ";
                                    }

                                    // Removes the separator left after the last segment. For
                                    // example, PROM and RAM set gives "Controller error: PROM
                                    // Error - RAM Error". If only flags outside the five named
                                    // ones are set, the text stays as the bare prefix.
                                    if (msg.EndsWith(" - "))
                                    {
                                        msg = msg.Remove(msg.Length - 3);
                                    }

                                    Alarm alarm = NewAlarm(sign, module, "DIA015", msg);
                                    alarms.Add(alarm);
                                    diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Expired);
                                }
                                //Obtenir Informació OIDs en error
                                if (listErrorOids.Count > 0)
                                {
                                    // Second SNMP GET. It replaces dmsParametersOIDs, so every
                                    // lookup below reads the error-table answers, not the first
                                    // request's values.
                                    utils.GetOIDs(module.Uri, sign.SnmpVersion, sign.ReadCommunity, listErrorOids, null, null, out dmsParametersOIDs, out CommError);
                                    string auxString = "";
                                    string curOid = "";

                                    //LIGHT
                                    if (error_lightSensor && dmsLightSensorStatus_Cnt > 0)
                                    {
                                        // Each light sensor row whose status is not the Normal
                                        // value of the temperature sensor status enum raises its
                                        // own DIA007 at Warning, with the row number as the unit
                                        // parameter.
                                        for (int auxCntTemp = 1; auxCntTemp <= dmsLightSensorStatus_Cnt; auxCntTemp++)
                                        {
                                            curOid = Mibs.strOID_dmsLightSensorStatus + auxCntTemp.ToString();
                                            auxString = dmsParametersOIDs[curOid];
                                            if (!string.IsNullOrEmpty(auxString))
                                            {
                                                try
                                                {
                                                    // A status text that is not an integer makes
                                                    // int.Parse throw. The inner catch logs it at debug
                                                    // level and skips only that row.
                                                    if (int.Parse(auxString) != (int)Enumerates.enumTempSensorStatus.Normal)
                                                    {
                                                        Alarm alarm = NewAlarm(sign, module, "DIA007", "Light sensor warning", "Light sensor unit", auxCntTemp.ToString());
                                                        alarms.Add(alarm);
                                                        diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Warning);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Debug($"###ERROR: SignId: {sign.SignId} dmsLightSensorStatus: {ex.Message}-{ex.InnerException}", nameof(GetDiagnosticSign));
                                                }
                                            }
                                        }
                                    }

                                    //DOOR
                                    if (error_door)
                                    {
                                        curOid = Mibs.strOID_dmsStatDoorOpen;
                                        auxString = dmsParametersOIDs[curOid];
                                        if (!string.IsNullOrEmpty(auxString))
                                        {
                                            // Only the exact text "1" counts as open. Any other
                                            // non-empty value raises no alarm, even though the
                                            // summary door bit was set.
                                            if (auxString == "1")
                                            {
                                                Alarm alarm = NewAlarm(sign, module, "GEN001", "Door open");
                                                alarms.Add(alarm);
                                                diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Warning);
                                            }
                                        }
                                    }

                                    //HUMIDITY
                                    if (error_humidity && dmsHumiditySensorErrorStatus_Cnt > 0)
                                    {
                                        // Each humidity row is compared with the Normal value of
                                        // the temperature sensor status enum. Any other number
                                        // raises one DIA012 per row.
                                        for (int auxCntTemp = 1; auxCntTemp <= dmsHumiditySensorErrorStatus_Cnt; auxCntTemp++)
                                        {
                                            curOid = Mibs.strOID_dmsHumiditySensorStatus + auxCntTemp.ToString();
                                            auxString = dmsParametersOIDs[curOid];
                                            if (!string.IsNullOrEmpty(auxString))
                                            {
                                                try
                                                {
                                                    if (int.Parse(auxString) != (int)Enumerates.enumTempSensorStatus.Normal)
                                                    {
                                                        Alarm alarm = NewAlarm(sign, module, "DIA012", "Humidity sensor warning", "Humidity sensor unit", auxCntTemp.ToString());
                                                        alarms.Add(alarm);
                                                        diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Warning);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Debug($"###ERROR: SignId: {sign.SignId} dmsHumiditySensorStatus: {ex.Message}-{ex.InnerException}", nameof(GetDiagnosticSign));
                                                }
                                            }
                                        }
                                    }

                                    //TEMP
                                    if ((error_temperature || error_criticalTemperature) && dmsTempSensorStatus_Cnt > 0)
                                    {
                                        for (int auxCntTemp = 1; auxCntTemp <= dmsTempSensorStatus_Cnt; auxCntTemp++)
                                        {
                                            // Builds the key for this row's descriptive text from
                                            // a fixed literal prefix rather than a Mibs constant.
                                            // The text found is only placed in the alarm
                                            // descriptions below.
                                            string curTempSensorIndex = "1.3.6.1.4.1.1206.4.2.3.9.7.36.1.2." + auxCntTemp.ToString();
                                            string curTempSensorStatusDescr = dmsParametersOIDs[curTempSensorIndex];
                                            string curTempSensorStatusOid = Mibs.strOID_dmsTempSensorStatus + auxCntTemp.ToString();
                                            string curTempSensorStatus = dmsParametersOIDs[curTempSensorStatusOid];
                                            string curCurrentTempOid = Mibs.strOID_dmsTempSensorCurrentReading + auxCntTemp.ToString();
                                            string curCurrentTemp = dmsParametersOIDs[curCurrentTempOid];
                                            string curHighCriticalSettingOid = Mibs.strOID_dmsTempSensorHighCriticalTemperature + auxCntTemp.ToString();
                                            string curHighCriticalSetting = dmsParametersOIDs[curHighCriticalSettingOid];
                                            string curHighWarningSettingOid = Mibs.strOID_dmsTempSensorHighWarningTemperature + auxCntTemp.ToString();
                                            string curHighWarningSetting = dmsParametersOIDs[curHighWarningSettingOid];

                                            /// WARNING
                                            if (!string.IsNullOrEmpty(curTempSensorStatus))
                                            {
                                                try
                                                {
                                                    if (int.Parse(curTempSensorStatus) != (int)Enumerates.enumTempSensorStatus.Normal)
                                                    {
                                                        string temperatureSensorDescr = $"Temperature sensor {curTempSensorStatusDescr} in error status";
                                                        Alarm alarm = NewAlarm(sign, module, "DIA008", temperatureSensorDescr, "Temperature sensor unit", auxCntTemp.ToString());
                                                        alarms.Add(alarm);
                                                        diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Warning);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Debug($"###ERROR: SignId: {sign.SignId} dmsTempSensorStatus: {ex.Message}-{ex.InnerException}", nameof(GetDiagnosticSign));
                                                }
                                            }

                                            /// HigWarningTemp
                                            if (!string.IsNullOrEmpty(curCurrentTemp) && !string.IsNullOrEmpty(curHighWarningSetting))
                                            {
                                                try
                                                {
                                                    int curCurrentTempInt = int.Parse(curCurrentTemp);
                                                    int curHighWarningSettingInt = int.Parse(curHighWarningSetting);
                                                    // Comparison is inclusive. For example, a reading of
                                                    // 60 against a warning setting of 60 alarms, while
                                                    // 59 does not.
                                                    if (curCurrentTempInt >= curHighWarningSettingInt)
                                                    {
                                                        string temperatureSensorDescr = $"Temperature sensor {curTempSensorStatusDescr} High Temperature Warning {curCurrentTempInt} >= {curHighWarningSettingInt}";
                                                        Alarm alarm = NewAlarm(sign, module, "DIA008", temperatureSensorDescr, "Temperature sensor unit", auxCntTemp.ToString());
                                                        alarms.Add(alarm);
                                                        diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Warning);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Debug($"###ERROR: SignId: {sign.SignId} dmsTempSensorHighWarningTemperature: {ex.Message}-{ex.InnerException}", nameof(GetDiagnosticSign));
                                                }
                                            }

                                            /// HighCriticalTemp
                                            if (!string.IsNullOrEmpty(curCurrentTemp) && !string.IsNullOrEmpty(curHighCriticalSetting))
                                            {
                                                try
                                                {
                                                    int curCurrentTempInt = int.Parse(curCurrentTemp);
                                                    int curHighCriticalSettingInt = int.Parse(curHighCriticalSetting);
                                                    // With a reading of 70, a warning setting of 60 and
                                                    // a critical setting of 65, both this check and the
                                                    // warning check fire, adding two DIA008 alarms for
                                                    // the same row.
                                                    if (curCurrentTempInt >= curHighCriticalSettingInt)
                                                    {
                                                        string temperatureSensorDescr = $"Temperature sensor {curTempSensorStatusDescr} High Temperature Critical {curCurrentTempInt} >= {curHighCriticalSettingInt}";
                                                        Alarm alarm = NewAlarm(sign, module, "DIA008", temperatureSensorDescr, "Temperature sensor unit", auxCntTemp.ToString());
                                                        alarms.Add(alarm);
                                                        diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Warning);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Debug($"###ERROR: SignId: {sign.SignId} dmsTempSensorHighCriticalTemperature: {ex.Message}-{ex.InnerException}", nameof(GetDiagnosticSign));
                                                }
                                            }

                                        }
                                    }

                                    //HEAT
                                    if (error_heat && dmsClimateCtrlStatus_Cnt > 0)
                                    {
                                        // Each climate control row whose error status differs from
                                        // the Normal value of the temperature sensor status enum
                                        // raises one DIA013 at Warning.
                                        for (int auxCntTemp = 1; auxCntTemp <= dmsClimateCtrlStatus_Cnt; auxCntTemp++)
                                        {
                                            curOid = Mibs.strOID_dmsClimateCtrlErrorStatus + auxCntTemp.ToString();
                                            auxString = dmsParametersOIDs[curOid];
                                            if (!string.IsNullOrEmpty(auxString))
                                            {
                                                try
                                                {
                                                    if (int.Parse(auxString) != (int)Enumerates.enumTempSensorStatus.Normal)
                                                    {
                                                        Alarm alarm = NewAlarm(sign, module, "DIA013", "Climate Ctrl error", "Climate Ctrl unit", auxCntTemp.ToString());
                                                        alarms.Add(alarm);
                                                        diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Warning);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Debug($"###ERROR: SignId: {sign.SignId} dmsClimateCtrlErrorStatus: {ex.Message}-{ex.InnerException}", nameof(GetDiagnosticSign));
                                                }
                                            }
                                        }
                                    }

                                    //PIXEL
                                    if (error_pixel)
                                    {
                                        //PixelErrorStatus
                                        try
                                        {
                                            // The two failure row counts are added together into
                                            // errors_power_cnt, while each is also kept separately
                                            // for the report text.
                                            int errors_power_cnt = 0;
                                            int errors_power_fail_rows = 0;
                                            int errors_power_fail_rowsShownInMessage = 0;
                                            int auxInt = 0;
                                            int dmsSignMaxWidth = -1;
                                            int dmsSignMaxHeight = -1;

                                            curOid = Mibs.strOID_dmsPixelFailureTestRows;
                                            auxString = dmsParametersOIDs[curOid];
                                            if (!string.IsNullOrEmpty(auxString))
                                            {
                                                // An unparsable count is logged and left out of the
                                                // total. The Warn log still runs, because
                                                // int.TryParse returning false is not an exception.
                                                if (int.TryParse(auxString, out auxInt))
                                                {
                                                    errors_power_cnt = errors_power_cnt + auxInt;
                                                    errors_power_fail_rows = auxInt;
                                                }
                                                else
                                                {
                                                    Logger.Warn($"SignId: {sign.SignId} Invalid dmsPixelFailureTestRows Value: {auxString}");
                                                }
                                            }

                                            curOid = Mibs.strOID_dmsPixelFailureMessageRows;
                                            auxString = dmsParametersOIDs[curOid];
                                            if (!string.IsNullOrEmpty(auxString))
                                            {
                                                auxInt = 0;
                                                if (int.TryParse(auxString, out auxInt))
                                                {
                                                    errors_power_cnt = errors_power_cnt + auxInt;
                                                    errors_power_fail_rowsShownInMessage = auxInt;
                                                }
                                                else
                                                {
                                                    Logger.Warn($"SignId: {sign.SignId}  Invalid dmsPixelFailureMessageRows Value: {auxString}");
                                                }
                                            }
                                            //WIDTH
                                            curOid = Mibs.strOID_getSignMaxWidth;
                                            auxString = dmsParametersOIDs[curOid];
                                            if (!string.IsNullOrEmpty(auxString))
                                            {
                                                auxInt = 0;
                                                if (!int.TryParse(auxString, out dmsSignMaxWidth))
                                                {
                                                    Logger.Warn($"SignId: {sign.SignId} Invalid SignMaxWidth Value: {auxString}");
                                                }
                                            }
                                            //HEIGTH
                                            curOid = Mibs.strOID_getSignMaxHeight;
                                            auxString = dmsParametersOIDs[curOid];
                                            if (!string.IsNullOrEmpty(auxString))
                                            {
                                                auxInt = 0;
                                                if (!int.TryParse(auxString, out dmsSignMaxHeight))
                                                {
                                                    Logger.Warn($"SignId: {sign.SignId} Invalid SignMaxHeight Value: {auxString}");
                                                }
                                            }


                                            // Width and height start at -1 and turn into 0 on a
                                            // failed parse. So the ratio is computed whenever both
                                            // values were at least looked up, and skipped only
                                            // when one of them was empty.
                                            if (dmsSignMaxWidth >= 0 && dmsSignMaxHeight >= 0)
                                            {
                                                // Divides in double over width times height. For
                                                // example, with 10 test failures and 2 message
                                                // failures on a 10x10 panel, auxFail = 12/100 =
                                                // 0.12.
                                                double auxFail = (double)errors_power_cnt / (double)(dmsSignMaxHeight * dmsSignMaxWidth);
                                                double auxFailIn = (double)errors_power_fail_rows / (double)(dmsSignMaxHeight * dmsSignMaxWidth);
                                                double auxFailOut = (double)errors_power_fail_rowsShownInMessage / (double)(dmsSignMaxHeight * dmsSignMaxWidth);

                                                string extraData = $"Pixels in panel: {dmsSignMaxHeight * dmsSignMaxWidth}. Pix. error: {errors_power_cnt}. On disp.message: {errors_power_fail_rows}. Out of disp.message: {errors_power_fail_rowsShownInMessage}. Pix.error: {auxFail.ToString("P")}. On disp.message: {auxFailIn.ToString("P")}. Out of disp.message: {auxFailOut.ToString("P")}";
                                                //Pixelerror
                                                if (auxFail * 100 >= 10d)
                                                {
                                                    Alarm alarm = NewAlarm(sign, module, "DIA002", "Pixel error. " + extraData, "Pixel failure percentage", auxFail.ToString("P"));
                                                    alarms.Add(alarm);
                                                    diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Warning);
                                                }
                                                else if (auxFail * 100 >= 8d)
                                                {
                                                    Alarm alarm = NewAlarm(sign, module, "DIA006", "Pixel major warning. " + extraData, "Pixel failure percentage", auxFail.ToString("P"));
                                                    alarms.Add(alarm);
                                                    diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Warning);
                                                }
                                                else
                                                {
                                                    Alarm alarm = NewAlarm(sign, module, "DIA016", "Pixel minor warning. " + extraData, "Pixel failure percentage", auxFail.ToString("P"));
                                                    alarms.Add(alarm);
                                                    diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Warning);
                                                }
                                            }

                                            Logger.Debug($"Pixel Error management ended: SignId: {sign.SignId}", nameof(GetDiagnosticSign));
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Error($"###ERROR Pixel Error management: SignId: {sign.SignId}: {ex.Message}-{ex.InnerException}", nameof(GetDiagnosticSign));
                                        }
                                    }

                                    //ACTIVATE MSG ERROR
                                    if (error_message)
                                    {
                                        curOid = Mibs.strOID_dmsActivateMsgError;
                                        auxString = dmsParametersOIDs[curOid];
                                        if (!string.IsNullOrEmpty(auxString))
                                        {
                                            try
                                            {
                                                string msgError = "";
                                                // Converts the numeric activation error code to the
                                                // name of the matching activateErrorCode member.
                                                // Unknown codes fall to other. For example, "8"
                                                // becomes syntaxMULTI.
                                                switch (auxString)
                                                {
                                                    case "1":
                                                        msgError = Enumerates.activateErrorCode.other.ToString();
                                                        break;
                                                    case "2":
                                                        msgError = Enumerates.activateErrorCode.none.ToString();
                                                        break;
                                                    case "3":
                                                        msgError = Enumerates.activateErrorCode.priority.ToString();
                                                        break;
                                                    case "4":
                                                        msgError = Enumerates.activateErrorCode.messageStatus.ToString();
                                                        break;
                                                    case "5":
                                                        msgError = Enumerates.activateErrorCode.messageMemoryType.ToString();
                                                        break;
                                                    case "6":
                                                        msgError = Enumerates.activateErrorCode.messageNumber.ToString();
                                                        break;
                                                    case "7":
                                                        msgError = Enumerates.activateErrorCode.messageCRC.ToString();
                                                        break;
                                                    case "8":
                                                        msgError = Enumerates.activateErrorCode.syntaxMULTI.ToString();
                                                        break;
                                                    case "9":
                                                        msgError = Enumerates.activateErrorCode.localMode.ToString();
                                                        break;
                                                    case "10":
                                                        msgError = Enumerates.activateErrorCode.centralMode.ToString();
                                                        break;
                                                    case "11":
                                                        msgError = Enumerates.activateErrorCode.centralOverrideMode.ToString();
                                                        break;
                                                    default:
                                                        msgError = Enumerates.activateErrorCode.other.ToString();
                                                        break;
                                                }
                                                // DIA014 is raised for any non-empty activation
                                                // error value, including the code mapped to none.
                                                Alarm alarm = NewAlarm(sign, module, "DIA014", "Message Error", "Error", msgError);
                                                alarms.Add(alarm);
                                                diagnosticStatus = SwitchToNewStatusIfIsMoreSerious(diagnosticStatus, WellKnownVariableMessageSignStatusType.Warning);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Debug($"###ERROR: SignId: {sign.SignId} dmsActivateMsgError: {ex.Message}-{ex.InnerException}", nameof(GetDiagnosticSign));
                                            }
                                        }
                                    }
                                }

                                // All of this module's alarms go out as one snapshot for the
                                // sign's Uid on the configured alarm queue. Alarms from several
                                // modules of one sign therefore arrive as separate snapshots for
                                // the same asset.
                                if (alarms.Count > 0)
                                {
                                    AssetAlarms assetAlarm = new AssetAlarms();
                                    assetAlarm.Alarms = alarms.ToArray();
                                    assetAlarm.AssetUid = sign.Uid;
                                    alarmManagerClient.SendSnapshots(assetAlarm, taskDiagnosticConfig.AlarmQueue);
                                }
                            }
                            else
                            {
                                // A negative status skips all alarm logic and sets Warning
                                // directly, overriding the Normal start value.
                                diagnosticStatus = WellKnownVariableMessageSignStatusType.Warning;
                            }

                            // Runs for both the decoded and the negative status cases. Any answer
                            // with a parsable short error status marks the module Activated.
                            module.LogicalStatus = (int)Enumerates.enumLogicalStatus.Activated;
                            module.DiagnosticStatus = (int)diagnosticStatus;
                            Logger.Debug($"LogicStatus: SignId: {sign.SignId}. - DiagnoStatus: {diagnosticStatus.ToString("g")} - Number of alarms: {alarms.Count} - shortErrorStatus: {dmsParametersErrorStatus}", nameof(GetDiagnosticSign));
                        }
                        else
                        {
                            // No answer, or an unparsable short error status, marks the module
                            // Received and Unknown. It also sets the module and sign message ids
                            // to -1.
                            module.LogicalStatus = (int)Enumerates.enumLogicalStatus.Received;
                            module.DiagnosticStatus = (int)WellKnownVariableMessageSignStatusType.Unknown;
                            module.Messageid = -1;
                            sign.CurrentMessageId = -1;
                            sign.DesideredMessageId = -1;
                            // The displayed text is cleared only if the last confirmed activation
                            // is older than 15 minutes. For example, a confirmation at 10:00 keeps
                            // the text at a 10:14 failure and clears it at 10:16.
                            if (sign.LastConfirmedActivateMsg < DateTime.Now.AddMinutes(-15))
                            {
                                module.DisplayedStatus = "";
                            }
                        }
                        // Sends one status per module under the sign's Uid. A sign with several
                        // modules therefore publishes several statuses per pass, and the last
                        // module handled sends last.
                        SendDiagnosticStatus(sign, module.DiagnosticStatus);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"###ERROR SignId: {sign.SignId}: {ex.Message}-{ex.InnerException}", nameof(GetDiagnosticSign));
                }
            }
        }

        /// <summary>
        /// Wraps one status value in a collection and sends it on the diagnostic status queue. A
        /// failed send is logged as a warning and not retried.
        /// </summary>
        private void SendDiagnosticStatus(SignDTO sign, int signStatus)
        {
            // Fully qualified because the class it creates has the same name as this class.
            Braroro.Elvovia.TC.Libs.DataModels.DiagnosticStatus msg = new Braroro.Elvovia.TC.Libs.DataModels.DiagnosticStatus()
            {
                AssociatedAsset = sign.Uid,
                StatusTime = Clock.Now,
                LastUpdateTime = Clock.Now,
                Status = signStatus,
            };

            if (messageBroker.Send(taskDiagnosticConfig.DiagnosticStatusQueue, new DiagnosticStatusCollection(msg)))
            {
                Logger.Info($"SignId: {sign.SignId}. Sent status {((WellKnownVariableMessageSignStatusType)signStatus).ToString()}", nameof(SendDiagnosticStatus));
            }
            else
            {
                Logger.Warn($"SignId: {sign.SignId}. Status {((WellKnownVariableMessageSignStatusType)signStatus).ToString()} has not been sent", nameof(SendDiagnosticStatus));
            }
        }

        //--------------------------------------SWITCH_TO_NEW_STATUS_IF_IS_MORE_SERIOUS------------------
        private WellKnownVariableMessageSignStatusType SwitchToNewStatusIfIsMoreSerious(WellKnownVariableMessageSignStatusType curStatus, WellKnownVariableMessageSignStatusType desideredStatus)
        {
            WellKnownVariableMessageSignStatusType retStatus = curStatus;
            // Compares the enum's underlying numbers, so more serious means a larger numeric
            // value. Whether Warning or Expired wins when both occur depends on their order in the
            // enum, not on the order of the calls.
            if (curStatus < desideredStatus)
            {
                retStatus = desideredStatus;
            }
            return retStatus;
        }

        //-------------------------------------------------NEW_ALARM--------------------------------------
        private Alarm NewAlarm(SignDTO sign, ModuleMultiDTO module, string alarmcode, string alarmDescr, string paramKey = "", string paramValue = "")
        {
            Alarm alarm = new Alarm();
            alarm.AssociatedAsset = sign.Uid;
            alarm.Code = alarmcode;
            alarm.Description = alarmDescr;
            alarm.StartTime = Clock.Now;
            // The parameter is attached only when a key is given. Alarms built with the default
            // empty key carry only code and description.
            if (paramKey != null && paramKey != "")
            {
                alarm.AddOrUpdateParameter(paramKey, paramValue);
            }

            string auxMsgLog = alarmcode + " - " + alarmDescr;

            Logger.Debug($"New Alarm. SignId: {module.SignId}. Alarm added for {auxMsgLog}. Details: {paramKey}-{paramValue}", nameof(NewAlarm));
            return alarm;
        }
    }
}
