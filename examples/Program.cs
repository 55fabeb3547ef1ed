using System;
using System.IO;
using PowerManagerProvider;

namespace ProviderExample
{
    /// <summary>
    /// Does the WMI host's part: binds SW_PeakShift, prints its probes, and calls its tasks with
    /// request documents read from files, in one process.
    /// Usage: ProviderExample.exe get|put|exec FILE [get|put|exec FILE ...]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            SW_PeakShift provider = new SW_PeakShift();
            Console.WriteLine("Publisher: {0}\nDescription: {1}\nID: {2}\nHostProcessId: {3}\nVersion: {4}\nIsManaged: {5}",
                provider.Publisher, provider.Description, provider.ID, provider.HostProcessId, provider.Version, provider.IsManaged);

            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string request = File.ReadAllText(args[i + 1]);
                string response;
                int code;
                switch (args[i])
                {
                    case "get": code = SW_PeakShift.get(request, out response); break;
                    case "put": code = SW_PeakShift.put(request, out response); break;
                    case "exec": code = SW_PeakShift.exec(request, out response); break;
                    default:
                        Console.Error.WriteLine("Unknown task {0}: use get, put or exec.", args[i]);
                        return 1;
                }
                Console.WriteLine("{0} {1} returned {2}\n{3}", args[i], args[i + 1], code, response);
            }
            return 0;
        }
    }
}
