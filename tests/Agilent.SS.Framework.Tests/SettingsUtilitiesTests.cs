/*
 * Covers shared framework utilities: GlobalSettings as a process-wide string option store with
 * typed Parse fallbacks and a type-keyed service registry, and Element as a service bag keyed by
 * type or by name. Further tests check Parser number and expression evaluation, Copy, unwrapping a
 * proxy with Target(), and making non-runtime settings read-only and writable again.
 */
using System;
using System.Text;
using Agilent.SS.Framework;
using Xunit;

namespace Agilent.SS.Framework.Tests
{
    /// <summary>
    /// In xUnit, classes in the same named collection never run in parallel, so these tests share
    /// no timing with the others in "DynamicProxy".
    /// </summary>
    [Collection("DynamicProxy")]
    public class SettingsUtilitiesTests
    {
        [Fact]
        public void GlobalSettingsReadsTypedOptionsWithFallbacks()
        {
            var g = GlobalSettings.Instance;
            // Values are stored as strings. Parse converts them to the type of the fallback and
            // returns the fallback when conversion fails or the key is missing.
            g["t.flag"] = "TRUE"; g["t.int"] = "42"; g["t.bad"] = "x4"; g["t.dbl"] = "-1.5e3";
            // "TRUE" in capitals still parses as true.
            Assert.True(GlobalSettings.Parse("t.flag", false));
            Assert.Equal(42, GlobalSettings.Parse("t.int", 7));
            // "x4" does not parse as an integer, so the fallback 7 is returned.
            Assert.Equal(7, GlobalSettings.Parse("t.bad", 7));
            Assert.Equal(-1500.0, GlobalSettings.Parse("t.dbl", 0.0));
            Assert.Equal(3.0, GlobalSettings.Parse("t.missing", 3.0));
            Assert.Equal("", GlobalSettings.GetText("t.missing"));
            GlobalSettings.InstrumentList = "a,b";
            Assert.Equal("a,b", GlobalSettings.InstrumentList);
            GlobalSettings.HintsEnabled = true;
            Assert.True(GlobalSettings.HintsEnabled);
        }

        [Fact]
        public void GlobalSettingsHoldsServicesByType()
        {
            var service = new StringBuilder("export");
            GlobalSettings.Instance.AddService(typeof(StringBuilder), service);
            Assert.Same(service, GlobalSettings.Instance.GetService(typeof(StringBuilder)));
            // Adding null for a type leaves GetService returning null for it.
            GlobalSettings.Instance.AddService(typeof(StringBuilder), null);
            Assert.Null(GlobalSettings.Instance.GetService(typeof(StringBuilder)));
        }

        [Fact]
        public void ElementIsAServiceBagByTypeOrName()
        {
            var e = new Element();
            Assert.Null(e.GetService("k"));
            // Adding an object without a name files it under its type. The next assertions show it
            // is also reachable by the type's ToString() name.
            e.AddService(new Uri("http://127.0.0.1/"));
            e.AddService("k", 5);
            Assert.NotNull(e.GetService(typeof(Uri)));
            Assert.Same(e.GetService(typeof(Uri)), e.GetService(typeof(Uri).ToString()));
            Assert.Equal(5, e.GetService("k"));
            e.AddService("k", null);
            Assert.Null(e.GetService("k"));
            // A null name is rejected with ArgumentNullException, unlike an unknown name, which
            // returns null.
            Assert.Throws<ArgumentNullException>(() => e.GetService((string)null));
        }

        [Fact]
        public void ParserComputesNumbersAndExpressions()
        {
            // The one shared Parser from Singleton, so all tests use the same instance.
            var p = Singleton<Parser>.Instance;
            Assert.Equal(5, p.Compute("5"));
            // Spaces are accepted as digit grouping, and 5 000 000 000 comes back as a long
            // because it exceeds the int range.
            Assert.Equal(5000000000L, p.Compute("5 000 000 000"));
            Assert.Equal(1000.5, p.Compute("1,000.5"));
            // An expression yields a double (7.0), while a plain integer such as "5" yields an
            // int.
            Assert.Equal(7.0, p.Compute("2*3+1"));
            // An incomplete expression or empty text gives null rather than throwing.
            Assert.Null(p.Compute("2*"));
            Assert.Null(p.Compute(""));
        }

        [Fact]
        public void SettingsCopyIsANewObjectWithTheSameValues()
        {
            var source = new WaveformSetup { WaveformName = "w1", MirrorSpectrum = true };
            var copy = source.Copy();
            Assert.NotSame(source, copy);
            Assert.Equal("w1", copy.WaveformName);
            Assert.True(copy.MirrorSpectrum);
        }

        [Fact]
        public void TargetUnwrapsAProxy()
        {
            var project = new ArbProject();
            project.Reset(1);
            // Proxy is a distinct wrapper. Target() on it returns the wrapped object, and on a
            // plain object returns that object.
            Assert.NotSame(project.Target, project.Proxy);
            Assert.Same(project.Target, project.Proxy.Target());
            Assert.Same(project.Target, project.Target.Target());
        }

        [Fact]
        public void NonRuntimeSettingsAreDisabledAndEnabledAgain()
        {
            var project = new ArbProject();
            project.Reset(1);
            var ws = ((ArbChannelSettings)project.Target.Items[0]).WaveformSetup;
            var context = project.DefaultContext;
            // Comment is marked Immediate, so DisableNonRuntimeSettings leaves it writable while
            // WaveformName becomes read-only.
            context.SetRuntimeMode(ws, "Comment", ApplyMode.Immediate);
            ws.DisableNonRuntimeSettings(context);
            Assert.True(context.GetReadOnly(ws, "WaveformName"));
            Assert.False(context.GetReadOnly(ws, "Comment"));
            ws.EnableNonRuntimeSettings(context);
            Assert.False(context.GetReadOnly(ws, "WaveformName"));
        }
    }
}
