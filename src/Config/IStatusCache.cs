/*
 * Store of SignDTO records keyed by sign id, with two insert rules; StatusCache backs it with a
 * ConcurrentDictionary.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    public interface IStatusCache
    {
        void AddOrUpdateSign(int signId, SignDTO sign);
        void AddSignIfNotExist(int signId, SignDTO sign);
        SignDTO GetSign(int signId);
        ICollection<SignDTO> GetAllSigns();
    }
}
