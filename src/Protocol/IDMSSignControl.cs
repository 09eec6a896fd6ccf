/*
 * Sign control over SNMP: reading the control mode, and setting heating, illumination mode and
 * manual level. Each setter needs both communities and reports a timeout.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    /// <summary>
    /// GetDmsControlMode has no timeout output; its enum includes unknown = -1 alongside local,
    /// central and centralOverride.
    /// </summary>
    public interface IDMSSignControl
    {
        /// <summary>
        /// Get Control Mode
        /// </summary>
        EnumDmsControlMode GetDmsControlMode(string moduleUri, SnmpVersion snmpVersion, string readCommunity);
        
        /// <summary>
        /// Returns bool and a separate timeout, while both illumination setters return void and
        /// leave only the timeout.
        /// </summary>
        bool SetHeatingSystem(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            string writeCommunity,
            bool heatingOn,
            out bool timeout);

        /// <summary>
        /// mode is an EnumDmsIllumControlMode value, e.g. manualDirect is 5.
        /// </summary>
        void SetIllumControl(
            string moduleUri,
            SnmpVersion snmpVersion,
            string snmpReadCommunity,
            string snmpWriteCommunity,
            EnumDmsIllumControlMode mode,
            out bool timeout);

        void SetIllumManLevel(
            string moduleUri,
            SnmpVersion snmpVersion,
            string snmpReadCommunity,
            string snmpWriteCommunity,
            int manLevel,
            out bool timeout);
    }
}
