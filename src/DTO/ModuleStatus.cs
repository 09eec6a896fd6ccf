/*
 * Two int enums for a module: a diagnostic result and a logical state; logic values skip from 2 to
 * 5.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    public enum moduleDiagnoStatus
    {
        DIAGNO_FAILURE = 0,
        DIAGNO_PARTIAL_UP = 1,
        DIAGNO_OK = 2,
        DIAGNO_NO_DATA = 3
    }

    public enum moduleLogicStatus
    {
        VMS_DOWN = 0,
        VMS_NO_DATA = 1,
        VMS_UP = 2,
        VMS_UP_DELAY = 5
    }
}
