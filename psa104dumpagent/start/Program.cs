// Plays the part of the program that runs the agent: builds DumpParams from its arguments, creates
// the 10.4 PsaDumpEnv and estimates the backup size or writes the dump, then prints the warnings
// and errors.
using System;
using System.Collections.Generic;
using psadumpagent;

internal static class Program
{
    private const string Usage = "usage: start.exe size|dump --db CONNECTION [--all] [--admin] [--resellers L,…] [--clients L,…] [--domains D,…]\n"
        + "  [--configuration-only] [--only-mail] [--only-hosting] [--only-databases] [--migration] [--conflicts] [--out DIR]";

    private static int Main(string[] args)
    {
        DumpParams dumpParams = new DumpParams();
        string output = "dump";
        try
        {
            // Parsing starts at index 1 because args[0] holds the command, size or dump; the
            // command is checked only after parsing.
            for (int i = 1; i < args.Length; i++)
            {
                switch (args[i])
                {
                    // Options that take a value consume the next argument; when it is missing,
                    // args[++i] throws IndexOutOfRangeException, which the catch below turns into
                    // the usage message.
                    case "--db": dumpParams.ConnectionString = args[++i]; break;
                    case "--all": dumpParams.DumpAll = true; break;
                    case "--admin": dumpParams.m_dumpAdminInfo = true; break;
                    // The comma-separated list is not trimmed, so "a, b" yields "a" and " b".
                    case "--resellers": dumpParams.Resellers = new List<string>(args[++i].Split(',')); break;
                    case "--clients": dumpParams.Clients = new List<string>(args[++i].Split(',')); break;
                    case "--domains": dumpParams.Domains = new List<string>(args[++i].Split(',')); break;
                    case "--configuration-only": dumpParams.ConfigurationOnly = true; break;
                    case "--only-mail": dumpParams.OnlyMail = true; break;
                    case "--only-hosting": dumpParams.OnlyHosting = true; break;
                    case "--only-databases": dumpParams.OnlyDatabase = true; break;
                    case "--migration": dumpParams.MigrationMode = true; break;
                    case "--conflicts": dumpParams.ForConflicts = true; break;
                    case "--out": output = args[++i]; break;
                    default: throw new ArgumentException(args[i]);
                }
            }
        }
        catch (Exception)
        {
            // Any parse failure empties args so that the check below prints the usage and returns
            // 2.
            args = new string[0];
        }
        if (args.Length == 0 || (args[0] != "size" && args[0] != "dump") || dumpParams.ConnectionString == null)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }
        psa104dumpagent.PsaDumpEnv dumpEnv = new psa104dumpagent.PsaDumpEnv(dumpParams);
        if (args[0] == "size")
        {
            // The estimate is printed as a bare number on standard output.
            Console.WriteLine(dumpEnv.CalculateBackupSize());
        }
        else
        {
            dumpEnv.WriteDump(output);
            // Prints dump.xml inside the output directory, which is "dump" by default, as
            // FileNameStructureCreator builds it.
            Console.WriteLine(new psadumpschema.FileNameStructureCreator(output).getDumpFileName());
        }
        // Warnings and errors are printed after either command, and the exit code stays 0 even
        // when errors were collected.
        foreach (string warning in dumpEnv.Warnings)
        {
            Console.WriteLine("warning: " + warning);
        }
        foreach (string error in dumpEnv.Errors)
        {
            Console.WriteLine("error: " + error);
        }
        return 0;
    }
}
