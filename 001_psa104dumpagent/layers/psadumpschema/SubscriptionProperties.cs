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
            Dictionary<string, string> properties = new Dictionary<string, string>();
            using (PSASQLRecordSet rs = dumpAgent.DumpEnv.db.query("SELECT p.name, p.value FROM Subscriptions s INNER JOIN SubscriptionProperties p ON p.subscription_id = s.id WHERE s.object_id = @p0 AND s.object_type = @p1", objectId, objectType))
            {
                while (rs.next())
                {
                    properties[rs["name"]] = rs["value"];
                }
            }
            return properties;
        }
    }
}
