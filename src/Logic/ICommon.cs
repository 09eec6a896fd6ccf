/*
 * GetTag takes input and tag by ref, so a call can reassign both.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic
{
    public interface ICommon
    {
        void GetTag(string strFind, ref string strInput, ref string strTag);
    }
}
