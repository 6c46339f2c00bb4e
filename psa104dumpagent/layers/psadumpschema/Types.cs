/*
 * Value types for the dump's server preferences, each writing its value as the text of its
 * element.
 */
using System;
using System.Xml.Serialization;

namespace psadumpschema.Types
{
    public enum UiModeType
    {
        PowerUser,
        Advanced,
        Simple,
        SimpleLocked
    }

    public class UiModeEntity
    {
        [XmlText]
        public UiModeType mode;

        public UiModeEntity()
        {
        }

        public UiModeEntity(UiModeType mode)
        {
            this.mode = mode;
        }
    }

    /// <summary>
    /// A boolean written as "true" or "false"; any other value is refused.
    /// </summary>
    public class CBoolean
    {
        [XmlText]
        public string value;

        /// <summary>
        /// Lets XmlSerializer create the object when reading; this path skips the check in the
        /// other constructor.
        /// </summary>
        public CBoolean()
        {
        }

        public CBoolean(string value)
        {
            // The comparison is exact, so "True" or a null value is refused as well.
            if (value != "true" && value != "false")
            {
                throw new ArgumentException(string.Format("'{0}' is not a boolean", value));
            }
            this.value = value;
        }
    }
}
