/*
 * Dumper base, dumper factory and template dumper of the psa9 layer. Dumper gives subclasses the
 * agent and its environment, and the factory hands its agent to each dumper it makes; later layers
 * override createTemplateDumper to return their own dumper. TemplateDumper reads each admin-owned
 * template in id order and collects its element/value rows into a dictionary.
 * fillObjectsByReferencesFromTemplate may then change that dictionary, and every pair left in it
 * is written as a template item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using psadumpagent;
using psadumpschema;

namespace psa9dumpagent.Dumpers
{
    public class Dumper
    {
        public Dumper(Psa9DumpAgent dumpAgent)
        {
            DumpAgent = dumpAgent;
        }

        public Psa9DumpAgent DumpAgent { get; }
        public DumpEnv DumpEnv { get { return DumpAgent.DumpEnv; } }
    }

    public class DumpersFactory
    {
        protected Psa9DumpAgent m_dumpAgent;

        public DumpersFactory(Psa9DumpAgent dumpAgent)
        {
            m_dumpAgent = dumpAgent;
        }

        protected internal virtual TemplateDumper createTemplateDumper()
        {
            return new TemplateDumper(m_dumpAgent);
        }
    }

    /// <summary>
    /// Dumps the admin's templates; the items that fillObjectsByReferencesFromTemplate leaves are
    /// written as plain template items.
    /// </summary>
    public class TemplateDumper : Dumper
    {
        public TemplateDumper(Psa9DumpAgent dumpAgent)
            : base(dumpAgent)
        {
        }

        public virtual List<Template> dump()
        {
            List<Template> templates = new List<Template>();
            // The join on clients with type 'admin' keeps only the admin's templates; ORDER BY
            // t.id fixes their order, so the template checker always warns on the later of two
            // duplicates.
            using (PSASQLRecordSet rs = DumpEnv.db.query("SELECT t.id, t.name, t.type FROM Templates t INNER JOIN clients c ON c.id = t.owner_id WHERE c.type = 'admin' ORDER BY t.id"))
            {
                while (rs.next())
                {
                    // If the type text names no TemplateType member, Enum.Parse throws; the
                    // exception leaves dump, and the agent calls this outside its per-domain
                    // catch.
                    Template template = new Template { name = rs["name"], type = (TemplateType)Enum.Parse(typeof(TemplateType), rs["type"]) };
                    Dictionary<string, string> templateItemsData = new Dictionary<string, string>();
                    using (PSASQLRecordSet items = DumpEnv.db.query("SELECT element, value FROM TmplData WHERE tmpl_id = @p0", rs["id"]))
                    {
                        while (items.next())
                        {
                            // Indexer assignment rather than Add: when an element appears in two
                            // rows, the last value read is kept and nothing throws.
                            templateItemsData[items["element"]] = items["value"];
                        }
                    }
                    // This must run before the items list is built, so that entries the override
                    // removes are not also written as plain items.
                    fillObjectsByReferencesFromTemplate(template, templateItemsData);
                    template.items = templateItemsData.Select(item => new TemplateItem { name = item.Key, value = item.Value }).ToList();
                    templates.Add(template);
                }
            }
            return templates;
        }

        /// <summary>
        /// Where a layer turns items that refer to other objects into those objects.
        /// </summary>
        protected virtual void fillObjectsByReferencesFromTemplate(Template template, Dictionary<string, string> templateItemsData)
        {
        }
    }
}
