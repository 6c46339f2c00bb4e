using psadumpschema;

namespace psadumpagent
{
    /// <summary>
    /// The agent that writes a dump of one format version.
    /// </summary>
    public abstract class PsaDumpagent
    {
        protected PsaDumpagent(DumpEnv dumpEnv, FileNameStructureCreator fsCreator)
        {
            DumpEnv = dumpEnv;
            FsCreator = fsCreator;
        }

        public DumpEnv DumpEnv { get; }
        public FileNameStructureCreator FsCreator { get; }

        public abstract string getDumpVersion();

        public abstract void dump();
    }
}
