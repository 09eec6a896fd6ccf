/*
 * Exposes one settable DMSShortErrorStatus value for a module's diagnostics.
 */
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    public interface IDmsModuleDiagnosticStatus
    {
        DMSShortErrorStatus dmsShortErrorStatus { get; set; }
    }
}
