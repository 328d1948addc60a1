using System;
using System.IO;

namespace netcheckui
{
    public class Program
    {
        /// <summary>
        /// Takes the entries as name, IP and port triples, tests them all and prints a line each.
        /// </summary>
        public static void Main(string[] args)
        {
            ConnectionEntry[] entries = new ConnectionEntry[args.Length / 3];
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i] = new ConnectionEntry(args[3 * i], args[3 * i + 1], args[3 * i + 2]);
            }
            NetTest test = new NetTest();
            test.ExecuteTest(entries, entries.Length);
            using (Log log = new Log())
            {
                log.writer = new StreamWriter(Console.OpenStandardOutput());
                foreach (ConnectionEntry entry in entries)
                {
                    log.writer.WriteLine(entry.ToString());
                }
            }
        }
    }
}
