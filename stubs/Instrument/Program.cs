// Console entry of the instrument stand-in (see ScpiServer.cs).
namespace InstrumentStandIn
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Threading;

    public static class Program
    {
        /// <summary>
        /// mono InstrumentStandIn.exe PORT [--settings FILE] [name=value ...]
        /// Listens on 127.0.0.1:PORT (0 = a free port, printed). Without --settings, InstrumentStandIn.settings
        /// beside the program is read if it exists. Runs until Ctrl+C or the process is ended.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: InstrumentStandIn PORT [--settings FILE] [name=value ...]");
                return 2;
            }

            int port = int.Parse(args[0], CultureInfo.InvariantCulture);
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstrumentStandIn.settings");
            bool fileGiven = false;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--settings" && i + 1 < args.Length)
                {
                    file = args[++i];
                    fileGiven = true;
                }
            }

            var settings = fileGiven || File.Exists(file) ? InstrumentSettings.Load(file) : new InstrumentSettings();
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--settings")
                {
                    i++;
                }
                else
                {
                    settings.Set(args[i]);
                }
            }

            using (var server = new ScpiServer(settings))
            {
                server.Start(port);
                Console.WriteLine("Instrument stand-in {0} listening on 127.0.0.1:{1} ({2})", settings.Model, server.Port, server.VisaAddress);
                var done = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                done.WaitOne();
            }

            return 0;
        }
    }
}
