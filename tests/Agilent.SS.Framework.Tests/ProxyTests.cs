/*
 * Tests how settings are driven through project proxies. A set or method call on a proxy is
 * expected to reach the target, run the project's couplings, and raise ValueChanged or
 * GuiTreeRefreshRequired with a MethodContext for the call. A set is refused while a coupling
 * marks the member read-only. Further tests cover ReflectionCache invokers, project reset and
 * refresh, and proxying of out parameters and indexers. The trailing helper types give the proxy
 * generator a virtual indexer, an out parameter and a struct property with no text parser.
 */
using System.Linq;
using Agilent.SS.Framework;
using Agilent.SS.Framework.DynamicProxy;
using Xunit;

namespace Agilent.SS.Framework.Tests
{
    /// <summary>Proxy types are generated once per process by a singleton that takes no lock, so the tests that
    /// create proxies share one collection and never run at the same time.</summary>
    [Collection("DynamicProxy")]
    public class ProxyTests
    {
        /// <summary>A host project: its couplings lock the comment of a channel while fast download is on.</summary>
        class CouplingProject : ArbProject
        {
            /// <summary>
            /// Counts DoCouplings runs so a test can check that each proxied change triggers
            /// exactly one.
            /// </summary>
            public int Couplings;

            /// <summary>
            /// Walks the targets in Target.Items and keeps each channel's waveform Comment
            /// read-only exactly while its SequenceEnabled is true.
            /// </summary>
            protected override void DoCouplings(MethodContext context)
            {
                Couplings++;
                foreach (ArbChannelSettings channel in Target.Items)
                    context.SetReadOnly(channel.WaveformSetup, "Comment", channel.WaveformSetup.SequenceEnabled);
            }
        }

        static WaveformSetup ProxiedSetup(Project project)
        {
            // Reading through Proxy rather than Target returns a proxied setup, so the calls made
            // on it pass through the interceptor.
            return ((ArbChannelSettings)project.Proxy.Items[0]).WaveformSetup;
        }

        [Fact]
        public void ProxiedSetRunsCouplingsAndRaisesValueChanged()
        {
            var project = new CouplingProject();
            project.Reset(1);
            MethodContext changed = null;
            project.ValueChanged += (s, c) => changed = c;
            // The baseline is taken after Reset, so only the calls below are counted.
            int couplings = project.Couplings;

            var setup = ProxiedSetup(project);
            Assert.IsAssignableFrom<IProxyTargetProvider>(setup);
            // The target ends up holding "mywave", with the space and '!' dropped on the way.
            setup.WaveformName = "my wave!";

            Assert.Equal("mywave", ((ArbChannelSettings)project.Target.Items[0]).WaveformSetup.WaveformName);
            Assert.Equal(couplings + 1, project.Couplings);
            // The path runs from the project root down to the changed member.
            Assert.Equal("Items[0].WaveformSetup.WaveformName", changed.MakePropertyPath());
            Assert.Same(project, changed.FindProject());

            // A method call on the proxy also runs couplings and raises ValueChanged, so the count
            // reaches the baseline plus two.
            project.Proxy.UpdateBlock(new byte[] { 1 });
            Assert.Equal("UpdateBlock", changed.Method.Name);
            Assert.Equal(couplings + 2, project.Couplings);
        }

        [Fact]
        public void AddAndRemoveThroughProxyRebuildTheTrees()
        {
            var project = new ArbProject();
            project.Reset(1);
            var flags = new System.Collections.Generic.List<ActionFlags>();
            project.GuiTreeRefreshRequired += (s, c) => flags.Add(c.ActionFlags);
            var setup = ProxiedSetup(project);

            // AddCarrier returns the new index 0 and DuplicateCarrier(0) returns 1; the duplicate
            // in the list is itself proxied.
            Assert.Equal(0, setup.AddCarrier(typeof(Carrier)));
            Assert.Equal(1, setup.DuplicateCarrier(0));
            Assert.Equal(2, setup.Carrier.Count);
            Assert.IsAssignableFrom<IProxyTargetProvider>(setup.Carrier[1]);
            setup.RemoveCarrier(0);

            Assert.Single(setup.Carrier);
            // Each of the three structural calls raises one refresh, and only the removal also
            // asks to clear closed settings.
            Assert.Equal(new[] { ActionFlags.RefreshUI, ActionFlags.RefreshUI, ActionFlags.RefreshUI | ActionFlags.ClearClosedSettings }, flags.ToArray());
        }

        [Fact]
        public void CouplingSetReadOnlyRefusesProxiedSet()
        {
            var project = new CouplingProject();
            project.Reset(1);
            var setup = ProxiedSetup(project);
            // Comment is set before SequenceEnabled turns true, because the coupling locks it
            // after that.
            setup.Comment = "first";
            setup.SequenceEnabled = true;
            int changes = 0;
            project.ValueChanged += (s, c) => changes++;

            setup.Comment = "second";

            Assert.Equal("first", setup.Comment);
            // The refused set leaves the old value in place and raises no ValueChanged.
            Assert.Equal(0, changes);
            Assert.True(project.DefaultContext.GetReadOnly(setup, "Comment"));
            // Turning SequenceEnabled off lets the next coupling run unlock Comment again.
            setup.SequenceEnabled = false;
            setup.Comment = "third";
            Assert.Equal("third", setup.Comment);
        }

