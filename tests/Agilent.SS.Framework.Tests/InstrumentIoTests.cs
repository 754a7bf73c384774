namespace Agilent.SS.Framework.Tests
{
    using System;
    using System.Linq;
    using System.Threading;
    using Agilent.SS.Framework.Visa;
    using InstrumentStandIn;
    using Xunit;

    /// <summary>Instrument I/O over LAN against the instrument stand-in on a free loopback port.</summary>
    public class InstrumentIoTests : IDisposable
    {
        /// <summary>
        /// Tests may change its Settings or stop it; Dispose still calls Stop afterwards.
        /// </summary>
        private readonly ScpiServer server;

        public InstrumentIoTests()
        {
            // The licence N7600A-U03 feeds the upgrade-level expansion checks, and the options
            // UNB,503,651 feed the option checks.
            var settings = new InstrumentSettings { Model = "N5182B", Serial = "MY123", Firmware = "B.01.20", Options = "UNB,503,651", Licenses = "N7600A-U03" };
            this.server = new ScpiServer(settings);
            this.server.Start();
        }

        public void Dispose()
        {
            this.server.Stop();
        }

        [Fact]
        public void Instrument_SendsAndQueriesTextNumbersAndBlocks()
        {
            // Contains a newline, '#', a zero and high bytes, which a text read would mangle, so a
            // round trip shows the block path is binary.
            byte[] data = { 1, (byte)'\n', 0, 0x80, (byte)'#', 255 };
            using (var inst = new Instrument(this.server.VisaAddress))
            {
                // Arrives as ":SOURce:FREQuency 1500000000", so the number is sent without an
                // exponent.
                inst.SendNumber(":SOURce:FREQuency", 1.5e9);
                inst.Send(":POW -10");
                Assert.Equal(1.5e9, inst.QueryNumber(":FREQ?"));
                Assert.Equal("-10", inst.Query(":SOUR:POW:LEV:IMM:AMPL?"));
                inst.SendBlock(":MMEM:DATA \"WFM1:A\"", data);
                Assert.Equal(data, inst.QueryBlock(":MMEM:DATA? \"WFM1:A\""));
                Assert.Equal("N5182B", inst.GetModel());
                Assert.Equal("MY123", inst.GetSerialNumber());
                Assert.Equal("B.01.20", inst.GetFirmwareRevision());
                Assert.Equal("UNB,503,651", inst.GetOptions());
                Assert.Equal("+0,\"No error\"", inst.GetErrors());
                // GetModel still answers after Close, and the server counts a second connection,
                // so the instrument reconnects when used again.
                inst.Close();
                Assert.Equal("N5182B", inst.GetModel());
            }

            Assert.Equal(2, this.server.ConnectionCount);
            // Entry 4 is the block command with the IEEE 488.2 header #16: one length digit, then
            // a length of 6 bytes.
            Assert.Equal(":SOURce:FREQuency 1500000000", this.server.Received[0]);
            Assert.Equal(":MMEM:DATA \"WFM1:A\",#16", this.server.Received[4]);
        }

        [Fact]
        public void SendBlock_Over2MiB_GoesInPiecesUnderOneHeader()
        {
            // 2 MiB plus 5000 bytes from a fixed seed, so runs repeat; the stored file must equal
            // all of it, which shows the pieces went under a single header.
            var data = new byte[(2 * 1024 * 1024) + 5000];
            new Random(1).NextBytes(data);
            using (var inst = new Instrument(this.server.VisaAddress))
            {
                inst.SendBlock(":MEM:DATA \"WFM1:BIG\",", data);
                Assert.Equal("1", inst.Query("*OPC?"));
            }

            Assert.Equal(data, this.server.GetFile("WFM1:BIG"));
        }

        [Fact]
        public void QueryArray_ReadsBlockAndNonBlockReplyLeavesNothingForTheNextQuery()
        {
            this.server.PutFile("WFM1:Q", new byte[] { 65, 0x80 });
            using (var inst = new Instrument(this.server.VisaAddress))
            {
                // The block bytes 65 and 0x80 become the characters 'A' and U+0080, one per byte.
                Assert.Equal("A\u0080", inst.QueryArray(":MEM:DATA? \"WFM1:Q\""));
                inst.Send(":FREQ 2e9");
                // A reply that is not a block gives an empty string, and GetModel still gets its
                // own answer, so the unread reply was consumed.
                Assert.Equal(string.Empty, inst.QueryArray(":FREQ?"));
                Assert.Equal("N5182B", inst.GetModel());
            }
        }

        [Fact]
        public void GetExternalOptions_ExpandsUpgradeLevels()
        {
            using (var inst = new Instrument(this.server.VisaAddress))
            {
                // U03 expands to itself followed by the lower levels U01 and U02.
                Assert.Equal("N7600A-U03,N7600A-U01,N7600A-U02", inst.GetExternalOptions());
            }

            Assert.Contains(":SYSTem:LICense:EXTernal:LIST?", this.server.Received);
        }

        [Fact]
        public void CheckErrorQueue_ReadsAllErrorsAndEmptyQueueGivesEmpty()
        {
            using (var inst = new ScpiInstrument(this.server.VisaAddress))
            {
                // An empty queue gives an empty string; errors are joined by a space in queue
                // order, and reading them empties the queue.
                Assert.Equal(string.Empty, inst.CheckErrorQueue());
                inst.Delete("WFM1:NOPE");
                this.server.PushError(-222, "Data out of range");
                Assert.Equal("-256,\"File name not found\" -222,\"Data out of range\"", inst.CheckErrorQueue());
                Assert.Equal(string.Empty, inst.CheckErrorQueue());
            }
        }

        [Fact]
        public void ScpiInstrument_ManagesInstrumentFiles()
        {
            this.server.PutFile("WFM1:Sine.wfm", new byte[4000]);
            this.server.PutFile("WFM1:Other", new byte[8]);
            using (var inst = new ScpiInstrument(this.server.VisaAddress))
            {
                var catalog = inst.GetCatalog("WFM1");
                // Catalog keys are upper-cased and map to sizes in bytes; the pattern overload
                // returns names in their original case that match ^S, and existence checks ignore
                // case.
                Assert.Equal(4000L, catalog["SINE.WFM"]);
                Assert.Equal(new[] { "Sine.wfm" }, inst.GetCatalog("WFM1", new[] { "^S" }).ToArray());
                Assert.True(inst.IsFileExist("WFM1:sine.wfm"));
                // 4000 bytes count as 1000 points at 4 bytes each; a missing file gives -1.
                Assert.Equal(1000L, inst.QueryWaveformPoints("WFM1:Sine.wfm"));
                Assert.Equal(-1L, inst.QueryWaveformPoints("Missing"));
                // Free space is 1e9 minus the 4008 bytes used by the two files.
                Assert.Equal(1000000000L - 4008, inst.QueryArbFreeBytes());
                inst.Send(":SOUR:RAD:ARB:WAV \"WFM1:Sine.wfm\"");
                Assert.Equal("Sine.wfm", inst.QuerySelectedFileName());
                inst.Delete("WFM1:Sine.wfm");
                Assert.False(inst.IsFileExist("Sine.wfm"));
                // Deleting the selected waveform clears the selection.
                Assert.Equal(string.Empty, inst.QuerySelectedFileName());
            }
        }

        [Fact]
        public void UpdateConnection_IdentifiesInstrumentAndOptionsDecode()
        {
            var resource = new HardwareResource();
            using (var inst = new Instrument(this.server.VisaAddress))
            {
                // The instrument is disposed before the assertions, so the resource keeps the
                // values it read.
                resource.UpdateConnection(inst);
            }

            Assert.True(resource.Connected);
            Assert.Equal("Agilent Technologies", resource.Manufacturer);
            Assert.Equal(HardwareFamily.MxgB, resource.Family);
            Assert.Equal("MY123", resource.SerialNumber);
            Assert.Equal("UNB,503,651", resource.Options);
            Assert.Contains("N7600A-U02", resource.ExtOptions);

            // InstrumentOptionsFactory and InstrumentOptions are internal.
            var factory = typeof(HardwareResource).Assembly.GetType("Agilent.SS.Framework.InstrumentOptionsFactory");
            // BuildOptions is static, so Invoke takes a null target; firmware B.01.20 comes out as
            // FwVersion 120.
            object options = factory.GetMethod("BuildOptions").Invoke(null, new object[] { resource });
            Func<string, object> get = name => options.GetType().GetProperty(name).GetValue(options);
            Assert.Equal(true, get("IsN5182B"));
            Assert.Equal(120, get("FwVersion"));
            Assert.Equal(true, options.GetType().GetMethod("IsOptionInstalled").Invoke(options, new object[] { "651" }));
            Assert.Equal(false, get("HasAltPower"));
        }

        [Fact]
        public void ModelNumberInfo_ClassifiesModels()
        {
            Assert.True(ModelNumberInfo.IsEsgPsg("E4438C"));
            Assert.True(ModelNumberInfo.IsMxgB("N5182B"));
            Assert.True(ModelNumberInfo.IsAxieAwg("M8190A"));
            Assert.False(ModelNumberInfo.IsSG("M8190A"));
        }

        [Fact]
        public void InstrumentConnection_SendsCommandListsWithOpcAndQueries()
        {
            // Each command in the list is followed by *OPC?, as the expected log shows; the 2-byte
            // block gets the header #12.
            var conn = new InstrumentConnection { VisaResourceName = this.server.VisaAddress };
            var cmds = new ScpiCommands();
            cmds.Add(":FREQ 3e9");
            cmds.Add(":MEM:DATA \"WFM1:B\",", new byte[] { 7, 8 });
            Assert.True(cmds.Send(conn));
            Assert.Equal("3e9", new ScpiCommand(":FREQ?").SendQuery(conn));
            Assert.Equal(new byte[] { 7, 8 }, this.server.GetFile("WFM1:B"));
            Assert.Equal(new[] { ":FREQ 3e9", "*OPC?", ":MEM:DATA \"WFM1:B\",#12", "*OPC?", ":FREQ?" }, this.server.Received.ToArray());
            Assert.True(conn.OnLine);
        }

        [Fact]
        public void InstrumentConnection_NoInstrument_RaisesIoErrorAndGoesOffline()
        {
            int port = this.server.Port;
            this.server.Stop();
            // Nothing listens on the port once the server is stopped.
            var conn = new InstrumentConnection { VisaResourceName = "TCPIP0::127.0.0.1::" + port + "::SOCKET" };
            int errors = 0;
            conn.SigGenIoErrorEvent += (s, e) => errors++;
            // Each failed call raises SigGenIoErrorEvent once and sets OnLine to false; OnLine is
            // set back to true before each later call so every failure shows, and three failures
            // give a count of 3.
            Assert.False(conn.SendCmdsToESG(":FREQ 1e9"));
            Assert.Equal(1, errors);
            Assert.False(conn.OnLine);

            conn.OnLine = true;
            conn.SendCmdsToESG_LongTO(new[] { ":FREQ 1e9" });
            Assert.False(conn.OnLine);
            conn.OnLine = true;
            Assert.False(conn.SendIEEEblock(":MEM:DATA \"WFM1:B\",", new byte[] { 1 }));
            Assert.Equal(3, errors);
            Assert.False(conn.OnLine);
        }

        [Fact]
        public void VisaDeviceResource_ReadsIdentityAndOptions()
        {
            // The model is changed before the resource connects; the options are read with
            // DIAG:INFO:OPT?, and two connections are opened in all.
            this.server.Settings.Model = "E8267D";
            var res = new VisaDeviceResource(this.server.VisaAddress);
            Assert.True(res.TestConnection());
            Assert.Equal("E8267D", res.ModelNumber);
            Assert.Equal("UNB,503,651", res.OptionsList);
            Assert.Contains("DIAG:INFO:OPT?", this.server.Received);
            Assert.Equal(2, this.server.ConnectionCount);
        }

        [Fact]
        public void ResourceLock_GivesOneHolderPerAddress()
        {
            string address = "TCPIP0::127.0.0.1::" + this.server.Port + "::SOCKET";
            var first = new VisaDeviceResource(address);
            var second = new VisaDeviceResource(address);
            var list = new ResourceList();
            list.Add(first);
            // The first resource is acquired through the static list call, while a second resource
            // for the same address on another thread times out after 100 ms; after Release it gets
            // the lock at once with a zero timeout and releases it again.
            Assert.True(Resource.Acquire(list, TimeSpan.FromSeconds(1)));
            Assert.False(OnOtherThread(() => second.Acquire(TimeSpan.FromMilliseconds(100))));
            Resource.Release(list);
            Assert.True(OnOtherThread(() => { bool ok = second.Acquire(TimeSpan.Zero); second.Release(); return ok; }));
        }

        /// <summary>
        /// Runs f on a new thread and waits for it, so that the acquire happens on a thread other
        /// than the test's; Join also makes the written result visible.
        /// </summary>
        private static bool OnOtherThread(Func<bool> f)
        {
            bool result = false;
            var t = new Thread(() => result = f());
            t.Start();
            t.Join();
            return result;
        }

        [Fact]
        public void Ping_AnswersForLoopback()
        {
            Assert.True(Instrument.Ping("127.0.0.1"));
            Assert.Equal(System.Net.IPAddress.Loopback, VisaServices.PingAndParse("127.0.0.1"));
        }

        [Fact]
        public void Instrument_NoInstrumentAtAddress_ThrowsConnectionException()
        {
            int port = this.server.Port;
            // Creating the instrument on the closed port does not throw; the first query does.
            this.server.Stop();
            using (var inst = new Instrument("TCPIP0::127.0.0.1::" + port + "::SOCKET"))
            {
                Assert.Throws<InstrumentConnectionException>(() => inst.Query("*IDN?"));
            }
        }
    }
}
