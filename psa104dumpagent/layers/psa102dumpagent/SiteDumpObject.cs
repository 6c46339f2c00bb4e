/*
 * The site dump object of this layer adds nothing: it passes every argument unchanged to the
 * psa100 site dump object.
 */
using psadumpschema;
using psa9dumpagent;
using psa100dumpagent;

namespace psa102dumpagent
{
    public class SiteDumpObject : psa100dumpagent.SiteDumpObject
    {
        public SiteDumpObject(Psa9DumpAgent dumpAgent, object owner, Site site, Domain webspace, SiteAppDumpObject webspaceSiteApps)
            : base(dumpAgent, owner, site, webspace, webspaceSiteApps)
        {
        }
    }
}
