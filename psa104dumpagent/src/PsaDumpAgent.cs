/*
 * Agent for this schema level. It reports dump version "10.4" and plugs in the domain, site,
 * server, SMB user and dumpers-factory classes of this namespace through the base class's factory
 * methods. The base dump flow then builds these subclasses without other change.
 */
using psadumpschema;
using System.Xml.Serialization;
using psadumpagent;
using psadumpschema.PackageCollector;
using psa104dumpagent.Dumpers;
using psa9dumpagent;
using psa100dumpagent;

namespace psa104dumpagent
{
    public class PsaDumpAgent : psa103dumpagent.Psa103DumpAgent
    {
        public PsaDumpAgent(DumpEnv dumpEnv, FileNameStructureCreator fsCreator)
            : base(dumpEnv, fsCreator)
        {
        }

		public override string getDumpVersion()
		{
			return "10.4";
		}

        /// <summary>
        /// The domain object created here casts its agent back to PsaDumpAgent, which holds because
        /// this method passes itself.
        /// </summary>
        protected override psa9dumpagent.PSADomainObject getPSADomainObject(object owner, Domain domain)
        {
            return new DomainDumpObject(this, owner, domain);
        }

        public override psa100dumpagent.SiteDumpObject CreateSiteDumpObject(
            Psa9DumpAgent dumpAgent,
            object owner, Site site, Domain webspace, SiteAppDumpObject webspaceSiteApps)
        {
            return new SiteDumpObject(dumpAgent, owner, site, webspace, webspaceSiteApps);
        }

        protected override psa9dumpagent.ServerDumpObject getServerDumpObject(Admin admin, Server server)
        {
            return new ServerDumpObject(this, admin, server);
        }

        public override psa100dumpagent.SmbUserDumpObject createSmbUserDumpObject(IUsersOwner usersOwner, User user)
        {
            return new SmbUserDumpObject(this, usersOwner, user);
        }

        protected override psa9dumpagent.Dumpers.DumpersFactory getDumpersFactory()
        {
            return new psa104dumpagent.Dumpers.DumpersFactory(this);
        }
    }
}
