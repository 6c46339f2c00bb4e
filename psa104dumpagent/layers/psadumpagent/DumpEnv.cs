/*
 * Holds what a dump runs against: its parameters, a PSADatabase built from their connection
 * string, and a PsaStructure over that database. WriteDump gets the layer's agent from the
 * subclass and runs it; the agent then asks GetSelectedDomains which subscriptions to dump.
 * Warnings and Errors collect messages for the whole run through addWarning and onError, while
 * warning details and ignored exceptions go only to Trace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using psadumpschema;

namespace psadumpagent
{
    /// <summary>
    /// The dump's environment: its parameters, the panel database and the warnings and errors met.
    /// </summary>
    public abstract class DumpEnv
    {
        public readonly List<string> Warnings = new List<string>();
        public readonly List<string> Errors = new List<string>();

        protected DumpEnv(DumpParams _params)
        {
            Params = _params;
            db = new PSADatabase(_params.ConnectionString);
            // Built after db, because PsaStructure is given that database.
            PsaStructure = new PsaStructure(db);
        }

        public DumpParams Params { get; }
        public PSADatabase db { get; }
        public PsaStructure PsaStructure { get; }
        public bool ConfigurationOnly { get { return Params.ConfigurationOnly; } }
        public bool OnlyMail { get { return Params.OnlyMail; } }
        public bool OnlyHosting { get { return Params.OnlyHosting; } }
        public bool OnlyDatabase { get { return Params.OnlyDatabase; } }

        public abstract ulong CalculateBackupSize();

        protected abstract PsaDumpagent getPsaDumpagent(FileNameStructureCreator fsCreator);

        /// <summary>
        /// Writes the dump of the selected objects into the directory.
        /// </summary>
        public void WriteDump(string directory)
        {
            // Each call makes a new FileNameStructureCreator over the directory and a new agent
            // from the subclass.
            getPsaDumpagent(new FileNameStructureCreator(directory)).dump();
        }

        /// <summary>
        /// Every subscription for a full or admin dump; otherwise those of the selected resellers,
        /// their clients and the selected clients, and the named domains, each once.
        /// </summary>
        public List<string> GetSelectedDomains()
        {
            // A full or admin dump returns every domain, and the reseller, client and domain lists
            // in Params are then ignored.
            if (Params.DumpAll || Params.m_dumpAdminInfo)
            {
                return PsaStructure.GetAllDomains();
            }
            List<string> owners = new List<string>();
            if (Params.Resellers != null)
            {
                // The lists are copied, so that filtering does not change the lists in Params.
                List<string> resellers = new List<string>(Params.Resellers);
                FilterReselers(resellers);
                foreach (string reseller in resellers)
                {
                    owners.Add(reseller);
                    List<string> clients = PsaStructure.GetClients(reseller);
                    FilterClients(clients);
                    owners.AddRange(clients);
                }
            }
            if (Params.Clients != null)
            {
                List<string> clients = new List<string>(Params.Clients);
                FilterClients(clients);
                owners.AddRange(clients);
            }
            // Example: reseller r1 owns clients c1 and c2, Clients holds c1, and Domains holds
            // a.test, so owners is r1, c1, c2, c1. Distinct then removes the domains that c1 adds
            // a second time, and drops a.test as well if one of these owners already holds it. A
            // null Domains list counts as empty.
            return owners.SelectMany(PsaStructure.GetDomains).Concat(Params.Domains ?? new List<string>()).Distinct().ToList();
        }

        public void FilterReselers(List<string> resellers)
        {
            filterOwners(resellers, "reseller");
        }

        public void FilterClients(List<string> clients)
        {
            filterOwners(clients, "client");
        }

        // Drops each login that is not of the given type, with a warning.
        private void filterOwners(List<string> logins, string type)
        {
            // Runs one query per login; a login is kept only when a client row with that login and
            // type exists.
            logins.RemoveAll(login =>
            {
                using (PSASQLRecordSet rs = db.query("SELECT id FROM clients WHERE login = @p0 AND type = @p1", login, type))
                {
                    if (rs.next())
                    {
                        return false;
                    }
                }
                addWarning(string.Format("'{0}' is not a {1} and is skipped", login, type), null);
                return true;
            });
        }

        public void onError(string message, Exception ex)
        {
            // Keeps only the message and the exception's Message; the stack trace is not recorded.
            Errors.Add(message + ": " + ex.Message);
        }

        public void ignoreException(Exception ex)
        {
            // The exception goes only to Trace, and Warnings and Errors do not change.
            Trace.WriteLine(ex);
        }

        /// <summary>
        /// Only the message goes into Warnings; details go only to Trace.
        /// </summary>
        public void addWarning(string message, string details)
        {
            Warnings.Add(message);
            Trace.WriteLine(details);
        }
    }
}
