/*
 * Adds to the domain dump a webdeploy scripting value, PHP settings read from a stored settings
 * id, and, in migration mode, the subscription's restricted roles and users. The base dump calls
 * the overridden hooks, and each hook runs the base step first and then fills the object that step
 * returned, or Domain. Roles and users collected here are appended to the Domain.Owner lists
 * rather than replacing them.
 */
using System;
using System.Collections.Generic;
using psadumpagent;
using psadumpschema;
using psadumpschema.PackageCollector;
using psa100dumpagent;
using psa9dumpagent;
using psa101dumpagent;
using psa104dumpagent.Dumpers;

namespace psa104dumpagent
{
    public class DomainDumpObject : psa103dumpagent.DomainDumpObject
    {
		public DomainDumpObject(Psa9DumpAgent dumpAgent, object owner, Domain domain) : base(dumpAgent, owner, domain)
        {
        }

        public DomainDumpObject(Psa9DumpAgent dumpAgent, object owner, Site site, Domain webspace) :
            base(dumpAgent, owner, site, webspace)
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException when the agent held by the base is not a
        /// PsaDumpAgent.
        /// </summary>
        public new PsaDumpAgent DumpAgent
        {
            get
            {
                return (PsaDumpAgent)base.DumpAgent;
            }
        }

        protected override psadumpschema.Scripting dumpScriptingFromRS(psadumpagent.PSASQLRecordSet rs, bool webuser, bool sbdOnSubFolder)
        {
			psadumpschema.Scripting scripting = base.dumpScriptingFromRS(rs, webuser, sbdOnSubFolder);
			// Reads webdeploy from the same row the base method read; the record set is not
			// advanced here.
			scripting.webdeploy = rs.getItemByName("webdeploy");
            return scripting;
        }

        protected override void dumpDomainExtra()
        {
            base.dumpDomainExtra();
            // Roles run before users inside one try, so a failure in dumpRestrictedRoles skips
            // dumpRestrictedUsers. Either failure goes to onError, and the rest of the domain dump
            // continues.
            if (DumpEnv.Params.MigrationMode)
            {
                try
                {
                    dumpRestrictedRoles();
                    dumpRestrictedUsers();
                }
                catch (Exception ex)
                {
                    DumpEnv.onError("Cannot backup restricted users and roles", ex);
                }
            }
            // With no webspace, PHP settings come from the subscription properties of this domain
            // id. If the phpSettingsId key is absent, Domain.phpSettings stays as the base set it;
            // DumpSettings can also set it to null when the stored settings are empty.
            if (m_webspace == null)
            {
                SubscriptionProperties sProps = new SubscriptionProperties(DumpAgent);
                IDictionary<string, string> domainParams = sProps.ByObjectId(this.Domain.id, "domain");
                if (domainParams.ContainsKey(PhpSettingsDumper.PHP_SETTING_ID))
                {
                    PhpSettingsDumper phpSettingsDumper = new PhpSettingsDumper(DumpAgent);
                    Domain.phpSettings = phpSettingsDumper.DumpSettings(domainParams[PhpSettingsDumper.PHP_SETTING_ID]);
                }
            }
        }

        protected override T dumpPhosting<T>()
        {
            T phosting = base.dumpPhosting<T>();
            // domainParams here is the base class member, not the local dictionary built in
            // dumpDomainExtra.
            if (domainParams.ContainsKey(PhpSettingsDumper.PHP_SETTING_ID))
            {
                PhpSettingsDumper phpSettingsDumper = new PhpSettingsDumper(DumpAgent);
                phosting.phpSettings = phpSettingsDumper.DumpSettings(domainParams[PhpSettingsDumper.PHP_SETTING_ID]);
            }
            return phosting;
        }
        
        /// <summary>
        /// Dumps each user whose role has this domain as subscriptionDomainId. A user whose dump
        /// throws is reported and left out while the loop goes on, so three users with the second
        /// failing give two appended users.
        /// </summary>
        private void dumpRestrictedUsers()
        {
            List<User> users = new List<User>();
            using (PSASQLRecordSet restrictedUsers = DumpEnv.db.query(string.Format("SELECT smb_users.login FROM smb_users INNER JOIN smb_roles ON smb_users.roleId = smb_roles.id WHERE smb_roles.subscriptionDomainId = {0}", Domain.id)))
            {
                while (restrictedUsers.next())
                {
                    try
                    {
                        User user = new User(restrictedUsers["login"]);
                        DumpAgent.createSmbUserDumpObject(Domain.Owner, user).dump();
                        users.Add(user);
                    }
                    catch (Exception exception)
                    {
                        DumpEnv.onError(string.Format("Cannot backup user '{0}'", restrictedUsers["login"]), exception);
                    }
                }
            }
            // When no user was dumped, Owner.Users is left as it was, possibly null.
            if (users.Count > 0)
            {
                if (Domain.Owner.Users == null)
                {
                    Domain.Owner.Users = users;
                }
                else
                {
                    Domain.Owner.Users.AddRange(users);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as dumpRestrictedUsers for the roles of this subscription,
        /// merging them into Domain.Owner.Roles.
        /// </summary>
        private void dumpRestrictedRoles()
        {
            List<Role> roles = new List<Role>();
            using (PSASQLRecordSet restrictedRoles = DumpEnv.db.query(string.Format("SELECT id, name FROM smb_roles WHERE subscriptionDomainId = {0}", Domain.id)))
            {
                while (restrictedRoles.next())
                {
                    try
                    {
                        Role role = new Role(restrictedRoles["id"], restrictedRoles["name"]);
                        DumpAgent.createSmbRoleDumpObject(Domain.Owner, role).dump();
                        roles.Add(role);
                    }
                    catch (Exception exception)
                    {
                        DumpEnv.onError(string.Format("Cannot backup role '{0}'", restrictedRoles["name"]), exception);
                    }
                }
            }
            if (roles.Count > 0)
            {
                if (Domain.Owner.Roles == null)
                {
                    Domain.Owner.Roles = roles;
                }
                else
                {
                    Domain.Owner.Roles.AddRange(roles);
                }
            }
        }
    }
}
