/*
 * Adds template checking to the template dump: the dumper gets the admin's templates from its base
 * class, then passes each one to a checker, which warns when a type and name pair repeats; the
 * psa101 checker adds nothing to the psa100 one.
 */
using System.Collections.Generic;
using psadumpschema;
using psa9dumpagent;

namespace psa101dumpagent.Checkers
{
    public class TemplateChecker : psa100dumpagent.Checkers.TemplateChecker
    {
    }
}

namespace psa101dumpagent.Dumpers
{
    /// <summary>
    /// Runs the template checker on each dumped template.
    /// </summary>
    public class TemplateDumper : psa9dumpagent.Dumpers.TemplateDumper
    {
        public TemplateDumper(Psa9DumpAgent dumpAgent)
            : base(dumpAgent)
        {
        }

        public override List<Template> dump()
        {
            List<Template> templates = base.dump();
            // A fresh checker for each call, so its set of seen pairs covers exactly this list: an
            // earlier dump's templates never count as duplicates.
            psa100dumpagent.Checkers.TemplateChecker checker = createTemplateChecker();
            foreach (Template template in templates)
            {
                checker.check(template, DumpEnv);
            }
            return templates;
        }

        /// <summary>
        /// A layer overrides this to put its own checker in place of the psa100 one.
        /// </summary>
        protected virtual psa100dumpagent.Checkers.TemplateChecker createTemplateChecker()
        {
            return new psa100dumpagent.Checkers.TemplateChecker();
        }
    }
}
