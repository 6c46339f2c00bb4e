/*
 * Runs PsaDumpEnv against a throwaway MySQL database that the constructor creates and Dispose
 * drops. Env builds DumpParams pointing at it, and WriteDump writes the dump to a temporary folder
 * and reads dump.xml back into the schema classes. The tests cover the size estimate under owner
 * selections and content filters, the server and admin sections, templates, subscriptions with
 * sites, and migration of users and roles, along with the collected warnings and errors.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MySqlConnector;
using psadumpagent;
using psadumpschema;
using psa104dumpagent;
using Xunit;

// Each test runs on its own database made from the shipped schema, holding an admin, a reseller
// with a client, a client of the admin and one subscription of each.
public class DumpAgentTests : IDisposable
{
    /// <summary>
    /// Setting PSA_TEST_DB points the tests at another server; Load and Env append the per-test
    /// database to it.
    /// </summary>
    private static readonly string Server = Environment.GetEnvironmentVariable("PSA_TEST_DB") ?? "Server=localhost;User ID=psa;Password=psa";
    private readonly string name = "psa_test_" + Guid.NewGuid().ToString("N");

    public DumpAgentTests()
    {
        Execute(Server, "CREATE DATABASE " + name);
        Load(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "psa.sql")));
        // res is a reseller under admin, bob is res's client and ann is admin's client; a.test
        // belongs to res, b.test to bob and c.test to ann. Admin's perm_id 7 is the key that
        // Permissions rows use.
        Load(@"INSERT INTO clients (id, login, type, parent_id, perm_id) VALUES (1, 'admin', 'admin', 0, 7), (2, 'res', 'reseller', 1, NULL), (3, 'bob', 'client', 2, NULL), (4, 'ann', 'client', 1, NULL);
            INSERT INTO domains (id, name, displayName, cl_id) VALUES (1, 'a.test', 'a.test', 2), (2, 'b.test', 'b.test', 3), (3, 'c.test', 'c.test', 4);");
    }

    public void Dispose()
    {
        Execute(Server, "DROP DATABASE " + name);
        if (Directory.Exists(Path.Combine(Path.GetTempPath(), name)))
        {
            Directory.Delete(Path.Combine(Path.GetTempPath(), name), true);
        }
    }

    private void Load(string sql)
    {
        Execute(Server + ";Database=" + name, sql);
    }

    private static void Execute(string connectionString, string sql)
    {
        using (MySqlConnection connection = new MySqlConnection(connectionString))
        using (MySqlCommand command = new MySqlCommand(sql, connection))
        {
            connection.Open();
            command.ExecuteNonQuery();
        }
    }

    private PsaDumpEnv Env(Action<DumpParams> select)
    {
        DumpParams dumpParams = new DumpParams { ConnectionString = Server + ";Database=" + name };
        select(dumpParams);
        return new PsaDumpEnv(dumpParams);
    }

    private Dump WriteDump(PsaDumpEnv env)
    {
        // The folder reuses the database name so that Dispose can find and delete it.
        string directory = Path.Combine(Path.GetTempPath(), name);
        env.WriteDump(directory);
        using (Stream stream = File.OpenRead(Path.Combine(directory, "dump.xml")))
        {
            return (Dump)new XmlSerializer(typeof(Dump)).Deserialize(stream);
        }
    }

    [Fact]
    public void SizeCountsEachSelectedDomainOnceAndSkipsWrongOwners()
    {
        // httpdocs sizes: a.test 1, b.test 20, c.test 300.
        Load("INSERT INTO disk_usage (dom_id, httpdocs) VALUES (1, 1), (2, 20), (3, 300)");
        PsaDumpEnv env = Env(p =>
        {
            p.Resellers = new[] { "res", "bob" }.ToList();
            p.Clients = new[] { "res" }.ToList();
            p.Domains = new[] { "b.test" }.ToList();
        });
        // As a reseller, res brings its own a.test and bob's b.test, giving 1 + 20 = 21. b.test,
        // named again under Domains, is not added twice, and ann's c.test is never selected.
        Assert.Equal(21ul, env.CalculateBackupSize());
        Assert.Equal(new[] { "'bob' is not a reseller and is skipped", "'res' is not a client and is skipped" }, env.Warnings);
    }

    [Theory]
    [InlineData(false, false, false, false, 2533ul)]
    [InlineData(true, false, false, false, 0ul)]
    [InlineData(false, true, false, false, 3ul)]
    [InlineData(false, false, true, false, 2500ul)]
    [InlineData(false, false, false, true, 30ul)]
    public void SizeFollowsContentFilters(bool configurationOnly, bool onlyMail, bool onlyHosting, bool onlyDatabase, ulong size)
    {
        // The expected sums split the ten values after dom_id: 1 + 2 = 3 for mail, 10 + 20 = 30
        // for databases, and 100, 200, 300, 400, 500 and 1000 add up to 2500 for hosting, 2533 in
        // all. Configuration only counts nothing.
        Load(@"INSERT INTO disk_usage VALUES (1, 1, 2, 10, 20, 100, 200, 300, 400, 500, 1000)");
        Assert.Equal(size, Env(p =>
        {
            p.Domains = new[] { "a.test" }.ToList();
            p.ConfigurationOnly = configurationOnly;
            p.OnlyMail = onlyMail;
            p.OnlyHosting = onlyHosting;
            p.OnlyDatabase = onlyDatabase;
        }).CalculateBackupSize());
    }

    [Fact]
    public void SizeSkipsValueThatDoesNotParseWithWarning()
    {
        // a.test has 5 and 7, c.test has 11 and -13, and b.test has no row.
        Load("INSERT INTO disk_usage (dom_id, mailboxes, httpdocs) VALUES (1, 5, 7), (3, 11, -13)");
        PsaDumpEnv env = Env(p => p.DumpAll = true);
        // 5 + 7 + 11 = 23: -13 fails to parse, is left out and produces the warning for c.test.
        Assert.Equal(23ul, env.CalculateBackupSize());
        Assert.Equal(new[] { "Unable to parse content of psa.disk_usage.httpdocs for domain c.test" }, env.Warnings);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ServerDumpHoldsUiModePreferencesAndAdminPermissions(bool powerUser)
    {
        // Domain id 3 makes c.test the technical domain. In the first case, power_user_panel,
        // simple_panel and simple_panel_lock are expected to yield SimpleLocked, and "maybe" is
        // refused as a boolean, so showCommercialApps is absent. In the second case, classic_panel
        // yields Advanced and "false" is kept.
        Load(@"INSERT INTO Permissions VALUES (7, 'create_clients', 'true');
            INSERT INTO misc VALUES ('preview_zone_domain_id', '3'), " + (powerUser
            ? "('power_user_panel', 'true'), ('simple_panel', 'true'), ('simple_panel_lock', 'true'), ('show_commercial_apps', 'maybe')"
            : "('power_user_panel', 'false'), ('classic_panel', 'true'), ('show_commercial_apps', 'false')"));
        Dump dump = WriteDump(Env(p => p.m_dumpAdminInfo = true));
        Assert.Equal("10.4", dump.version);
        Assert.Equal(powerUser ? psadumpschema.Types.UiModeType.SimpleLocked : psadumpschema.Types.UiModeType.Advanced, dump.server.interfacePreferences.uiMode.mode);
        Assert.Equal("c.test", dump.server.preferences.technicalDomain);
        Assert.Equal(powerUser ? null : "false", dump.server.preferences.showCommercialApps?.value);
        Assert.Equal("create_clients=true", string.Join(",", dump.admin.limitsAndPermissions.permission.Select(x => x.name + "=" + x.value)));
    }

    [Fact]
    public void ServiceTemplatesTakeTheirPhpSettingsOutOfTheItems()
    {
        // Templates 1 and 3 point at PhpSettings 1, whose note is "tuned"; template 2 points at
        // PhpSettings 2, which has no note. Template 1 also has max_site, and Res appears twice as
        // reseller_template.
        Load(@"INSERT INTO Notes VALUES (1, 'tuned');
            INSERT INTO PhpSettings VALUES (1, 1), (2, NULL);
            INSERT INTO PhpSettingsParameters VALUES (1, 'memory_limit', '128M'), (2, 'max_execution_time', '30');
            INSERT INTO Templates VALUES (1, 'Plan', 'service_template', 1), (2, 'Addon', 'service_template_addon', 1), (3, 'Res', 'reseller_template', 1), (4, 'Res', 'reseller_template', 1);
            INSERT INTO TmplData VALUES (1, 'phpSettingsId', '1'), (1, 'max_site', '5'), (2, 'phpSettingsId', '2'), (3, 'phpSettingsId', '1');");
        PsaDumpEnv env = Env(p => p.DumpAll = true);
        Template[] templates = WriteDump(env).admin.templates.ToArray();
        // For the service template and the add-on, phpSettingsId is expected to be replaced by the
        // settings it names, leaving only their other items. The reseller template keeps
        // phpSettingsId as a plain item and gets no phpSettings.
        Assert.Equal("tuned", templates[0].phpSettings.noticeText);
        Assert.Equal("memory_limit=128M", string.Join(",", templates[0].phpSettings.settings.Select(s => s.name + "=" + s.value)));
        Assert.Equal("max_site", templates[0].items.Single().name);
        Assert.Equal("max_execution_time", templates[1].phpSettings.settings.Single().name);
        Assert.Empty(templates[1].items);
        Assert.Null(templates[2].phpSettings);
        Assert.Equal("phpSettingsId", templates[2].items.Single().name);
        Assert.Equal(new[] { "There is more than one reseller_template named 'Res'" }, env.Warnings);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SubscriptionAndSiteHoldWebdeployPhpSettingsAndParent(bool forConflicts)
    {
        // blog.b.test is a site of b.test through webspace_id 2. dom_param links b.test to
        // settings 1 and the site to settings 3, and the subscription of domain 2 links settings 2
        // through its properties.
        Load(@"INSERT INTO domains (id, name, displayName, cl_id, webspace_id, parentDomainId) VALUES (5, 'blog.b.test', 'blog.b.test', 3, 2, 2);
            INSERT INTO hosting VALUES (2, 'true'), (5, 'false');
            INSERT INTO PhpSettings VALUES (1, NULL), (2, NULL), (3, NULL);
            INSERT INTO PhpSettingsParameters VALUES (1, 'hosting', '1'), (2, 'subscription', '2'), (3, 'site', '3');
            INSERT INTO dom_param VALUES (2, 'phpSettingsId', '1'), (5, 'phpSettingsId', '3');
            INSERT INTO Subscriptions VALUES (1, 2, 'domain');
            INSERT INTO SubscriptionProperties VALUES (1, 'phpSettingsId', '2');");
        // ForConflicts is expected to drop every PHP setting, while the webdeploy flags and the
        // parent name stay.
        Domain subscription = WriteDump(Env(p => { p.Domains = new[] { "b.test" }.ToList(); p.ForConflicts = forConflicts; })).clients.Single().domains.Single();
        Site site = subscription.sites.Single();
        Assert.Equal("true", subscription.phosting.scripting.webdeploy);
        Assert.Equal("false", site.phosting.scripting.webdeploy);
        Assert.Equal("b.test", site.parentDomainName);
        Assert.Null(subscription.parentDomainName);
        Assert.Equal(forConflicts ? null : "hosting", subscription.phosting.phpSettings?.settings.Single().name);
        Assert.Equal(forConflicts ? null : "subscription", subscription.phpSettings?.settings.Single().name);
        Assert.Equal(forConflicts ? null : "site", site.phosting.phpSettings?.settings.Single().name);
    }

    [Fact]
    public void MigrationPutsRestrictedUsersAndRolesOfAllSubscriptionsUnderTheOwner()
    {
        // d.test is bob's second subscription, shown as "Shop D"; Webmaster and web1 belong to
        // domain 2, b.test, and Seller and sell1 to domain 6, d.test.
        Load(@"INSERT INTO domains (id, name, displayName, cl_id) VALUES (6, 'd.test', 'Shop D', 3);
            INSERT INTO smb_roles VALUES (1, 'Webmaster', 2, 'false'), (2, 'Seller', 6, 'true');
            INSERT INTO smb_users VALUES (1, 'web1', 1, 2), (2, 'sell1', 2, 6);");
        PsaDumpEnv env = Env(p => { p.Clients = new[] { "bob" }.ToList(); p.MigrationMode = true; });
        Client owner = WriteDump(env).clients.Single();
        Assert.Equal(new[] { "b.test", "d.test" }, owner.domains.Select(d => d.name));
        // In migration mode the users and roles of both subscriptions land on the owner, and each
        // user names its subscription by display name, hence "Shop D".
        Assert.Equal(new[] { "web1:1:b.test", "sell1:2:Shop D" }, owner.Users.Select(u => u.login + ":" + u.id + ":" + u.subscriptionName));
        Assert.Equal(new[] { "Webmaster:false", "Seller:true" }, owner.Roles.Select(r => r.name + ":" + r.isBuiltIn));
        Assert.Empty(env.Errors);
    }
}
