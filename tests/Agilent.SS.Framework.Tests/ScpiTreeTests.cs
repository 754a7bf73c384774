/*
 * Drives the SCPI tree that ScpiReflector builds from an ArbProject through a ScpiEngine set as
 * InstrumentApplicationBase.ApplicationScpiEngine. Each test sends command lines and checks
 * replies, setting values and status numbers. The constructor installs the engine and Dispose
 * clears it. Start fixes the order the tree relies on: allocate suffixes, name the project, reset
 * it with the channel count. Nested project subclasses add a coupling-made range query and a
 * hand-registered command. The last test builds a tree directly on an interceptor proxy to see how
 * a read-only refusal reaches a message publisher.
 */
using System;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.SS.Framework.Scpi;
using Xunit;

namespace Agilent.SS.Framework.Tests
{
    /// <summary>Runs alone: the host's SCPI engine is one static for the whole process.</summary>
    [CollectionDefinition("ScpiEngine", DisableParallelization = true)]
    public class ScpiEngineCollection
    {
    }

    /// <summary>
    /// The SCPI tree of an ArbProject served by the engine stand-in, joined as the example does:
    /// engine set up, RADio suffix allocated, project reset, then SCPI lines.
    /// </summary>
    [Collection("ScpiEngine")]
    public class ScpiTreeTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own engine,
        /// which the constructor stores in the static slot.
        /// </summary>
        private readonly ScpiEngine engine = new ScpiEngine();

        public ScpiTreeTests()
        {
            InstrumentApplicationBase.ApplicationScpiEngine = engine;
        }

        public void Dispose()
        {
            InstrumentApplicationBase.ApplicationScpiEngine = null;
        }

        private static T Start<T>(T project, int channels) where T : ArbProject
        {
            // The suffixes are allocated before Reset, one per channel. With two channels RADio2
            // is accepted and RADio3 is refused, as the refusal test shows.
            SuffixAllocator.Instance.Allocate(ScpiReflector.SourceRadio, channels);
            project.DisplayName = project.Format;
            project.Reset(channels);
            return project;
        }

        private static ScpiStatusNumber ErrorOf(Action action)
        {
            // Returns only the status number of the thrown InstrumentException, so tests compare
            // numbers rather than messages.
            return Assert.Throws<Agilent.Cdf.Api.InstrumentException>(action).Number;
        }

        private static WaveformSetup Waveform(ArbProject project, int channel)
        {
            // Reads through Target, not Proxy, so a test can check or set a value without going
            // through the SCPI layer.
            return ((ArbChannelSettings)project.Target.Items[channel]).WaveformSetup;
        }

        [Fact]
        public void PropertyNodes_SetAndQueryChannelSettings()
        {
            ArbProject project = Start(new ArbProject(), 1);

            // A successful set returns null. The quoted argument is stored without its quotes, and
            // the query on the next line adds them back.
            Assert.Null(engine.Execute(":RADio1:WAVeform:ARB:NAME \"abc\""));
            Assert.Equal("abc", Waveform(project, 0).WaveformName);
            // SOURce and a bare RAD with no suffix reach channel 0, the same setup RADio1 wrote
            // to.
            Assert.Equal("\"abc\"", engine.Execute(":SOURce:RAD:WAV:ARB:NAME?"));

            Waveform(project, 0).WaveformLength = 31;
            // The length is answered in hex: 31 comes back as #H1F.
            Assert.Equal("#H1F", engine.Execute(":RAD1:WAV:ARB:LENGTH?"));
        }

        [Fact]
        public void MethodNode_TakesAndAnswersBlock()
        {
            ArbProject project = new ArbProject();
            byte[] received = null;
            // The host's hook on the [PostCall] method: it sees the block and may answer one.
            project.ValueChanged += (sender, context) =>
            {
                // One handler serves both forms: a byte[] return type marks the query, which gets
                // bytes 65 and 66. Otherwise the incoming block is the first parameter.
                if (context.Method.ReturnType == typeof(byte[]))
                    context.ReturnValue = new byte[] { 65, 66 };
                else
                    received = (byte[])context.Parameter[0];
            };
            Start(project, 1);

            // This is an IEEE 488.2 definite-length block: "#1" says one digit of length follows,
            // "5" is the byte count, then "hello".
            Assert.Null(engine.Execute(":RAD:RUI:BLOCk #15hello"));
            Assert.Equal("hello", System.Text.Encoding.ASCII.GetString(received));
            // The two answered bytes come back as "#12AB": one length digit, length 2, then the
            // ASCII of 65 and 66.
            Assert.Equal("#12AB", engine.Execute(":RAD:RUI:BLOCk?"));
        }

        private class RangeProject : ArbProject
        {
            protected override void DoCouplings(MethodContext context)
            {
                WaveformSetup setup = ((ArbChannelSettings)Proxy.Items[0]).WaveformSetup;
                // The coupling renames the property's node to QAADjustment and turns on range
                // queries, so ":QAAD? MAX" and ":QAAD? MIN" are accepted.
                context.SetScpiNodeNameAttribute(setup, "QuadratureAngleAdjustment",
                    new ScpiNodeNameAttribute("QAADjustment") { Option = ScpiNameOption.RangeQueryEnabled });
                // The query range, -90 to 90, is what MAX and MIN answer. It is separate from the
                // value that was set.
                context.SetScpiQueryRange(setup, "QuadratureAngleAdjustment", -90, 90);
            }
        }

