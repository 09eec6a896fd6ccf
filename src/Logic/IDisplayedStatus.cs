/*
 * One parameterless void call; results leave only through side effects.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic
{
    public interface IDisplayedStatus
    {
        void GetDisplayedStatus();
    }
}
