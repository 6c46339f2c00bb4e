/*
 * After the base user dump, looks up the display name of the user's subscription domain by joining
 * smb_users to domains on subscriptionDomainId, and stores it as subscriptionName. When no row
 * matches, subscriptionName is left unchanged.
 */
using System;
using psa100dumpagent;
using psa9dumpagent;
using psadumpschema;
using psadumpagent;
using System.Data.SqlClient;
using psa103dumpagent;

namespace psa104dumpagent
{
    public class SmbUserDumpObject : psa103dumpagent.SmbUserDumpObject
    {
        public SmbUserDumpObject(Psa9DumpAgent dumpAgent, object owner, User user)
            : base(dumpAgent, owner, user)
        {

        }

        public override void dump()
        {
            base.dump();
            using (PSASQLRecordSet rs = DumpEnv.db.query(String.Format("SELECT displayName FROM smb_users INNER JOIN domains ON smb_users.subscriptionDomainId = domains.id WHERE smb_users.id = {0}", _user.id)))
            {
                if (rs.next())
                {
                    _user.subscriptionName = rs["displayName"];
                }
            }
        }
    }
}
