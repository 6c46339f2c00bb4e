using System.Collections.Generic;

namespace psadumpagent
{
    /// <summary>
    /// What the program that runs the agent selects: the objects to dump, the content filters and
    /// the panel database.
    /// </summary>
    public class DumpParams
    {
        public bool m_dumpAdminInfo;

        public string ConnectionString { get; set; }
        public bool DumpAll { get; set; }
        public List<string> Resellers { get; set; }
        public List<string> Clients { get; set; }
        public List<string> Domains { get; set; }
        public bool ConfigurationOnly { get; set; }
        public bool OnlyMail { get; set; }
        public bool OnlyHosting { get; set; }
        public bool OnlyDatabase { get; set; }
        public bool MigrationMode { get; set; }
        public bool ForConflicts { get; set; }
    }
}
