/*
 * Base domain dump of the psa9 layer. dump loads the domain's dom_param rows into domainParams,
 * then looks for a hosting row; it fills the physical hosting only when that row exists, and then
 * calls dumpDomainExtra. Layers override dumpPhosting, dumpScriptingFromRS and dumpDomainExtra,
 * and those overrides can read domainParams because it is set first.
 */
using System.Collections.Generic;
using psadumpagent;
using psadumpschema;

namespace psa9dumpagent
{
    /// <summary>
    /// Dumps a domain: its parameters, its hosting with scripting, then what a layer adds.
    /// </summary>
    public class PSADomainObject
    {
        protected Domain m_webspace;
        protected IDictionary<string, string> domainParams;

        public PSADomainObject(Psa9DumpAgent dumpAgent, object owner, Domain domain)
        {
            DumpAgent = dumpAgent;
            Domain = domain;
            // The as-cast sets Owner to null, rather than throwing, when owner does not implement
            // IUsersOwner.
            domain.Owner = owner as IUsersOwner;
        }

        /// <summary>
        /// The site itself becomes Domain, and the subscription it belongs to is kept apart as
        /// m_webspace.
        /// </summary>
        public PSADomainObject(Psa9DumpAgent dumpAgent, object owner, Site site, Domain webspace)
            : this(dumpAgent, owner, site)
        {
            m_webspace = webspace;
        }

        public Psa9DumpAgent DumpAgent { get; }
        public DumpEnv DumpEnv { get { return DumpAgent.DumpEnv; } }
        public PSADatabase Db { get { return DumpEnv.db; } }
        public Domain Domain { get; }

        public virtual void dump()
        {
            domainParams = Db.queryMap("SELECT param AS name, val AS value FROM dom_param WHERE dom_id = @p0", Domain.id);
            bool hosted;
            using (PSASQLRecordSet rs = Db.query("SELECT dom_id FROM hosting WHERE dom_id = @p0", Domain.id))
            {
                // A domain counts as hosted when the query returns at least one row.
                hosted = rs.next();
            }
            if (hosted)
            {
                Domain.phosting = dumpPhosting<Phosting>();
            }
            dumpDomainExtra();
        }

        /// <summary>
        /// Generic, so that a layer can ask for its own Phosting subtype; it reads the full hosting
        /// row again and builds the scripting from it, with webuser and sbdOnSubFolder both false.
        /// </summary>
        protected virtual T dumpPhosting<T>() where T : Phosting, new()
        {
            using (PSASQLRecordSet rs = Db.query("SELECT * FROM hosting WHERE dom_id = @p0", Domain.id))
            {
                rs.next();
                return new T { scripting = dumpScriptingFromRS(rs, false, false) };
            }
        }

        protected virtual Scripting dumpScriptingFromRS(PSASQLRecordSet rs, bool webuser, bool sbdOnSubFolder)
        {
            return new Scripting();
        }

        protected virtual void dumpDomainExtra()
        {
        }
    }
}
