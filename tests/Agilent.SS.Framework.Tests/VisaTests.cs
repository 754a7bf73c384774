/*
 * Runs Instrument, VisaDeviceResource and the discovery helpers over a GPIB and a HiSLIP resource
 * string. VISA_STANDIN_MAP sends both resources to one ScpiServer on loopback. The constructor
 * starts the server and sets the variable, and Dispose clears it and stops the server, so each
 * test gets its own server and port.
 */
namespace Agilent.SS.Framework.Tests
{
    using System;
    using Agilent.SS.Framework.Visa;
    using InstrumentStandIn;
    using Xunit;

    /// <summary>
    /// GPIB sessions through the VISA stand-in (libvisa32.so beside the tests), which maps
    /// GPIB0::7::INSTR to the instrument stand-in on a free loopback port via VISA_STANDIN_MAP.
    /// </summary>
    public class VisaTests : IDisposable
    {
        private readonly ScpiServer server;

        public VisaTests()
        {
            this.server = new ScpiServer(new InstrumentSettings { Model = "E8267D", Options = "UNB,520" });
            this.server.Start();
            // Entries are "resource=host:port" joined by semicolons. Both resources reach the same
            // port, so tests over either one see the same instrument.
            Environment.SetEnvironmentVariable("VISA_STANDIN_MAP", "GPIB0::7::INSTR=127.0.0.1:" + this.server.Port + ";TCPIP0::inst9::hislip0::INSTR=127.0.0.1:" + this.server.Port);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("VISA_STANDIN_MAP", null);
            this.server.Stop();
        }

        [Fact]
        public void Gpib_Query()
        {
            // Board 0 and primary address 7 give GPIB0::7::INSTR, the mapped resource.
            using (var inst = new Instrument(0, 7))
            {
                Assert.IsType<GpibIOSession>(inst.CurrentSession());
                inst.Send(":FREQ 2e9");
                // The value written with the short form ":FREQ" is read back with the long form.
                Assert.Equal(2e9, inst.QueryNumber(":SOURce:FREQuency?"));
                Assert.Equal("Agilent Technologies,E8267D,US00000001,B.01.00", inst.Query("*IDN?"));
            }
        }

        [Fact]
        public void Hislip_BlockWriteAndReadBack()
        {
            // The data holds newline bytes and 0x80, so the round trip fails if a block is cut at
            // a newline or changes high bytes.
            byte[] data = { (byte)'\n', 0, 1, 2, 0x80, (byte)'\n' };
            using (var inst = new Instrument("TCPIP0::inst9::hislip0::INSTR"))
            {
                inst.SendBlock(":MEM:DATA \"WFM1:V\"", data);
                Assert.Equal(data, inst.QueryBlock(":MEM:DATA? \"WFM1:V\""));
                // Querying a file the server does not hold returns null rather than throwing.
                Assert.Null(inst.QueryBlock(":MEM:DATA? \"WFM1:NONE\""));
                Assert.Equal("E8267D", inst.GetModel());
            }
        }

        [Fact]
        public void Discovery_ListsMappedGpibResources()
        {
            // Only the mapped resources are listed: the GPIB one by VisaServices, the HiSLIP one
            // by LAN discovery.
            Assert.Equal(new[] { "GPIB0::7::INSTR" }, VisaServices.DiscoverGPIBResources().ToArray());
            Assert.Equal(new[] { "TCPIP0::inst9::hislip0::INSTR" }, VisaDeviceExplorer.DiscoverLANResources().ToArray());
        }

        [Fact]
        public void VisaDeviceResource_OverGpib()
        {
            var res = new VisaDeviceResource("GPIB0::7::INSTR");
            Assert.True(res.TestConnection());
            // OptionsList gives back the option string the server was built with.
            Assert.Equal("UNB,520", res.OptionsList);
        }

        [Fact]
        public void Gpib_NothingAtAddress_ThrowsConnectionException()
        {
            // Address 9 is not in the map. Construction succeeds, and the failure shows only on
            // the first query.
            using (var inst = new Instrument(0, 9))
            {
                Assert.Throws<InstrumentConnectionException>(() => inst.Query("*IDN?"));
            }
        }
    }
}
