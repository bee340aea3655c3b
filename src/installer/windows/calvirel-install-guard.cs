/*
 * Runs as an installer helper whose first argument picks a mode. In lock mode it holds a file
 * exclusively until its standard input ends, printing LOCKED once the lock is taken. In legacy
 * mode it queries WMI for launcher processes other than the given ID and prints RUNNING if it
 * finds one. Exit code 73 means the file was already locked, 74 means bad arguments or another
 * failure.
 */
using System;
using System.IO;
using System.Management;

internal static class InstallGuard
{
    private static int Main(string[] args)
    {
        try
        {
            if (args.Length == 2 && args[0] == "lock")
            {
                using (File.Open(args[1], FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                {
                    // Flushed before blocking so the caller reads LOCKED while the handle is still
                    // held.
                    Console.Out.WriteLine("LOCKED");
                    Console.Out.Flush();
                    var standardInput = Console.OpenStandardInput();
                    var buffer = new byte[256];
                    // The lock lasts until the caller closes the input pipe, which ends this loop
                    // and disposes the handle.
                    while (standardInput.Read(buffer, 0, buffer.Length) != 0) { }
                }
                return 0;
            }

            uint launcherProcessId;
            if (args.Length == 2 && args[0] == "legacy" && uint.TryParse(args[1], out launcherProcessId) && launcherProcessId > 0)
            {
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, CommandLine FROM Win32_Process WHERE Name='Great Owl Studio Launcher.exe' OR Name='Calvirel Launcher.exe'"))
                using (var results = searcher.Get())
                {
                    foreach (ManagementObject process in results)
                    using (process)
                    {
                        if ((uint)process["ProcessId"] == launcherProcessId)
                            continue;

                        var commandLine = process["CommandLine"] as string;
                        // A process whose command line holds --type= is skipped. A null command
                        // line counts as a running launcher.
                        if (commandLine == null || commandLine.IndexOf("--type=", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            Console.Out.WriteLine("RUNNING");
                            return 0;
                        }
                    }
                }
                return 0;
            }

            Console.Error.WriteLine("Arguments de protection invalides.");
            return 74;
        }
        catch (IOException exception)
        {
            // The low 16 bits of HResult hold the Win32 error code, where 32 and 33 are sharing
            // and lock violations.
            var code = exception.HResult & 0xFFFF;
            if (code == 32 || code == 33) return 73;
            Console.Error.WriteLine("Impossible de proteger les donnees : acces au dossier refuse.");
            return 74;
        }
        catch (Exception)
        {
            Console.Error.WriteLine("Impossible de proteger les donnees.");
            return 74;
        }
    }
}
