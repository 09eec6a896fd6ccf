/*
 * Module kinds numbered from 1: alpha, lcs, pict and lant.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    public enum CTEModuleType
    {
        alpha = 1,
        lcs = 2,
        pict = 3,
        lant = 4
    }
}
