/*
 * Answers the dump's name lookups with parameterized queries through PSADatabase. A domain counts
 * as a subscription when its webspace_id is 0, and every value comes back as a string.
 */
using System.Collections.Generic;

namespace psadumpagent
{
    /// <summary>
    /// Looks up subscriptions (domains that are no site of another) and their owners by name.
    /// </summary>
    public class PsaStructure
    {
        private readonly PSADatabase db;

        public PsaStructure(PSADatabase db)
        {
            this.db = db;
        }

        /// <summary>
        /// Throws when there is no such domain.
        /// </summary>
        public string GetDomainId(string domainName)
        {
            // With no matching row, next() returns false and is ignored, and the indexer then
            // throws InvalidOperationException; that is how the documented failure happens.
            using (PSASQLRecordSet rs = db.query("SELECT id FROM domains WHERE name = @p0", domainName))
            {
                rs.next();
                return rs["id"];
            }
        }

        public string GetDomainFromId(string domainId)
        {
            using (PSASQLRecordSet rs = db.query("SELECT name FROM domains WHERE id = @p0", domainId))
            {
                return rs.next() ? rs["name"] : null;
            }
        }

        public List<string> GetAllDomains()
        {
            // Sites have a non-zero webspace_id, so only subscriptions are listed, in id order.
            return names("SELECT name FROM domains WHERE webspace_id = 0 ORDER BY id");
        }

        public List<string> GetDomains(string ownerLogin)
        {
            return names("SELECT d.name FROM domains d INNER JOIN clients c ON c.id = d.cl_id WHERE c.login = @p0 AND d.webspace_id = 0 ORDER BY d.id", ownerLogin);
        }

        public List<string> GetClients(string resellerLogin)
        {
            // The alias lets names() read the login, since it always reads the column "name"; only
            // direct children linked through parent_id are listed.
            return names("SELECT c.login AS name FROM clients c INNER JOIN clients r ON r.id = c.parent_id WHERE r.login = @p0 ORDER BY c.id", resellerLogin);
        }

        private List<string> names(string sql, params object[] values)
        {
            List<string> result = new List<string>();
            using (PSASQLRecordSet rs = db.query(sql, values))
            {
                while (rs.next())
                {
                    result.Add(rs["name"]);
                }
            }
            return result;
        }
    }
}
