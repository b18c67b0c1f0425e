/*
 * Reads KEY=value pairs from the command line into a configuration, hands it to an
 * ixreRioAdminClient and prints each property change the client reports until Enter is pressed.
 * The handler is attached before initialize, and an Uptime change also prints the registries,
 * agents, counts and per-type adapter counts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Bravilio.ixreRio.ESB.AdminClient;

namespace Example
{
    /// <summary>
    /// Monitors an ixreRio system: takes KEY=value arguments as the configuration and prints each change
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Dictionary<string, string> configuration = new Dictionary<string, string>();
            foreach (string arg in args)
            {
                // Only the first '=' splits, so "A=b=c" gives key "A" and value "b=c". An argument
                // without '=' gives -1, and Substring then throws. A repeated key keeps its last
                // value.
                int split = arg.IndexOf('=');
                configuration[arg.Substring(0, split)] = arg.Substring(split + 1);
            }

            using (ixreRioAdminClient client = new ixreRioAdminClient(configuration))
            {
                // Subscribing before initialize means no change raised from initialize onward is
                // missed.
                client.PropertyChanged += Program.printChange;
                client.initialize();
                Console.WriteLine("Monitoring; press Enter to stop.");
                Console.ReadLine();
            }
        }

        private static void printChange(object sender, PropertyChangedEventArgs e)
        {
            ixreRioAdminClient client = (ixreRioAdminClient)sender;
            // The property is read by reflection under the name the event carries, so each change
            // prints its new value.
            Console.WriteLine(e.PropertyName + " " + client.GetType().GetProperty(e.PropertyName).GetValue(client));
            // Every other change prints only its own line. Uptime gets the full summary below.
            if (e.PropertyName != "Uptime")
            {
                return;
            }

            Console.WriteLine("  ApplicationRegistries: " + string.Join(", ", client.ApplicationRegistries));
            Console.WriteLine("  ResourceManagers: " + string.Join(", ", client.ResourceManagers));
            Console.WriteLine("  ServiceRegistries: " + string.Join(", ", client.ServiceRegistries));
            Console.WriteLine("  Agents: " + string.Join(", ", client.Agents));
            Console.WriteLine("  BindCount " + client.BindCount + ", CommandCount " + client.CommandCount + ", StatusCount " + client.StatusCount
                + ", Bound " + client.Bound + ", Ready " + client.Ready + ", Total " + client.Total);
            // The keys of the total-adapter dictionary name the adapter types. Each type gets its
            // bound, ready and total counts.
            foreach (string type in client.RMTotalAdapters.Keys)
            {
                Console.WriteLine("  " + type + ": bound " + client.getRMBoundAdapterCount(type) + ", ready "
                    + client.getRMReadyAdapterCount(type) + ", total " + client.getRMTotalAdapterCount(type));
            }
        }
    }
}
