// Stand-in for the phone: the console device that runs the app; reads commands (stdin or a file), prints the screen.
using System;
using System.IO;
using System.Text;

namespace FenreLio.Device
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            string home = Environment.GetEnvironmentVariable("FENRELIO_DEVICE_HOME"), res = null, file = null;
            bool fresh = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--fresh") fresh = true;
                else if (args[i] == "--home" && i + 1 < args.Length) home = args[++i];
                else if (args[i] == "--res" && i + 1 < args.Length) res = args[++i];
                else if (args[i] == "-h" || args[i] == "--help")
                {
                    Console.WriteLine("device [--home DIR] [--fresh] [--res RESOURCES_DIR] [COMMAND_FILE]\n" + Phone.Help);
                    return 0;
                }
                else file = args[i];
            }
            var phone = new Phone { ResourcesDir = res };
            TextReader input = file != null ? new StreamReader(file) : Console.In;
            bool echo = file != null || Console.IsInputRedirected;
            Console.WriteLine(phone.Start(home, fresh));
            string line;
            while (!phone.Quitted && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (echo) Console.WriteLine("> " + line);
                Console.WriteLine(phone.Do(line));
            }
            return 0;
        }
    }
}
