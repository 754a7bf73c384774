/*
 * Round-trips application settings, remote messages and recorded method contexts through
 * SaveRecallHelper's byte and file forms, and checks how recall fails on bad input. It also covers
 * the helpers that recall uses: type lookup, the per-type XmlSerializer cache and the XElement
 * extensions. TwoChannels builds the settings that several tests save, and AssertRecalled compares
 * an original with its recalled copy. The class is in the "DynamicProxy" collection, so xUnit runs
 * it one test at a time together with the other classes of that collection.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Agilent.SS.Framework;
using Xunit;

namespace Agilent.SS.Framework.Tests
{
    [Collection("DynamicProxy")]
    public class SaveRecallTests
    {
        /// <summary>
        /// Builds a two-channel project and changes values on both channels, so a recall that drops
        /// any of them fails. The waveform name and comment mix XML markup characters with
        /// non-ASCII letters to test escaping and encoding. The second channel's amplitude sits on
        /// its first instrument navigator, which AssertRecalled checks on its own.
        /// </summary>
        static AppSettings TwoChannels()
        {
            var project = new ArbProject();
            project.Reset(2);
            var app = project.Target;
            var first = (ArbChannelSettings)app.Items[0];
            first.WaveformSetup.WaveformName = "A<&>\"\u00e9";
            first.WaveformSetup.MirrorSpectrum = true;
            first.WaveformSetup.Comment = "Kanal \u00fc <2> & Co";
            first.WaveformSetup.Carrier.Add(new Carrier { FrequencyOffset = 1.5e6, State = true });
            ((ArbChannelSettings)app.Items[1]).WaveformSetup.QuadratureAngleAdjustment = -2.25;
            ((SignalGeneratorNavigator)((ArbChannelSettings)app.Items[1]).HardwareSetup.Instruments[0]).Amplitude = -12.5;
            return app;
        }

        [Fact]
        public void SettingsRoundTripThroughCompactBytes()
        {
            var app = TwoChannels();
            // No SerializationSettings are passed here, so no method context travels with the
            // bytes; RecordedMethodContextIsReplayed covers that case.
            byte[] bytes = SaveRecallHelper.SaveToBytes("Project", typeof(AppSettings), app, null);
            var back = (AppSettings)SaveRecallHelper.RecallFromBytes(typeof(AppSettings), bytes, null);
            Assert.Equal(2, back.Items.Count);
            AssertRecalled(app, back);
        }

        // Live instrument values (queries) can't be compared offline: the navigators' own values are.
        static void AssertRecalled(AppSettings app, object back)
        {
            Assert.True(new PropertyChecker { IgnoredProperties = new[] { "Instruments" } }.ArePropertiesEqual(app, back));
            var sg = (SignalGeneratorNavigator)((ArbChannelSettings)((AppSettings)back).Items[1]).HardwareSetup.Instruments[0];
            Assert.Equal(-12.5, sg.Amplitude);
        }

        [Fact]
        public void SettingsRoundTripThroughFile()
        {
            var app = TwoChannels();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                // The trailing "name=value" text becomes an attribute of the saved root element,
                // as the next assertion reads back.
                SaveRecallHelper.SaveToFile(file, typeof(AppSettings), app, null, "mask=sub-system");
                Assert.Equal("sub-system", (string)XDocument.Load(file).Root.Attribute("mask"));
                var back = SaveRecallHelper.RecallFromFile(file, typeof(AppSettings), null);
                AssertRecalled(app, back);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void RemoteMessageRoundTrip()
        {
            // Name, command, format and binary payload must all survive Serialize followed by
            // Deserialize.
            var message = new RemoteMessage("Play") { Command = "RUN", Format = DataFormat.Bin, Data = new byte[] { 1, 2, 3 } };
            var back = RemoteMessage.Deserialize(message.Serialize());
            Assert.Equal("Play", back.Name);
            Assert.Equal("RUN", back.Command);
            Assert.Equal(DataFormat.Bin, back.Format);
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])back.Data);
            // Five arbitrary bytes are not a valid message, and Deserialize returns null for them
            // instead of throwing.
            Assert.Null(RemoteMessage.Deserialize(new byte[] { 1, 2, 3, 4, 5 }));
        }

        [Fact]
        public void RecordedMethodContextIsReplayed()
        {
            var project = new ArbProject();
            project.Reset(2);
            MethodContext recorded = null;
            // The handler keeps only the latest context raised, and the captured variable is
            // reused later, when the IsArb change replaces it.
            project.ValueChanged += (s, c) => recorded = c;
            ((ArbChannelSettings)project.Proxy.Items[1]).WaveformSetup.WaveformName = "Replayed";

            // The recorded context is saved with the settings and comes back in the fresh
            // SerializationSettings that the recall fills in.
            byte[] bytes = SaveRecallHelper.SaveToBytes("Project", typeof(AppSettings), project.Target,
                new SerializationSettings { MethodContext = recorded });
            var settings = new SerializationSettings();
            SaveRecallHelper.RecallFromBytes(typeof(AppSettings), bytes, settings);

            var other = new ArbProject();
            other.Reset(2);
            var replay = settings.MethodContext;
            // Activate rebinds the recalled context to the second project's default context.
            // Invoking its method with its stored parameter then repeats the edit on that
            // project's second channel.
            Assert.True(replay.Activate(other.DefaultContext));
            replay.Method.Invoke(replay.Target, replay.Parameter);
            Assert.Equal("Replayed", ((ArbChannelSettings)other.Target.Items[1]).WaveformSetup.WaveformName);

            // A member of the root settings has a path of one segment.
            project.Proxy.IsArb = true;
            // recorded now holds the IsArb change, because the ValueChanged handler replaced the
            // earlier context.
            bytes = SaveRecallHelper.SaveToBytes("Project", typeof(AppSettings), project.Target,
                new SerializationSettings { MethodContext = recorded });
            settings = new SerializationSettings();
            SaveRecallHelper.RecallFromBytes(typeof(AppSettings), bytes, settings);
            Assert.True(settings.MethodContext.Activate(other.DefaultContext));
            // For a member of the root, the activated target is the other project's root settings
            // object itself.
            Assert.Same(other.Target, settings.MethodContext.Target);
        }

        [Fact]
        public void CorruptInputIsRejected()
        {
            // "<Project/>" is packed with Function.Compress, and recalling those bytes throws
            // XmlException rather than returning null.
            using (var plain = new MemoryStream(Encoding.UTF8.GetBytes("<Project/>")))
            using (var packed = new MemoryStream())
            {
                plain.Seek(0, SeekOrigin.End);
                Function.Compress(plain, packed);
                Assert.Throws<XmlException>(() => SaveRecallHelper.RecallFromBytes(typeof(AppSettings), packed.ToArray(), null));
            }
            // A missing file throws FileNotFoundException. An existing file with truncated XML
            // yields null instead, so the file path treats malformed content differently from the
            // byte path above.
            Assert.Throws<FileNotFoundException>(() => SaveRecallHelper.RecallFromFile("/nonexistent/x.xml", typeof(AppSettings), null));
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<AppSettings><Channels>");
                Assert.Null(SaveRecallHelper.RecallFromFile(file, typeof(AppSettings), null));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void TypesAreFoundForRecall()
        {
            // The first entry's FullName names a different namespace, yet lookup by assembly and
            // short Name still finds ArbChannelSettings. The dictionary is keyed by short name,
            // and the extra type array adds Carrier under its Name.
            var infos = new Collection<TypeInfo>
            {
                new TypeInfo { AssemblyName = "Agilent.SS.Framework", Name = "ArbChannelSettings", FullName = "Old.Namespace.ArbChannelSettings" },
                new TypeInfo { AssemblyName = "mscorlib", Name = "Int32", FullName = "System.Int32" },
            };
            var dict = SaveRecallHelper.BuildTypeDictionary(infos, new[] { typeof(Carrier) });
            Assert.Equal(typeof(ArbChannelSettings), dict["ArbChannelSettings"]);
            Assert.Equal(typeof(int), dict["Int32"]);
            Assert.Equal(typeof(Carrier), dict["Carrier"]);
        }

        [Fact]
        public void XmlSerializerIsCachedPerType()
        {
            // A second request for the same type returns the same instance, and the cached
            // serializer round-trips a TypeInfo.
            var xs = XmlSerializerCache.GetXmlSerializer(typeof(TypeInfo));
            Assert.Same(xs, XmlSerializerCache.GetXmlSerializer(typeof(TypeInfo)));
            var text = new StringWriter();
            xs.Serialize(text, new TypeInfo { Name = "N" });
            Assert.Equal("N", ((TypeInfo)xs.Deserialize(new StringReader(text.ToString()))).Name);
        }

        [Fact]
        public void XElementExtensionsFindAndParse()
        {
            var root = XElement.Parse("<r><A>7</A><B>x</B><B>y</B><C>Bin</C></r>");
            // Parse falls back to the default in three cases: the element is missing (Z), it is
            // repeated with non-numeric text (B), or its text does not parse as the default's type
            // (C holds "Bin", not a double).
            Assert.Equal(7, root.Parse(5, "A"));
            Assert.Equal(5, root.Parse(5, "Z"));
            Assert.Equal(5, root.Parse(5, "B"));
            Assert.Equal(2.5, root.Parse(2.5, "C"));
            Assert.Equal(7, root.Read("A", 0));
            Assert.Equal(7, root.Read("A", typeof(int)));
            Assert.Equal(DataFormat.Bin, root.FindSubElement("C").Parse(typeof(DataFormat)));
            Assert.Equal(DataFormat.Bin, root.Parse(DataFormat.Xml, "C"));
            // "B 2" picks the second B by a one-based occurrence number. The integer overload
            // indexes children from zero, so 1 is the first B after A.
            Assert.Equal("y", root.FindSubElement("B 2").Value);
            Assert.Equal("x", root.FindSubElement(1).Value);
            // Children counts only elements. The comment and the text nodes x and y in the mixed
            // example are skipped, leaving A and B.
            Assert.Equal(4, root.Children().Count);
            var mixed = XElement.Parse("<r><!-- c -->x<A/>y<B/></r>").Children();
            Assert.Equal(2, mixed.Count);
            Assert.Equal("B", mixed[1].Name.LocalName);
            // FindOrCreateSubElement creates D and its child E as a nested path, and the type id
            // written on E reads back.
            root.FindOrCreateSubElement("D", "E").SetTypeId("Int32");
            Assert.Equal("Int32", root.Element("D").Element("E").GetTypeId());
            root.SetAttribute("v", "1");
            Assert.Equal("1", root.ReadAttribute("v"));
        }
    }
}
