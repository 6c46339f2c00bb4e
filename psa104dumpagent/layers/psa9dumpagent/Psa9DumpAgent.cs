/*
 * Runs a whole dump of the psa9 layer and writes it out as XML. dump fills the server and the
 * admin, with the admin's templates, only when everything or admin info is selected. It then dumps
 * each selected domain under its owning client and each site of that domain. Each domain runs
 * under its own catch, so one failure is recorded in DumpEnv.Errors while the other domains go on.
 * Finally the Dump is serialized to the file named by FsCreator. The protected and abstract
 * factory methods let later layers supply their own server, domain, site and dumper objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using psadumpagent;
using psadumpschema;

namespace psa9dumpagent
{
    /// <summary>
    /// The dump flow: the server and its admin with the admin's templates when all or admin is
    /// selected, then each selected subscription and its sites under their owner, then the XML.
    /// </summary>
    public abstract class Psa9DumpAgent : PsaDumpagent
    {
        protected Psa9DumpAgent(DumpEnv dumpEnv, FileNameStructureCreator fsCreator)
            : base(dumpEnv, fsCreator)
        {
        }

        public override void dump()
        {
            Dump dump = new Dump { version = getDumpVersion() };
            // Without either flag, server and admin stay unset and no templates are read.
            if (DumpEnv.Params.DumpAll || DumpEnv.Params.m_dumpAdminInfo)
            {
                dump.server = new Server();
                dump.admin = new Admin();
                getServerDumpObject(dump.admin, dump.server).dump();
                dump.admin.templates = getDumpersFactory().createTemplateDumper().dump();
            }
            // One owner object per client login, so that all of its subscriptions share it.
            Dictionary<string, Client> owners = new Dictionary<string, Client>();
            foreach (string domainName in DumpEnv.GetSelectedDomains())
            {
                try
                {
                    // The owner and the domain are added to the dump before the domain object
                    // runs, so a domain that fails partway stays in the XML with whatever was
                    // filled by then.
                    dumpDomain(dump, owners, domainName);
                }
                catch (Exception ex)
                {
                    DumpEnv.onError(string.Format("Cannot backup domain '{0}'", domainName), ex);
                }
            }
            // File.Create replaces a file that already exists at that name.
            using (Stream stream = File.Create(FsCreator.getDumpFileName()))
            {
                new XmlSerializer(typeof(Dump)).Serialize(stream, dump);
            }
        }

        private void dumpDomain(Dump dump, Dictionary<string, Client> owners, string domainName)
        {
            Domain domain;
            Client owner;
            using (PSASQLRecordSet rs = DumpEnv.db.query("SELECT d.id, d.displayName, c.login FROM domains d INNER JOIN clients c ON c.id = d.cl_id WHERE d.name = @p0", domainName))
            {
                rs.next();
                domain = new Domain { id = rs["id"], name = domainName, displayName = rs["displayName"] };
                // Owners are shared by login: if two selected domains both belong to login c1, the
                // first creates the Client and adds it to dump.clients, and the second finds it in
                // owners and adds its domain to the same Client.
                if (!owners.TryGetValue(rs["login"], out owner))
                {
                    owner = owners[rs["login"]] = new Client { login = rs["login"] };
                    dump.clients.Add(owner);
                }
            }
            owner.domains.Add(domain);
            getPSADomainObject(owner, domain).dump();
            // Sites are the domains whose webspace_id is this subscription's id, in id order; an
            // exception from one site leaves this method, so the sites after it are not dumped.
            using (PSASQLRecordSet rs = DumpEnv.db.query("SELECT id, name, displayName FROM domains WHERE webspace_id = @p0 ORDER BY id", domain.id))
            {
                while (rs.next())
                {
                    Site site = new Site { id = rs["id"], name = rs["name"], displayName = rs["displayName"] };
                    domain.sites.Add(site);
                    CreateSiteDumpObject(this, owner, site, domain, null).dump();
                }
            }
        }

        protected virtual PSADomainObject getPSADomainObject(object owner, Domain domain)
        {
            return new PSADomainObject(this, owner, domain);
        }

        public abstract psa100dumpagent.SiteDumpObject CreateSiteDumpObject(
            Psa9DumpAgent dumpAgent,
            object owner, Site site, Domain webspace, psa100dumpagent.SiteAppDumpObject webspaceSiteApps);

        protected virtual ServerDumpObject getServerDumpObject(Admin admin, Server server)
        {
            return new ServerDumpObject(this, admin, server);
        }

        protected virtual Dumpers.DumpersFactory getDumpersFactory()
        {
            return new Dumpers.DumpersFactory(this);
        }
    }
}
