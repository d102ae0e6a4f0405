/*
 * Command-line front end that either saves proxy settings into a settings file or signs in to
 * NetAffx, checks each catalogued array against the local library and prints what needs updating,
 * then runs the parameter-file conversion. The settings file named in args[0] feeds one
 * ConfigurationService, and every later service shares it. Both proxy branches return before any
 * network call is made. The exit code is 0 on success, 1 when the connection or sign-in fails, and
 * 2 for bad arguments.
 */
using System;
using System.Linq;
using AGATHA_Library;
using NetAffxLibraryHandler;

namespace NetAffxExample
{
    /// <summary>
    /// Does the host application's part for the jobs that run here:
    ///   NetAffxExample.exe SETTINGS proxy ADDRESS PORT [USER PASSWORD]
    ///   NetAffxExample.exe SETTINGS noproxy
    ///   NetAffxExample.exe SETTINGS USER PASSWORD [--all]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // At least two arguments are needed, and three unless the second is noproxy.
            if (args.Length < 2 || (args[1] != "noproxy" && args.Length < 3))
            {
                Console.Error.WriteLine("usage: NetAffxExample.exe SETTINGS (proxy ADDRESS PORT [USER PASSWORD] | noproxy | USER PASSWORD [--all])");
                return 2;
            }

            var config = new ConfigurationService(args[0]);
            var logging = new LoggingService();
            var proxy = new ProxySettings(config);
            if (args[1] == "proxy" && args.Length > 3)
            {
                // SaveProxySettings takes the port before the address, so args[3] (PORT) is passed
                // ahead of args[2]. A missing user or password is saved as an empty string.
                proxy.SaveProxySettings(config, args[3], args[2], args.Length > 4 ? args[4] : "", args.Length > 5 ? args[5] : "", true);
                Console.WriteLine("Proxy on: {0}:{1}", args[2], args[3]);
                return 0;
            }
            if (args[1] == "noproxy")
            {
                // The stored port, address, user and password are passed back with the flag set to
                // false, so the flag is the only value that differs from what was stored.
                proxy.SaveProxySettings(config, proxy.proxyPort, proxy.proxyAddr, proxy.proxyUser, proxy.proxyPassword, false);
                Console.WriteLine("Proxy off");
                return 0;
            }

            string message;
            // Reachability is checked before any sign-in. On failure the returned message is
            // printed and the exit code is 1.
            if (!NetAffxClient.CheckForConnection(config, new DialogService(), out message))
            {
                Console.WriteLine(message);
                return 1;
            }

            NetAffxArrayCollection arrays;
            try
            {
                // args[1] and args[2] are the user and password, and the password is converted to
                // a secure string first. The tests expect a wrong password to throw an Exception
                // carrying the connection error message, which is printed here.
                arrays = NetAffxClient.ApplicationConnectionArrays(config, args[1], NetAffxClient.ConvertToSecureString(args[2]));
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
                return 1;
            }

            // --all may appear anywhere in the arguments. Without it, CheckArrays drops entries
            // that need nothing from Arrays (see LibraryCheckTests).
            var checker = new ArrayTypeInteragator(config, new LibraryService(config), logging)
            {
                Arrays = arrays,
                ShowAllArrays = args.Contains("--all")
            };
            // Progress is a fraction, and the P0 format prints it as a whole percent.
            checker.ProgressUpdated += progress => Console.WriteLine("Checked {0:P0}", progress);
            checker.CheckArrays();
            foreach (var array in checker.Arrays)
            {
                // A null Comment prints as "up to date".
                Console.WriteLine("{0} {1}: {2} (local: {3}, update: {4})", array.DisplayName, array.Version,
                    array.Comment ?? "up to date", array.IsLocal, array.Update);
                foreach (var file in array.Files.Where(f => f.RequiresUpdate))
                    Console.WriteLine("    needs {0}", file.FileName);
            }

            // The conversion runs whatever the check found, and it needs only the configuration
            // and logging.
            ArrayTypeInteragator.Apt1ToApt2Conversion(config, logging);
            return 0;
        }
    }
}
