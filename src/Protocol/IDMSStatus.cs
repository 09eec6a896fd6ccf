/*
 * Two diagnostic reads per module, each returning its result object plus a separate timeout flag;
 * GetDmsShortErrorStatus returns the DMSShortErrorStatus type that IDmsModuleDiagnosticStatus
 * exposes.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    public interface IDMSStatus
    {
        DmsModuleDiagnosticStatus GetDmsModuleDiagnosticStatus(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            out bool timeout);

        DMSShortErrorStatus GetDmsShortErrorStatus(
            string moduleUri,
            SnmpVersion snmpVersion,
            string readCommunity,
            out bool timeout);
    }
}
