/*
 * Runs each synchronizer against ScpiServer instruments reached by their VISA addresses, then
 * checks the settings and commands each instrument ended with. ArbSynchronizer assigns master and
 * slave roles and triggers only the first instrument. RTSynchronizer does the same through IQ
 * roles and turns on a named application. LFSynchronizer triggers through the master's LF output.
 * Start builds one server per "model/options" string with a waveform loaded and playing. Run waits
 * for the sessions to close before any assertion. The last test covers refusals for too few
 * instruments, unsupported models, a missing option and unconnected resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Agilent.SS.Framework;
using InstrumentStandIn;
using Xunit;

namespace Agilent.SS.Framework.Tests
{
    public class SynchronizerTests : IDisposable
    {
        /// <summary>
        /// Runs once, before the first test of the class, and the setting is process-wide in
        /// GlobalSettings.
        /// </summary>
        static SynchronizerTests()
        {
            GlobalSettings.Instance["PingEnabled"] = false;
        }

        /// <summary>
        /// Every server a test starts is kept here so Dispose releases it even when an assertion
        /// fails.
        /// </summary>
        private readonly List<ScpiServer> started = new List<ScpiServer>();

        public void Dispose()
        {
            started.ForEach(s => s.Dispose());
        }

        /// <summary>Signal generator stand-ins ("model/options"); each plays the ARB file WFM1:TEST.</summary>
        private ScpiServer[] Start(params string[] models)
        {
            return models.Select(model =>
            {
                // "N5182B/303" gives the model before the slash and the options "303" after it.
                // Without a slash the options are empty.
                var settings = new InstrumentSettings { Model = model.Split('/')[0], Options = model.Contains('/') ? model.Split('/')[1] : string.Empty };
                settings.Set(":RAD:ARB:WAV=\"WFM1:TEST\"");
                settings.Set(":RAD:ARB=1");
                var server = new ScpiServer(settings);
                // A 400-byte all-zero file under the waveform name the settings above point to.
                server.PutFile("WFM1:TEST", new byte[400]);
                server.Start();
                started.Add(server);
                return server;
            }).ToArray();
        }

        private static void Run(Synchronizer sync, ScpiServer[] servers)
        {
            try
            {
                sync.Synchronize(servers.Select(s => s.VisaAddress).ToList());
            }
            finally
            {
                // Synchronize closes its sessions; once closed, the stand-ins have run every command.
                for (int i = 0; i < 250 && servers.Any(s => s.OpenConnections > 0); i++)
                {
                    Thread.Sleep(20);
                }
            }
        }

        [Fact]
        public void ArbSynchronizerMakesTheFirstMxgBMasterOfTheOthers()
        {
            var servers = Start("N5182B", "N5182B", "N5182B");
            Run(new ArbSynchronizer(), servers);
            // With three instruments the first is master and reports 2 slaves.
            Assert.Equal("MASTer", servers[0].GetValue(":RAD:ARB:MBS"));
            Assert.Equal("2", servers[0].GetValue(":RAD:ARB:MBS:NSL"));
            Assert.Equal("SLAVe", servers[2].GetValue(":RAD:ARB:MBS"));
            // The third instrument reports 2 and, in the RT test, the second reports 1, matching
            // each slave's position after the master.
            Assert.Equal("2", servers[2].GetValue(":RAD:ARB:MBS:SREF"));
            Assert.All(servers, s => Assert.Equal("1", s.GetValue(":RAD:ARB")));
            // The trigger goes only to the master.
            Assert.Contains("*TRG", servers[0].Received);
            Assert.DoesNotContain("*TRG", servers[1].Received);
        }

        [Fact]
        public void ArbSynchronizerUsesEsgAndVxt2Commands()
        {
            var esg = Start("E4438C", "E4438C");
            Run(new ArbSynchronizer(), esg);
            Assert.Contains("diag:bbg:mon \"ww a6000004 30\"", esg[0].Received);
            Assert.Equal("diag:bbg:mon \"ww a6000056 0\"", esg[0].Received.Last(c => c.StartsWith("diag")));
            // The diagnostic writes go to the first instrument only.
            Assert.DoesNotContain(esg[1].Received, c => c.StartsWith("diag"));

            var vxt = Start("M9410A", "M9410A");
            Run(new ArbSynchronizer(), vxt);
            Assert.Equal("MAST", vxt[0].GetValue(":SYNC:TYPE"));
            Assert.Equal("1", vxt[0].GetValue(":SYNC:REM:SLAV"));
            Assert.Equal("SLAV", vxt[1].GetValue(":SYNC:TYPE"));
            Assert.All(vxt, s => Assert.Equal("TWO", s.GetValue(":SYNC:CONF")));
        }

        [Fact]
        public void RTSynchronizerSetsIqRolesAndTurnsTheApplicationOn()
        {
            var servers = Start("N5182B", "N5182B");
            // The name given to RTSynchronizer forms the application path in the STATe command
            // checked below.
            Run(new RTSynchronizer("CUSTOM"), servers);
            Assert.Equal("MASTer", servers[0].GetValue(":IQ:MBS"));
            Assert.Equal("SLAVe", servers[1].GetValue(":IQ:MBS"));
            Assert.Equal("1", servers[1].GetValue(":IQ:MBS:SREF"));
            Assert.All(servers, s => Assert.Equal("1", s.GetValue("SOURce:RADio:CUSTOM:STATe")));
            Assert.Contains("*TRG", servers[0].Received);
        }

        [Fact]
        public void LFSynchronizerTriggersThroughTheMasterLfOutput()
        {
            var servers = Start("N5182B/303", "N5182B");
            Run(new LFSynchronizer(), servers);
            // Option 303 on the master enables the LF output route, and the later case without it
            // is refused.
            Assert.Equal("3", servers[0].GetValue(":LFO:OFFS"));
            Assert.Equal("0", servers[0].GetValue(":LFO"));
            Assert.Contains("SOURce:LFOutput:STATe ON", servers[0].Received);
            Assert.All(servers, s => Assert.Equal("1", s.GetValue(":RAD:ARB")));
            // The LF output is driven on the master only.
            Assert.DoesNotContain(servers[1].Received, c => c.StartsWith("SOURce:LFOutput"));
        }

        [Fact]
        public void SynchronizersRefuseTooFewOrUnsupportedInstruments()
        {
            var one = Start("N5182B");
            // Called directly without Run: a single address is refused before any session is
            // opened.
            Assert.Throws<ArgumentException>(() => new ArbSynchronizer().Synchronize(new[] { one[0].VisaAddress }));
            // Mixed model families are refused, and so is an RTSynchronizer whose slave is of the
            // other family.
            Assert.Throws<InvalidInstrumentException>(() => Run(new ArbSynchronizer(), Start("E4438C", "N5182B")));
            Assert.Throws<InvalidInstrumentException>(() => Run(new RTSynchronizer("CUSTOM"), Start("N5182B", "E4438C")));
            Assert.Throws<InvalidInstrumentException>(() => Run(new LFSynchronizer(), Start("N5182B", "N5182B")));
            Assert.Throws<InvalidInstrumentException>(() => Run(new ArbSynchronizer(), Start("E6607C", "N5182B")));
            // Two default HardwareResource objects have no connection, so Check throws
            // InstrumentNotConnectedException.
            Assert.Throws<InstrumentNotConnectedException>(() => new Checker().Run(new[] { new HardwareResource(), new HardwareResource() }));
        }

        /// <summary>A stand-in that answers *IDN? with fewer than four fields cannot be had; the check is called as a subclass would.</summary>
        private sealed class Checker : ArbSynchronizer
        {
            public void Run(HardwareResource[] resources)
            {
                // Check is reachable only from a subclass, which is why this wrapper exists.
                Check(resources);
            }
        }
    }
}
