/*
 * Site counterpart of the domain dumper at this level. It adds the parent domain name, the
 * webdeploy scripting value, and PHP settings taken from the settings id in domainParams.
 */
using System;
using psadumpschema;
using psadumpagent;
using psadumpschema.PackageCollector;
using psa9dumpagent;
using psa100dumpagent;
using psa104dumpagent.Dumpers;

namespace psa104dumpagent
{
    public class SiteDumpObject : psa102dumpagent.SiteDumpObject
    {
        public SiteDumpObject(Psa9DumpAgent dumpAgent, object owner, Site site, Domain webspace, SiteAppDumpObject webspaceSiteApps) : base(dumpAgent, owner, site, webspace, webspaceSiteApps)
        {
        }

        /// <summary>
        /// Finds the parent by matching domains.displayName against this site's name and
        /// self-joining on parentDomainId. Single quotes in the name are doubled for the SQL
        /// literal, so O'Neil is sent as O''Neil. A null parent or a query error leaves
        /// parentDomainName unset, and errors are passed to ignoreException.
        /// </summary>
        protected override void dumpDomainExtra()
        {
            base.dumpDomainExtra();
            string parentDomainName = null;
            PSASQLRecordSet rs = null;

            try
            {
                rs = Db.query(string.Format("SELECT d2.name AS parentDomainName, d2.displayName AS parentDomainDisplayName FROM domains d1 left join domains d2 on d1.parentDomainId = d2.id where d1.displayName = '{0}'",
                    (Domain.name ?? string.Empty).Replace("'", "''")));
                using (rs)
                {
                    rs.next();
                    parentDomainName = rs["parentDomainName"];
                    if (!string.IsNullOrEmpty(parentDomainName))
                    {
                        Domain.parentDomainName = parentDomainName;
                    }
                }
            }
            catch (Exception ex)
            {
                DumpEnv.ignoreException(ex);
                if (rs != null)
                {
                    rs.Dispose();
                }
            }
        }

        protected override psadumpschema.Scripting dumpScriptingFromRS(psadumpagent.PSASQLRecordSet rs, bool webuser, bool sbdOnSubFolder)
        {
			psadumpschema.Scripting scripting = base.dumpScriptingFromRS(rs, webuser, sbdOnSubFolder);
			// Reads webdeploy from the row the base method just read, as the domain dumper does.
			scripting.webdeploy = rs.getItemByName("webdeploy");
            return scripting;
        }

        protected override T dumpPhosting<T>()
        {
            T phosting = base.dumpPhosting<T>();
            // As in the domain dumper, a missing phpSettingsId key leaves phpSettings as the base
            // set it.
            if (domainParams.ContainsKey(PhpSettingsDumper.PHP_SETTING_ID))
            {
                PhpSettingsDumper phpSettingsDumper = new PhpSettingsDumper(DumpAgent);
                phosting.phpSettings = phpSettingsDumper.DumpSettings(domainParams[PhpSettingsDumper.PHP_SETTING_ID]);
            }
            return phosting;
        }
    }
}
