using System.Collections.Generic;
using psadumpagent;
using psadumpschema;
using psa9dumpagent;

namespace psa100dumpagent
{
    /// <summary>
    /// Dumps a site of a subscription (its webspace).
    /// </summary>
    public class SiteDumpObject : PSADomainObject
    {
        public SiteDumpObject(Psa9DumpAgent dumpAgent, object owner, Site site, Domain webspace, SiteAppDumpObject webspaceSiteApps)
            : base(dumpAgent, owner, site, webspace)
        {
        }
    }

    /// <summary>
    /// The applications of a webspace's sites; they are not dumped here.
    /// </summary>
    public class SiteAppDumpObject
    {
    }

    /// <summary>
    /// Dumps a restricted user: finds it by login and sets its id; throws when there is none.
    /// </summary>
    public class SmbUserDumpObject
    {
        protected User _user;

        public SmbUserDumpObject(Psa9DumpAgent dumpAgent, object owner, User user)
        {
            DumpAgent = dumpAgent;
            _user = user;
        }

        public Psa9DumpAgent DumpAgent { get; }
        public DumpEnv DumpEnv { get { return DumpAgent.DumpEnv; } }

        public virtual void dump()
        {
            using (PSASQLRecordSet rs = DumpEnv.db.query("SELECT id FROM smb_users WHERE login = @p0", _user.login))
            {
                rs.next();
                _user.id = rs["id"];
            }
        }
    }

    /// <summary>
    /// Dumps a restricted role: whether it is built in; throws when there is no such role.
    /// </summary>
    public class SmbRoleDumpObject
    {
        protected Role _role;

        public SmbRoleDumpObject(Psa9DumpAgent dumpAgent, object owner, Role role)
        {
            DumpAgent = dumpAgent;
            _role = role;
        }

        public Psa9DumpAgent DumpAgent { get; }

        public virtual void dump()
        {
            using (PSASQLRecordSet rs = DumpAgent.DumpEnv.db.query("SELECT isBuiltIn FROM smb_roles WHERE id = @p0", _role.id))
            {
                rs.next();
                _role.isBuiltIn = rs["isBuiltIn"];
            }
        }
    }
}

namespace psa100dumpagent.Checkers
{
    /// <summary>
    /// Warns of a template whose name and type an earlier template already has.
    /// </summary>
    public class TemplateChecker
    {
        private readonly HashSet<string> seen = new HashSet<string>();

        public virtual void check(Template template, DumpEnv dumpEnv)
        {
            if (!seen.Add(template.type + "/" + template.name))
            {
                dumpEnv.addWarning(string.Format("There is more than one {0} named '{1}'", template.type, template.name), null);
            }
        }
    }
}
