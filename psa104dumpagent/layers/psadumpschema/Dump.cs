/*
 * Defines the XML shape of a dump for XmlSerializer: the root holds server settings, the admin
 * with permissions and templates, and owners holding subscriptions that hold their sites. Null
 * members are left out of the output. Lists marked XmlElement repeat directly inside their parent,
 * and lists marked XmlArrayItem get a wrapper named after the member. FileNameStructureCreator
 * gives the path where that XML is written.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace psadumpschema
{
    /// <summary>
    /// The dump's root: the format version, the server with its admin, and the owners of the dumped
    /// subscriptions.
    /// </summary>
    [XmlRoot("dump")]
    public class Dump
    {
        [XmlAttribute]
        public string version;
        public Server server;
        public Admin admin;
        /// <summary>
        /// Each owner becomes a &lt;client&gt; element directly under &lt;dump&gt;, with no
        /// wrapping element.
        /// </summary>
        [XmlElement("client")]
        public List<Client> clients = new List<Client>();
    }

    /// <summary>
    /// Names the files of a dump written into one directory.
    /// </summary>
    public class FileNameStructureCreator
    {
        private readonly string directory;

        public FileNameStructureCreator(string directory)
        {
            this.directory = directory;
        }

        public string getDumpFileName()
        {
            // Creating the directory here lets callers open the returned path for writing at once;
            // CreateDirectory does nothing when the directory exists.
            Directory.CreateDirectory(directory);
            return Path.Combine(directory, "dump.xml");
        }
    }

    public class Server
    {
        public InterfacePreferences interfacePreferences;
        public ServerPreferences preferences;
    }

    public class InterfacePreferences
    {
        public Types.UiModeEntity uiMode;
    }

    public class ServerPreferences
    {
        public string technicalDomain;
        public Types.CBoolean showCommercialApps;
    }

    public class Admin
    {
        public AdminLimitsAndPermissions limitsAndPermissions;
        /// <summary>
        /// Written as &lt;templates&gt; holding one &lt;template&gt; per entry; a null list writes
        /// no &lt;templates&gt; element.
        /// </summary>
        [XmlArrayItem("template")]
        public List<Template> templates;
    }

    public class AdminLimitsAndPermissions
    {
        [XmlElement]
        public List<Permission> permission;
    }

    public class Permission
    {
        [XmlAttribute]
        public string name, value;
    }

    public interface IUsersOwner
    {
        List<User> Users { get; set; }
        List<Role> Roles { get; set; }
    }

    public class Client : IUsersOwner
    {
        [XmlAttribute]
        public string login;
        [XmlElement("domain")]
        public List<Domain> domains = new List<Domain>();
        /// <summary>
        /// With only XmlArrayItem, the wrapper takes the property name, so users appear as
        /// &lt;Users&gt;&lt;user …/&gt;&lt;/Users&gt;.
        /// </summary>
        [XmlArrayItem("user")]
        public List<User> Users { get; set; }
        [XmlArrayItem("role")]
        public List<Role> Roles { get; set; }
    }

    public class User
    {
        [XmlAttribute]
        public string login, id, subscriptionName;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild these objects when a
        /// dump is read back.
        /// </summary>
        public User()
        {
        }

        public User(string login)
        {
            this.login = login;
        }
    }

    public class Role
    {
        [XmlAttribute]
        public string id, name, isBuiltIn;

        public Role()
        {
        }

        public Role(string id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }

    public class Domain
    {
        [XmlAttribute]
        public string id, name, displayName, parentDomainName;
        /// <summary>
        /// The owner is a back-link used while building the dump and is never written.
        /// </summary>
        [XmlIgnore]
        public IUsersOwner Owner;
        public Phosting phosting;
        public PhpSettings phpSettings;
        [XmlElement("site")]
        public List<Site> sites = new List<Site>();
    }

    /// <summary>
    /// A site has every member of a domain, so it is written with the same attributes and children
    /// inside its subscription's &lt;site&gt; element.
    /// </summary>
    public class Site : Domain
    {
    }

    public class Phosting
    {
        public Scripting scripting;
        public PhpSettings phpSettings;
    }

    public class Scripting
    {
        [XmlAttribute]
        public string webdeploy;
    }

    public class PhpSettings
    {
        public string noticeText;
        [XmlElement("setting")]
        public List<PhpSetting> settings;
    }

    public class PhpSetting
    {
        [XmlAttribute]
        public string name, value;

        public PhpSetting()
        {
        }

        public PhpSetting(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }

    public enum TemplateType
    {
        service_template,
        service_template_addon,
        reseller_template
    }

    public class Template
    {
        [XmlAttribute]
        public string name;
        /// <summary>
        /// Serialized as the enum member's name, such as service_template.
        /// </summary>
        [XmlAttribute]
        public TemplateType type;
        public PhpSettings phpSettings;
        [XmlElement("item")]
        public List<TemplateItem> items;
    }

    public class TemplateItem
    {
        [XmlAttribute]
        public string name, value;
    }
}