        [Fact]
        public void RangeQuery_AnswersMinMaxAndActual()
        {
            Start(new RangeProject(), 1);

            engine.Execute(":RAD1:WAV:ARB:QAAD 12.5");
            // Numeric replies carry an explicit sign, so 12.5 is answered as "+12.5".
            Assert.Equal("+12.5", engine.Execute(":RAD1:WAV:ARB:QAAD?"));
            Assert.Equal("+90", engine.Execute(":RAD1:WAV:ARB:QAAD? MAX"));
            Assert.Equal("-90", engine.Execute(":RAD1:WAV:ARB:QAAD? MIN"));
        }

        private class RegisteringProject : ArbProject
        {
            /// <summary>
            /// These three fields are filled inside the command handler, so they record what the
            /// builder reported while the command was running.
            /// </summary>
            public int[] Suffixes;
            public SessionId Session;
            public int Value;

            public RegisteringProject(int[] suffixMapping)
            {
                // The mapping is added only when one is given. With new[] { 0 }, only suffix 1 of
                // RADio is mapped.
                if (suffixMapping != null)
                    scpi.AddSuffixMapping(ScpiReflector.SourceRadio, suffixMapping);
                // The command is registered inside ScpiTreeChanging, so it is added each time the
                // event fires as the tree is built.
                scpi.ScpiTreeChanging += (sender, e) => scpi.SetScpiCommand<int>("[:SOURce]:RADio:TEST:VALue", v =>
                {
                    Value = v;
                    Suffixes = scpi.ScpiBuilder.CurrentSuffixes();
                    Session = scpi.ScpiBuilder.CurrentSessionId;
                });
            }
        }

        [Fact]
        public void HandRegisteredCommand_GetsSuffixSessionAndArgument()
        {
            RegisteringProject project = Start(new RegisteringProject(null), 2);
            SessionId session = new SessionId("remote");

            // Sent with an explicit session, so the handler can check that the same SessionId
            // object reaches the builder.
            engine.Execute(":RAD2:TEST:VAL 7", session);

            Assert.Equal(7, project.Value);
            // The suffix list holds the 2 taken from RAD2.
            Assert.Equal(new[] { 2 }, project.Suffixes);
            Assert.Same(session, project.Session);
        }

        [Fact]
        public void Refusals_BadSuffixUnmappedSuffixUnknownHeader()
        {
            Start(new RegisteringProject(new[] { 0 }), 2);

            // Only two channels were allocated, so suffix 3 is out of range.
            Assert.Equal(ScpiStatusNumber.HeaderSuffixOutOfRange, ErrorOf(() => engine.Execute(":RAD3:WAV:ARB:NAME?")));
            // Suffix 2 exists, but the one-entry mapping does not cover it, so the write is
            // refused as a settings conflict.
            Assert.Equal(ScpiStatusNumber.SettingsConflict, ErrorOf(() => engine.Execute(":RAD2:WAV:ARB:NAME \"x\"")));
            Assert.Equal(ScpiStatusNumber.UndefinedHeader, ErrorOf(() => engine.Execute(":RAD:WAV:ARB:NAMES?")));
        }

        private class Publisher : MessagePublisherBase
        {
            public string Published;

            protected override void PublishMessageWithSeverity(string message, int severity, string errName, int errNumber)
            {
                // Records the error number and the message joined by one space, the form the last
                // assertion compares.
                Published = errNumber + " " + message;
            }
        }

        private class PublishingProvider : SettingProviderBase
        {
            public PublishingProvider(MessagePublisherBase publisher)
            {
                MessagePublisher = publisher;
            }
        }

        [Fact]
        public void ReadOnlyRefusal_IsPublishedWithItsStatus()
        {
            Publisher publisher = new Publisher();
            // The provider carries the publisher, so a refusal inside the interceptor is reported
            // through it rather than thrown to the engine caller.
            AppInterceptor interceptor = new AppInterceptor { SettingsProvider = new PublishingProvider(publisher) };
            AppSettings target = new AppSettings();
            target.Items.Add(new ArbChannelSettings());
            interceptor.RootTarget = target;
            ScpiReflector scpi = new ScpiReflector { ScpiBuilder = new ScpiBuilder() };
            // The tree is built on the interceptor's proxy, so SCPI writes pass the interceptor's
            // read-only check.
            scpi.BuildScpiTree(interceptor.GetProxy(target), "ARB");

            // The hex value 5 is refused because the length is read-only. The test then checks
            // that the length stays 0 and that the published status is PropertyReadOnly.
            engine.Execute(":RAD1:WAV:ARB:LEN #H5");

            Assert.Equal(0L, ((ArbChannelSettings)target.Items[0]).WaveformSetup.WaveformLength);
            Assert.Equal((int)ScpiStatusNumber.PropertyReadOnly + " Fail to modify Waveform Length.  The setting is read-only at this time", publisher.Published);
        }
    }
}
