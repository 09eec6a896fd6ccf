/*
 * Sign module type codes; the values are not contiguous: 1, 2, 10.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO
{
    public enum EnumSignModuleType {
        graphic = 1,  // 1
        limited = 2,        // 2
        text = 10        // 10
    }
}
