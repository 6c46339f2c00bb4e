/*
 * Reads one PHP settings record by id into a PhpSettings object: a notice text joined from Notes,
 * and the name and value pairs from PhpSettingsParameters. Callers pass the id as text taken from
 * property dictionaries, so the string overload converts it first.
 */
using System;
using System.Collections.Generic;
using psa9dumpagent.Dumpers;
using psadumpschema;
using psa9dumpagent;
using psadumpagent;

namespace psa104dumpagent.Dumpers
{
    public class PhpSettingsDumper : Dumper
    {
        public const string PHP_SETTING_ID = "phpSettingsId";

        public PhpSettingsDumper(Psa9DumpAgent dumpAgent) :
            base(dumpAgent)
        { }

        /// <summary>
        /// Convert.ToUInt64 returns 0 for null and throws FormatException or OverflowException for
        /// text that is not a whole number in ulong range.
        /// </summary>
        public PhpSettings DumpSettings(string settinsId)
        {
            return DumpSettings(Convert.ToUInt64(settinsId));
        }

        public PhpSettings DumpSettings(ulong settinsId)
        {
            // When ForConflicts is set, the method returns null before any query runs.
            if (DumpEnv.Params.ForConflicts)
            {
                return null;
            }
            PhpSettings phpSettings = new PhpSettings();
            using (PSASQLRecordSet rs = DumpEnv.db.query(string.Format("SELECT `text` FROM Notes INNER JOIN PhpSettings ON Notes.id = PhpSettings.noteId WHERE PhpSettings.id = {0}", settinsId)))
            {
                if (rs.next())
                {
                    phpSettings.noticeText = rs["text"];
                }
            }
            phpSettings.settings = new List<PhpSetting>();
            using (PSASQLRecordSet rs = DumpEnv.db.query(string.Format("SELECT `name`, `value` FROM PhpSettingsParameters WHERE id = {0}", settinsId)))
            {
                while (rs.next())
                {
                    phpSettings.settings.Add(new PhpSetting(rs["name"], rs["value"]));
                }
            }
            // Returns null rather than an empty object when neither a notice nor any parameter was
            // found, for example for an id with no matching rows.
            if (string.IsNullOrEmpty(phpSettings.noticeText) && phpSettings.settings.Count <= 0)
            {
                return null;
            }
            return phpSettings;
        }
    }
}
