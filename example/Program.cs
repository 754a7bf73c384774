using System;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.SS.Framework;
using Agilent.SS.Framework.Scpi;

namespace ScpiExample
{
    /// <summary>
    /// Plays the host application: sets up the SCPI engine, creates an ARB project with one
    /// channel (which builds its SCPI tree), then executes each line of standard input and prints
    /// the reply of a query or the error the engine reports.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            InstrumentApplicationBase.ApplicationScpiEngine = new ScpiEngine();
            // The host has one channel: RADio1 is the only valid suffix.
            SuffixAllocator.Instance.Allocate(ScpiReflector.SourceRadio, 1);

            ArbProject project = new ArbProject();
            project.DisplayName = project.Format;
            project.Reset(1);

            ScpiEngine engine = InstrumentApplicationBase.ApplicationScpiEngine;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    string reply = engine.Execute(line);
                    if (reply != null)
                        Console.WriteLine(reply);
                }
                catch (Agilent.Cdf.Api.InstrumentException ex)
                {
                    Console.WriteLine("{0},\"{1}\"", (int)ex.Number, ex.Message);
                }
            }
            return 0;
        }
    }
}
