/*
 * Extends the template dumper so that service plan and add-on templates carry their PHP settings,
 * and supplies the newer template checker.
 */
using System.Collections.Generic;
using psa9dumpagent.Dumpers;
using psadumpschema;
using psa9dumpagent;
using psa100dumpagent.Checkers;
using psa101dumpagent.Checkers;
using psa101dumpagent.Dumpers;

namespace psa104dumpagent.Dumpers
{
    public class TemplateDumper : psa101dumpagent.Dumpers.TemplateDumper
    {
        public TemplateDumper(Psa9DumpAgent dumpAgent)
            : base(dumpAgent)
        {
            
        }	

        protected override psa100dumpagent.Checkers.TemplateChecker createTemplateChecker()
        {
            return new psa101dumpagent.Checkers.TemplateChecker();
        }

        /// <summary>
        /// After the base fills references, a phpSettingsId entry in a service or add-on template
        /// is turned into a PhpSettings object and removed from templateItemsData. The caller's
        /// dictionary therefore no longer holds that entry. Other template types keep the entry
        /// untouched.
        /// </summary>
        protected override void fillObjectsByReferencesFromTemplate(psadumpschema.Template template, Dictionary<string, string> templateItemsData)
        {
            base.fillObjectsByReferencesFromTemplate(template, templateItemsData);

            if (template.type == TemplateType.service_template ||
                template.type == TemplateType.service_template_addon)
            {
                if (templateItemsData.ContainsKey(psa104dumpagent.Dumpers.PhpSettingsDumper.PHP_SETTING_ID))
                {
                    PhpSettingsDumper phpSettingsDumper = new PhpSettingsDumper(DumpAgent);
                    template.phpSettings = phpSettingsDumper.DumpSettings(templateItemsData[PhpSettingsDumper.PHP_SETTING_ID]);
                    templateItemsData.Remove(PhpSettingsDumper.PHP_SETTING_ID);
                }
            }
        }
    }
}
