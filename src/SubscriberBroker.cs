/*
 * Stores objects under ids handed out from 1 upward, each with a count of how many times
 * PopDelegater may return it. All access to the table goes through one lock.
 */
using System.Collections.Generic;

namespace QuataVik
{
    class SubscriptionUnit
    {
        public int CallTimes { get; set; }
        public int packetId { get; set; }
        public object Delegater { get; set; }
    }

    public class Subscriber
    {
        private object _objLock = new object();
        private int _packetIdIncreasement = 0;
        Dictionary<int, SubscriptionUnit> _dictPacketIdToUnit = new Dictionary<int, SubscriptionUnit>();

        public int InsertDelegater(object delegater, int callTimes = 1)
        {
            // A null object gets -1 and uses up no id.
            if (delegater == null) return -1;
            SubscriptionUnit unit = new SubscriptionUnit
            {
                CallTimes = callTimes,
                packetId = 0,
                Delegater = delegater
            };

            int packetId = -1;
            lock (_objLock)
            {
                packetId = ++_packetIdIncreasement;
                unit.packetId = packetId;
                _dictPacketIdToUnit.Add(packetId, unit);
            }
            return packetId;
        }

        public object PopDelegater(int packetId)
        {
            object delegater = null;
            SubscriptionUnit unit = null;
            lock (_objLock)
            {
                if (_dictPacketIdToUnit.TryGetValue(packetId, out unit))
                {
                    // A positive count is spent one per take, and the entry is dropped at zero:
                    // with callTimes 2 the third call finds nothing and returns null. A negative
                    // count is never spent, so the entry stays until RemoveDelegater. A stored
                    // count of 0 returns null and is dropped.
                    if (unit.CallTimes > 0)
                    {
                        --unit.CallTimes;
                        delegater = unit.Delegater;
                    }
                    else if (unit.CallTimes < 0)
                    {
                        delegater = unit.Delegater;
                    }
                    else
                    {
                        delegater = null;
                    }

                    if (unit.CallTimes == 0)
                    {
                        _dictPacketIdToUnit.Remove(packetId);
                    }
                }
            }
            return delegater;
        }

        public void RemoveDelegater(int packetId)
        {
            lock (_objLock)
            {
                // Unknown ids are ignored.
                _dictPacketIdToUnit.Remove(packetId);
            }
        }
    }
}
