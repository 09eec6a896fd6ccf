/*
 * Names for values read from a sign. Four of the nine enums (enumBrightnessAutomatic,
 * enumControlMode, activateErrorCode and enumLogicalStatus) take their numbers from protocol
 * enums, so a value read from the sign can be cast to these names and back. The others hold plain
 * fixed numbers.
 */
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    /// <summary>
    /// Values that the diagnostic reads from the sign and reports.
    /// </summary>
    public static class Enumerates
    {
        /// <summary>
        /// L2 is the only name here, and it has the value of the photocell illumination control
        /// mode.
        /// </summary>
        public enum enumBrightnessAutomatic
        {
            L2 = EnumDmsIllumControlMode.photocell
        }

        public enum enumBrightnessAutoMode
        {
            Manual = 0,
            Automatico = 1
        }

        public enum enumRgbBacklightMode
        {
            standby = 12
        }

        public enum enumHeatingSystem
        {
            OFF = 0,
            ON = 1
        }

        public enum enumDoorStatus
        {
            /// <summary>
            /// With no explicit values, OPEN is 0 and CLOSED is 1.
            /// </summary>
            OPEN,
            CLOSED
        }

        public enum enumControlMode
        {
            Local = EnumDmsControlMode.local
        }

        /// <summary>
        /// NTCIP sensor status noError.
        /// </summary>
        public enum enumTempSensorStatus
        {
            Normal = 2
        }

        /// <summary>
        /// Each member has the same name and value as its EnumDmsActivateMsgError member, so a cast
        /// from the protocol value keeps the name. DiagnosticStatusTests relies on this when it
        /// expects "messageCRC" as the alarm parameter.
        /// </summary>
        public enum activateErrorCode
        {
            other = EnumDmsActivateMsgError.other,
            none = EnumDmsActivateMsgError.none,
            priority = EnumDmsActivateMsgError.priority,
            messageStatus = EnumDmsActivateMsgError.messageStatus,
            messageMemoryType = EnumDmsActivateMsgError.messageMemoryType,
            messageNumber = EnumDmsActivateMsgError.messageNumber,
            messageCRC = EnumDmsActivateMsgError.messageCRC,
            syntaxMULTI = EnumDmsActivateMsgError.syntaxMULTI,
            localMode = EnumDmsActivateMsgError.localMode,
            centralMode = EnumDmsActivateMsgError.centralMode,
            centralOverrideMode = EnumDmsActivateMsgError.centralOverrideMode
        }

        /// <summary>
        /// Only two of the module logic states have names here.
        /// </summary>
        public enum enumLogicalStatus
        {
            Received = moduleLogicStatus.VMS_NO_DATA,
            Activated = moduleLogicStatus.VMS_UP
        }
    }
}
