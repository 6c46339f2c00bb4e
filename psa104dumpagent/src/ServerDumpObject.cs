/*
 * Adds to the server dump the admin's permissions, the interface mode, and two server preferences:
 * the technical domain and whether commercial apps are shown. Each addition runs after the base
 * step it extends. They read either the clients table or the base class's serverParams dictionary,
 * looked up by the key constants declared here.
 */
using System;
using System.Collections.Generic;
using psadumpschema;
using psadumpagent;
using psa9dumpagent;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace psa104dumpagent
{
    public class ServerDumpObject : psa103dumpagent.ServerDumpObject
    {
        private const string MISC_CLASSIC_PANEL = "classic_panel";
        private const string MISC_SIMPLE_PANEL = "simple_panel";
        private const string MISC_SIMPLE_PANEL_LOCK = "simple_panel_lock";

        private const string MISC_SHOW_COMMERCIAL_APPS = "show_commercial_apps";

        private const string MISC_PREVIEW_ZONE_DOMAIN_ID = "preview_zone_domain_id";

        public ServerDumpObject(Psa9DumpAgent dumpAgent, Admin owner, Server server)
            : base(dumpAgent, owner, server)
        {
        }

        protected override void doServerDump()
        {
            base.doServerDump();
            dumpAdminPermissions();
        }

        /// <summary>
        /// Reads perm_id from the admin row in clients and turns it into permissions via the base
        /// getPermissions. With no admin row, an empty perm_id or no permissions found,
        /// Admin.limitsAndPermissions keeps whatever the base set. Otherwise it is replaced by a
        /// new object holding only these permissions.
        /// </summary>
        private void dumpAdminPermissions()
        {
            string adminPermissions = null;
            using (PSASQLRecordSet rs = Db.query("SELECT perm_id from clients where type = 'admin'"))
            {
                if (!rs.next())
                {
                    return;
                }
                adminPermissions = rs["perm_id"];
            }
            List<psadumpschema.Permission> permissions = new List<psadumpschema.Permission>();
            if (!string.IsNullOrEmpty(adminPermissions))
            {
                permissions.AddRange(getPermissions(adminPermissions));
            }
            if (permissions.Count > 0)
            {
                Admin.limitsAndPermissions = new AdminLimitsAndPermissions();
                Admin.limitsAndPermissions.permission = permissions;
            }
        }

        /// <summary>
        /// In power-user mode the lock flag wins: simple_panel_lock "true" gives SimpleLocked,
        /// otherwise simple_panel "true" gives Simple, otherwise uiMode stays null. Outside
        /// power-user mode, classic_panel "true" gives Advanced and anything else gives PowerUser.
        /// Values compare exactly against "true", so "True" or "1" don't count. The result always
        /// overwrites Server.interfacePreferences.uiMode, null included.
        /// </summary>
        protected override void dumpInterfacePreferences()
        {
            base.dumpInterfacePreferences();
            psadumpschema.Types.UiModeEntity uiMode = null;
            if (isPowerUserMode())
            {
                if (serverParams.ContainsKey(MISC_SIMPLE_PANEL_LOCK) && serverParams[MISC_SIMPLE_PANEL_LOCK] == "true")
                {
                    uiMode = new psadumpschema.Types.UiModeEntity(psadumpschema.Types.UiModeType.SimpleLocked);
                }
                else if (serverParams.ContainsKey(MISC_SIMPLE_PANEL) && serverParams[MISC_SIMPLE_PANEL] == "true")
                {
                    uiMode = new psadumpschema.Types.UiModeEntity(psadumpschema.Types.UiModeType.Simple);
                }
            }
            else
            {
                if (serverParams.ContainsKey(MISC_CLASSIC_PANEL) && serverParams[MISC_CLASSIC_PANEL] == "true")
                {
                    uiMode = new psadumpschema.Types.UiModeEntity(psadumpschema.Types.UiModeType.Advanced);
                }
                else
                {
                    uiMode = new psadumpschema.Types.UiModeEntity(psadumpschema.Types.UiModeType.PowerUser);
                }
            }
            Server.interfacePreferences.uiMode = uiMode;
        }

        protected override psadumpschema.ServerPreferences dumpServerPreferences()
        {
            psadumpschema.ServerPreferences serverPrefs = base.dumpServerPreferences();
            dumpTechnicalDomain(serverPrefs);
            dumpShowCommercialApps(serverPrefs);
            return serverPrefs;
        }
        
        /// <summary>
        /// The stored value is a domain id mapped to its domain name, and technicalDomain is set
        /// only when that name is non-empty.
        /// </summary>
        private void dumpTechnicalDomain(psadumpschema.ServerPreferences serverPrefs)
        {
            if (!serverParams.ContainsKey(MISC_PREVIEW_ZONE_DOMAIN_ID))
            {
                return;
            }

            string technicalDomain = PsaStructure.GetDomainFromId(serverParams[MISC_PREVIEW_ZONE_DOMAIN_ID]);
            if (!string.IsNullOrEmpty(technicalDomain))
            {
                serverPrefs.technicalDomain = technicalDomain;
            }
        }

        /// <summary>
        /// If constructing the CBoolean from the stored value throws, the exception goes to
        /// ignoreException and showCommercialApps stays as the base left it.
        /// </summary>
        private void dumpShowCommercialApps(psadumpschema.ServerPreferences serverPrefs)
        {
            if (!serverParams.ContainsKey(MISC_SHOW_COMMERCIAL_APPS))
            {
                return;
            }
            try
            {
                serverPrefs.showCommercialApps = new psadumpschema.Types.CBoolean(serverParams[MISC_SHOW_COMMERCIAL_APPS]);
            }
            catch (Exception ex)
            {
                DumpEnv.ignoreException(ex);
            }
        }
    }
}
