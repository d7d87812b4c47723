using System;
using Framework.Common.Factory;
using Framework.Interfaces.Alarms;

namespace MELSALIO.Alarms.EnmAlarms.Example
{
    /// <summary>
    /// Does the host's part: loads the alarm plug-in, connects a relay and asks for its definitions.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs until Enter is pressed or standard input ends; the relay prints alarms as they arrive.
        /// </summary>
        public static void Main()
        {
            var relay = new AlarmClientRelay();
            ObjectFactory.Resolve<IAlarmPlatformClient>().Connect(relay);
            Console.WriteLine("Primary alarm server: {0}", relay.IsPrimaryAlarmServer);
            Console.WriteLine("Status: {0} (available: {1})", relay.Status.StatusText, relay.Status.IsAvailable);

            var definitions = relay.RequestAlarmDefinitions();
            Console.WriteLine("Definitions: error: {0}, response: {1}", definitions.IsError, definitions.ResponseText);
            foreach (var source in definitions.Sources)
            {
                Console.WriteLine("  Source: {0}", source);
            }

            foreach (var category in definitions.Categories)
            {
                Console.WriteLine("  Category {0}: {1}", category.CategoryId, category.Name);
                foreach (var attribute in category.Attributes)
                {
                    Console.WriteLine("    Attribute {0}: {1} ({2})", attribute.AttributeId, attribute.Name, attribute.AttributeType);
                }
            }

            Console.WriteLine("Waiting for alarms; press Enter to stop.");
            Console.ReadLine();
        }
    }
}
