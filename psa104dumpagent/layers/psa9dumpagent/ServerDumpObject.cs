/*
 * Base server dump of the psa9 layer. dump loads every misc row into serverParams as a name/value
 * map, then runs doServerDump, which sets the interface preferences first and the server
 * preferences after. Layers override doServerDump and its two steps to fill these objects.
 * isPowerUserMode reads serverParams, so it works only after dump has loaded the map.
 */
using System.Collections.Generic;
using psadumpagent;
using psadumpschema;

namespace psa9dumpagent
{
    /// <summary>
    /// Dumps the server's interface and server preferences from the panel settings (misc).
    /// </summary>
    public class ServerDumpObject
    {
        protected IDictionary<string, string> serverParams;

        public ServerDumpObject(Psa9DumpAgent dumpAgent, Admin owner, Server server)
        {
            DumpAgent = dumpAgent;
            Admin = owner;
            Server = server;
        }

        public Psa9DumpAgent DumpAgent { get; }
        public DumpEnv DumpEnv { get { return DumpAgent.DumpEnv; } }
        public PSADatabase Db { get { return DumpEnv.db; } }
        public PsaStructure PsaStructure { get { return DumpEnv.PsaStructure; } }
        public Admin Admin { get; }
        public Server Server { get; }

        /// <summary>
        /// Not virtual, so the map is always loaded before any override of doServerDump runs.
        /// </summary>
        public void dump()
        {
            serverParams = Db.queryMap("SELECT param AS name, val AS value FROM misc");
            doServerDump();
        }

        protected virtual void doServerDump()
        {
            dumpInterfacePreferences();
            Server.preferences = dumpServerPreferences();
        }

        protected virtual void dumpInterfacePreferences()
        {
            Server.interfacePreferences = new InterfacePreferences();
        }

        protected virtual ServerPreferences dumpServerPreferences()
        {
            return new ServerPreferences();
        }

        protected bool isPowerUserMode()
        {
            // ContainsKey comes first because the IDictionary indexer throws on a missing key;
            // only the exact text "true" counts, so "True" or "1" gives false.
            return serverParams.ContainsKey("power_user_panel") && serverParams["power_user_panel"] == "true";
        }

        /// <summary>
        /// Collects every permission row that shares the id; if there are none, the result is an
        /// empty list, not null.
        /// </summary>
        protected List<Permission> getPermissions(string permissionsId)
        {
            List<Permission> permissions = new List<Permission>();
            using (PSASQLRecordSet rs = Db.query("SELECT permission, value FROM Permissions WHERE id = @p0", permissionsId))
            {
                while (rs.next())
                {
                    permissions.Add(new Permission { name = rs["permission"], value = rs["value"] });
                }
            }
            return permissions;
        }
    }
}
