/*
 * Factory override whose only change is handing out the template dumper defined alongside it, so
 * template dumps pick up PHP settings handling.
 */
using psa9dumpagent.Dumpers;
using psa9dumpagent;

namespace psa104dumpagent.Dumpers
{
    public class DumpersFactory : psa103dumpagent.Dumpers.DumpersFactory
    {
        public DumpersFactory(Psa9DumpAgent dumpAgent)
            : base(dumpAgent)
        {
        }
        
        protected override psa9dumpagent.Dumpers.TemplateDumper createTemplateDumper()
        {
            return new psa104dumpagent.Dumpers.TemplateDumper(m_dumpAgent);
        }
    }
}
