/*
 * Creates the matching agent and estimates backup size by summing disk_usage columns over the
 * domains that the dump parameters select. The column set follows the OnlyHosting, OnlyDatabase
 * and OnlyMail flags. The domain list is built either from all domains or from the selected
 * resellers, clients and domains, with duplicates removed. Errors during the estimate become
 * warnings, so the sum can come out low while the method still returns a value.
 */
using System;
using System.Collections.Generic;
using psadumpagent;
using psa9dumpagent;
using psadumpschema.PackageCollector;

namespace psa104dumpagent
{
    public class PsaDumpEnv : psa103dumpagent.PsaDumpEnv
    {
        public PsaDumpEnv(DumpParams _params)
            : base(_params)
        {
        }

        protected override PsaDumpagent getPsaDumpagent(psadumpschema.FileNameStructureCreator fsCreator)
        {
            return new PsaDumpAgent(this, fsCreator);
        }

        public override ulong CalculateBackupSize()
        {
            // Returns zero without any query when ConfigurationOnly is set.
            if (ConfigurationOnly)
            {
               return 0;
            }
            
            ulong backupSize = 0;
            try
            {
                List<string> diskUsageColumns = new List<string>();

                // Each column group is added only when no Only flag excludes it. Example: with
                // OnlyMail set, only mailboxes and maillists remain; with no flag set, all ten
                // columns are summed.
                if (!OnlyHosting && !OnlyDatabase)
                {
                    diskUsageColumns.Add("mailboxes");
                    diskUsageColumns.Add("maillists");
                }

                if (!OnlyHosting && !OnlyMail)
                {
                    diskUsageColumns.Add("mysql_dbases");
                    diskUsageColumns.Add("mssql_dbases");
                }
                if (!OnlyDatabase && !OnlyMail)
                {
                    diskUsageColumns.Add("httpdocs");
                    diskUsageColumns.Add("httpsdocs");
                    diskUsageColumns.Add("subdomains");
                    diskUsageColumns.Add("web_users");
                    diskUsageColumns.Add("anonftp");
                    diskUsageColumns.Add("webapps");
                }
                // The doubled braces survive this first Format as {0}, leaving a template that the
                // loop fills with each domain id. Example: columns a and b give SELECT a, b FROM
                // disk_usage WHERE dom_id = {0}.
                string sqlRequest = string.Format("SELECT {0} FROM disk_usage WHERE dom_id = {{0}}", string.Join(", ", diskUsageColumns.ToArray()));
                foreach (string domain in getDomainsListForBackupSizeCalculatioin())
                {
                    try
                    {
                        using (PSASQLRecordSet rs = db.query(string.Format(sqlRequest, PsaStructure.GetDomainId(domain))))
                        {
                            // A domain with no disk_usage row adds nothing. A column value that
                            // Convert.ToUInt64 rejects is warned about and skipped, while the
                            // other columns still count.
                            if (rs.next())
                            {
                                foreach (string columnName in diskUsageColumns)
                                {
                                    try
                                    {
                                        backupSize += Convert.ToUInt64(rs[columnName]);
                                    }
                                    catch (Exception ex)
                                    {
                                        addWarning(string.Format("Unable to parse content of psa.disk_usage.{0} for domain {1}", columnName, domain), ex.ToString());
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        addWarning(string.Format("Unable to get disk usage data for domain {0}", domain), ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                addWarning(string.Format("Unable to get disk usage data"), ex.ToString());
            }
            return backupSize;
        }

        /// <summary>
        /// Lists the domains whose disk usage is counted. DumpAll or admin info selection takes
        /// every domain. Otherwise it gathers, in this order, the domains of each selected reseller
        /// and its filtered clients, then those of each selected client, then the explicit domain
        /// names.
        /// </summary>
        private List<string> getDomainsListForBackupSizeCalculatioin()
        {
            List<string> result = new List<string>();
            if (Params.DumpAll || Params.m_dumpAdminInfo)
            {
                result.AddRange(PsaStructure.GetAllDomains());
            }
            else
            {
                if (Params.Resellers != null)
                {
                    List<string> resellers = new List<string>(Params.Resellers);
                    FilterReselers(resellers);
                    foreach (string resellerId in resellers)
                    {
                        result.AddRange(PsaStructure.GetDomains(resellerId));
                        List<string> clients = new List<string>(PsaStructure.GetClients(resellerId));
                        FilterClients(clients);
                        foreach (string cliendId in clients)
                        {
                            result.AddRange(PsaStructure.GetDomains(cliendId));
                        }
                    }
                }
                if (Params.Clients != null)
                {
                    List<string> clients = new List<string>(Params.Clients);
                    FilterClients(clients);
                    foreach (string cliendId in clients)
                    {
                        result.AddRange(PsaStructure.GetDomains(cliendId));
                    }
                }
                if (Params.Domains != null)
                {
                    result.AddRange(Params.Domains);
                }
                // Removes repeats while keeping first-seen order, so a domain reached both through
                // a reseller and through its client is summed once.
                List<string> filteredResult = new List<string>();
                foreach (string domain in result)
                {
                    if (!filteredResult.Contains(domain))
                    {
                        filteredResult.Add(domain);
                    }
                }
                result = filteredResult;
            }
            return result;
        }
    }
}
