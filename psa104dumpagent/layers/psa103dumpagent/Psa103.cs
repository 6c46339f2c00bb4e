/*
 * Agent, environment and dump objects of the psa103 layer. The agent overrides the site factory,
 * so that sites found by the base dump flow use the psa102 site object, and it adds factories for
 * restricted users and roles. The other classes pass their arguments to their base classes
 * unchanged.
 */
using psadumpagent;
using psadumpschema;
using psa9dumpagent;
using psa100dumpagent;

namespace psa103dumpagent
{
    public abstract class Psa103DumpAgent : Psa9DumpAgent
    {
        protected Psa103DumpAgent(DumpEnv dumpEnv, FileNameStructureCreator fsCreator)
            : base(dumpEnv, fsCreator)
        {
        }

        /// <summary>
        /// Psa9DumpAgent.dumpDomain calls this for each site of a subscription, with that
        /// subscription as webspace and null for webspaceSiteApps.
        /// </summary>
        public override psa100dumpagent.SiteDumpObject CreateSiteDumpObject(
            Psa9DumpAgent dumpAgent,
            object owner, Site site, Domain webspace, SiteAppDumpObject webspaceSiteApps)
        {
            return new psa102dumpagent.SiteDumpObject(dumpAgent, owner, site, webspace, webspaceSiteApps);
        }

        /// <summary>
        /// The owner is handed on, but the SmbUserDumpObject constructor does not keep it; dump
        /// needs only the user's login.
        /// </summary>
        public virtual psa100dumpagent.SmbUserDumpObject createSmbUserDumpObject(IUsersOwner usersOwner, User user)
        {
            return new SmbUserDumpObject(this, usersOwner, user);
        }

        /// <summary>
        /// Resolves to the psa100 role object through the using directive, since this layer defines
        /// no role class of its own.
        /// </summary>
        public virtual SmbRoleDumpObject createSmbRoleDumpObject(IUsersOwner usersOwner, Role role)
        {
            return new SmbRoleDumpObject(this, usersOwner, role);
        }
    }

    public abstract class PsaDumpEnv : DumpEnv
    {
        protected PsaDumpEnv(DumpParams _params)
            : base(_params)
        {
        }
    }

    /// <summary>
    /// Its two constructors mirror those of PSADomainObject: one for a whole domain, and one for a
    /// site together with its webspace.
    /// </summary>
    public class DomainDumpObject : PSADomainObject
    {
        public DomainDumpObject(Psa9DumpAgent dumpAgent, object owner, Domain domain)
            : base(dumpAgent, owner, domain)
        {
        }

        public DomainDumpObject(Psa9DumpAgent dumpAgent, object owner, Site site, Domain webspace)
            : base(dumpAgent, owner, site, webspace)
        {
        }
    }

    public class ServerDumpObject : psa9dumpagent.ServerDumpObject
    {
        public ServerDumpObject(Psa9DumpAgent dumpAgent, Admin owner, Server server)
            : base(dumpAgent, owner, server)
        {
        }
    }

    public class SmbUserDumpObject : psa100dumpagent.SmbUserDumpObject
    {
        public SmbUserDumpObject(Psa9DumpAgent dumpAgent, object owner, User user)
            : base(dumpAgent, owner, user)
        {
        }
    }
}

namespace psa103dumpagent.Dumpers
{
    public class DumpersFactory : psa9dumpagent.Dumpers.DumpersFactory
    {
        public DumpersFactory(Psa9DumpAgent dumpAgent)
            : base(dumpAgent)
        {
        }
    }
}