        [Fact]
        public void ReflectionCacheInvokersReadWriteAndCall()
        {
            var setup = new WaveformSetup();
            var length = ReflectionCache.GetPropertyItem(typeof(WaveformSetup), "WaveformLength");
            // The text is parsed into the property's long type, and ValueToString gives back the
            // same text.
            length.StringToValue(setup, "2048");
            Assert.Equal(2048L, setup.WaveformLength);
            Assert.Equal("2048", length.ValueToString(setup));
            // Text for a struct type the invoker can't parse leaves the value as it was.
            var timed = new Timed { Span = System.TimeSpan.FromSeconds(5) };
            ReflectionCache.GetPropertyItem(typeof(Timed), "Span").StringToValue(timed, "00:00:07");
            Assert.Equal(System.TimeSpan.FromSeconds(5), timed.Span);

            // The method is looked up by its name and parameter types, then invoked with matching
            // arguments.
            var add = ReflectionCache.GetMethodItem(typeof(WaveformSetup), "AddCarrier", new[] { typeof(System.Type) });
            Assert.Equal(0, add.Invoke(setup, typeof(Carrier)));
            Assert.Single(setup.Carrier);

            // The field invoker writes the backing field directly, so the name keeps the
            // characters the proxied set dropped.
            var field = new FieldPropertyInvoker<WaveformSetup, string>("waveformName");
            field.SetValue(setup, "raw name!");
            Assert.Equal("raw name!", setup.WaveformName);
        }

        [Fact]
        public void ResetBuildsChannelsWithNavigatorsAndRefreshRebuildsTree()
        {
            var project = new ArbProject();
            project.Reset(2);
            Assert.Equal(2, project.Target.Items.Count);
            Assert.All(project.Target.Items, ch =>
                Assert.IsType<SignalGeneratorNavigator>(((ArbChannelSettings)ch).HardwareSetup.Instruments.Single()));

            int refreshes = 0;
            project.GuiTreeRefreshRequired += (s, c) => refreshes++;
            // There is no channel 5 among two, so nothing is raised and nothing is thrown.
            project.ResetChannel(5);
            Assert.Equal(0, refreshes);
            var setup = ((ArbChannelSettings)project.Proxy.Items[1]).WaveformSetup;
            setup.Comment = "changed";
            setup.IQGainBalance = 2;
            // Resetting channel 1 restores its defaults, which are seen through the proxy
            // reference taken earlier.
            project.ResetChannel(1);
            Assert.Equal("", setup.Comment);
            Assert.Equal(0.0, setup.IQGainBalance);
            project.Refresh();
            // One refresh comes from ResetChannel(1) and one from Refresh.
            Assert.Equal(2, refreshes);

            // Reset replaces the channel list instead of adding to it; a plain Project reset twice
            // behaves the same way.
            project.Reset(1);
            Assert.Single(project.Target.Items);
            var plain = new Project();
            plain.Reset(1);
            plain.Reset(1);
            Assert.Single(plain.Target.Items);
        }

        [Fact]
        public void MethodWithOutParameterOfAnOwnTypeIsProxied()
        {
            var project = new ArbProject();
            project.Reset(1);
            var list = (CarrierList)new AppInterceptor { SettingsProvider = project }.GetProxy(new CarrierList());
            Carrier added;
            // The out argument is still filled when the call goes through the proxy.
            list.AddCarrier(1.5, out added);
            Assert.Equal(1.5, added.FrequencyOffset);
        }

        [Fact]
        public void IndexerOfASettingsTypeIsProxied()
        {
            var project = new ArbProject();
            project.Reset(1);
            var bank = (MarkerBank)new AppInterceptor { SettingsProvider = project }.GetProxy(new MarkerBank());
            bank[2] = 5;
            Assert.Equal(5, bank[2]);
        }
    }

    /// <summary>Settings reached through a virtual indexer.</summary>
    public class MarkerBank : System.MarshalByRefObject
    {
        /// <summary>
        /// Fixed at four slots, so indices 0 to 3 are valid and any other index makes the array
        /// throw.
        /// </summary>
        private readonly int[] levels = new int[4];

        public virtual int this[int index]
        {
            get { return levels[index]; }
            set { levels[index] = value; }
        }
    }

    /// <summary>Settings with a struct type the string invoker has no parser for.</summary>
    public class Timed
    {
        public System.TimeSpan Span { get; set; }
    }

    /// <summary>Settings whose Add method hands the new carrier back through an out parameter.</summary>
    public class CarrierList : System.MarshalByRefObject
    {
        public virtual void AddCarrier(double offset, out Carrier added)
        {
            added = new Carrier { FrequencyOffset = offset };
        }
    }
}
