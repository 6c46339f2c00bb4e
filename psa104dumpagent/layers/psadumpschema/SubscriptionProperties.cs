/*
 * Reads the name/value properties of the subscription bound to an object, given its id and type,
 * through the agent's database.
 */
using System.Collections.Generic;
using psadumpagent;

namespace psadumpschema.PackageCollector
{
    /// <summary>
    /// The properties of the subscription that an object (a domain, say) has.
    /// </summary>
    public class SubscriptionProperties
    {
        private readonly PsaDumpagent dumpAgent;

        public SubscriptionProperties(PsaDumpagent dumpAgent)
        {
            this.dumpAgent = dumpAgent;
        }

        public IDictionary<string, string> ByObjectId(string objectId, string objectType)
        {
            // No matching subscription gives an empty map; a repeated name keeps the last row's
            // value.
            return dumpAgent.DumpEnv.db.queryMap("SELECT p.name, p.value FROM Subscriptions s INNER JOIN SubscriptionProperties p ON p.subscription_id = s.id WHERE s.object_id = @p0 AND s.object_type = @p1", objectId, objectType);
        }
    }
}
