/*
 * Keeps SignDTO records in memory, one per sign id, in a thread-safe dictionary. Callers choose
 * between replacing an entry and inserting it only when the id is new, then read one sign or all
 * of them.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    public class StatusCache : IStatusCache
    {
        private readonly ConcurrentDictionary<int, SignDTO> dictSigns = new ConcurrentDictionary<int, SignDTO>();

        public void AddOrUpdateSign(int signId, SignDTO sign)
        {
            if (dictSigns.ContainsKey(signId))
                dictSigns[signId] = sign;
            else
                dictSigns.TryAdd(signId, sign);
        }

        /// <summary>
        /// An existing entry wins: a second call with the same id leaves the first SignDTO in
        /// place.
        /// </summary>
        public void AddSignIfNotExist(int signId, SignDTO sign)
        {
            if (!dictSigns.ContainsKey(signId))
                dictSigns.TryAdd(signId, sign);
        }

        /// <summary>
        /// Uses the dictionary indexer, so an id never added throws KeyNotFoundException instead of
        /// returning null.
        /// </summary>
        public SignDTO GetSign(int signId)
        {
            return dictSigns[signId];
        }

        public ICollection<SignDTO> GetAllSigns()
        {
            return dictSigns.Values;
        }
    }
}
