/*
 * Tests the property-grid layer over settings objects. One test shows an AppInterceptor proxy in a
 * WinForms PropertyGrid through a filter, then walks the grid rows to check labels, categories,
 * read-only state, hidden rows and the descriptor context. The other tests call the type
 * converters, multi-target descriptor and data elements directly, with no grid. They check
 * formatting with unit prefixes, parsing of prefixes and arithmetic, fallback to the last shown
 * value on bad text, and unit conversions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Agilent.Cdf.Api.UI;
using Agilent.SS.Framework;
using Xunit;

namespace Agilent.SS.Framework.Tests
{
    [Collection("DynamicProxy")]
    public class PropertyGridTests
    {
        /// <summary>
        /// An empty subclass is enough for a concrete provider; the test only checks that the grid
        /// context hands back this same instance.
        /// </summary>
        class Provider : SettingProviderBase
        {
        }

        /// <summary>
        /// Depth-first walk that yields only property rows but descends through every child,
        /// categories included, so a property is found however deeply the grid nests it; the
        /// starting item itself is never yielded.
        /// </summary>
        static IEnumerable<GridItem> Rows(GridItem item)
        {
            foreach (GridItem child in item.GridItems)
            {
                if (child.GridItemType == GridItemType.Property) yield return child;
                foreach (var row in Rows(child)) yield return row;
            }
        }

        [Fact]
        public void PropertyGridShowsAProxiedSettingsObjectWithItsNotesAndFilters()
        {
            var provider = new Provider();
            // The provider is set before GetProxy is called; FindAppSettingProvider is later
            // expected to return this exact instance.
            var proxy = new AppInterceptor { SettingsProvider = provider }.GetProxy(new SignalGeneratorSettings());
            // Notes are written on the proxy before the grid is filled: a display name for
            // Frequency, read-only for Amplitude, and inactive for RfOutputPort, which the grid is
            // then expected to omit.
            Note.Instance.GetParameterState(proxy, "Frequency").DisplayName = "Carrier Frequency";
            ReadOnlyNote.SetValue(proxy, "Amplitude", true);
            ActiveNote.SetValue(proxy, "RfOutputPort", false);
            using (var form = new Form())
            {
                var grid = new PropertyGrid();
                form.Controls.Add(grid);
                form.Show();
                // The first predicate keeps every property except IQSwap; the second picks
                // RFOutputEnabled, which the assertions below expect to appear read-only.
                grid.SelectObject(new PropertyGridFilter(pd => pd.Name != "IQSwap", pd => pd.Name == "RFOutputEnabled"), proxy);

                // SelectedGridItem can be any row, so climb Parent links to the root before
                // collecting rows.
                GridItem root = grid.SelectedGridItem;
                while (root.Parent != null) root = root.Parent;
                // ToDictionary throws on a repeated name, so this also requires each property to
                // appear as exactly one row.
                var rows = Rows(root).ToDictionary(r => r.PropertyDescriptor.Name);
                var frequency = rows["Frequency"];
                Assert.Equal("Carrier Frequency", frequency.Label);
                Assert.Equal("2. Basic", frequency.Parent.Label);
                // A new SignalGeneratorSettings holds 6e9 Hz, which the converter shows as
                // "6.000000000 GHz".
                Assert.Equal("6.000000000 GHz", frequency.PropertyDescriptor.Converter.ConvertToInvariantString(frequency.Value));
                Assert.True(rows["Amplitude"].PropertyDescriptor.IsReadOnly);
                Assert.True(rows["RFOutputEnabled"].PropertyDescriptor.IsReadOnly);
                Assert.False(frequency.PropertyDescriptor.IsReadOnly);
                Assert.False(rows.ContainsKey("RfOutputPort"));
                Assert.False(rows.ContainsKey("IQSwap"));

                // The grid row itself serves as the descriptor context; for a top-level selection
                // the proxy is the component and no parent component exists.
                var context = (ITypeDescriptorContext)frequency;
                Assert.Same(proxy, context.FindComponent());
                Assert.Same(provider, context.FindAppSettingProvider());
                Assert.Null(context.FindComponentParent());
            }
        }

        [Fact]
        public void SeveralTargetsGetUniqueLabelsAndTheirOwnValues()
        {
            var first = new SignalGeneratorSettings { Frequency = 1e9 };
            // With two targets, each property is listed once per target; the duplicate label for
            // the second target gets a trailing space, and each descriptor reads its own target:
            // 1e9 from the first, the default 6e9 from the second.
            var both = new MultiProxyTypeDescriptor(first, new SignalGeneratorSettings());
            var frequencies = TypeDescriptor.GetProperties(both).Cast<PropertyDescriptor>().Where(p => p.Name == "Frequency").ToList();
            Assert.Equal(new[] { "Frequency", "Frequency " }, frequencies.Select(p => p.DisplayName));
            Assert.Equal(new object[] { 1e9, 6e9 }, frequencies.Select(p => p.GetValue(both)));
            Assert.Same(first, both.GetPropertyOwner(frequencies[0]));

            // Both an empty selection and a control that is not a PropertyGrid are rejected with
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new PropertyGrid().SelectObject(new object[0]));
            Assert.Throws<ArgumentOutOfRangeException>(() => new Button().SelectObject(first));
        }

        [Fact]
        public void ClipDoubleConverterRoundTripsUnitPrefixesAndExpressions()
        {
            var c = new SGFrequencyConverter();
            Assert.Equal("1.234567 MHz", c.ConvertToInvariantString(1234567.0));
            Assert.Equal(1234567.0, c.ConvertFromInvariantString("1.234567 MHz"));
            Assert.Equal("0 Hz", c.ConvertToInvariantString(0.0));
            // Parsing accepts a bare prefix ("2.5 M" is 2.5e6) and a lowercase unit ("10 khz" is
            // 1e4).
            Assert.Equal(2.5e6, c.ConvertFromInvariantString("2.5 M"));
            Assert.Equal(1e4, c.ConvertFromInvariantString("10 khz"));
            // The arithmetic is evaluated before prefix scaling: "1+2 kHz" is 3 × 1000 = 3000, and
            // text with no unit is plain Hz, so "2*3+1" is 7.
            Assert.Equal(3000.0, c.ConvertFromInvariantString("1+2 kHz"));
            Assert.Equal(7.0, c.ConvertFromInvariantString("2*3+1"));
        }

        [Fact]
        public void UnparsableTextFallsBackToTheLastShownValue()
        {
            var c = new SGFrequencyConverter();
            // Each converter instance remembers the last value it formatted, and unparsable text
            // returns that value.
            c.ConvertToInvariantString(5e9);
            Assert.Equal(5e9, c.ConvertFromInvariantString("fast"));
            var i = new ClipInt32Converter();
            i.ConvertToInvariantString(42);
            Assert.Equal(42, i.ConvertFromInvariantString("x"));
            // 3000000000 exceeds the Int32 range and is clipped to int.MaxValue instead of
            // failing.
            Assert.Equal(int.MaxValue, i.ConvertFromInvariantString("3000000000"));
        }

        [Fact]
        public void UnitConverterFamilyPicksTheLargestUnit()
        {
            // -0.0015 V uses milli, the largest unit that still gives a magnitude of at least one:
            // -1.50 mV.
            Assert.Equal("-1.50 mV", new VoltageConverter<Digit.D5>().ConvertToInvariantString(-0.0015));
            Assert.Equal(2.5e-9, new SGShortTimeConverter().ConvertFromInvariantString("2.5 ns"));
            Assert.Equal("1.250 kbit/s", new BitrateConverter<Digit.D0>().ConvertToInvariantString(1250.0));
        }

        [Fact]
        public void CdfBitRateConverterReadsAndWritesBitPerSecond()
        {
            var c = new BitRateConverter();
            Assert.Equal("2 kbit/s", c.ConvertToInvariantString(2000.0));
            Assert.Equal(3000.0, c.ConvertFromInvariantString("3 kbit/s"));
            // "3 furlongs" cannot be read, so the result falls back to 2000, the last value this
            // instance formatted.
            Assert.Equal(2000.0, c.ConvertFromInvariantString("3 furlongs"));
        }

        [Fact]
        public void DataElementsConvertBetweenUnits()
        {
            var angle = new DegreeDataElement(0, AngleUnit.Radian, new FixedAccuracy(3));
            // The angle element works in radians, so 180 degrees comes in as π and π goes out as
            // 180.
            Assert.Equal(Math.PI, angle.ConvertFrom(180, AngleUnit.Degree), 9);
            Assert.Equal(180, angle.ConvertTo(Math.PI, AngleUnit.Degree), 9);
            var speed = new SpeedDataElement(0, SpeedUnit.MetersPerSecond, new FixedAccuracy(1));
            // 36 km/h divided by 3.6 gives 10 m/s.
            Assert.Equal(10, speed.ConvertFrom(36, SpeedUnit.KilometersPerHour), 9);
            var limit = new MarkerLimitDataElement(0, new FixedAccuracy(1), new FixedAccuracy(2), 0, 200);
            // With a 0 to 200 range, 50 percent converts to 100.
            Assert.Equal(100.0, limit.ConvertFrom(50, MarkerLimitUnitsEnum.Percentage));
            Assert.Equal(0, limit.ConvertTo(100, MarkerLimitUnitsEnum.dB), 9);
            var dB = new FixedAccuracy(2);
            // The three-argument constructor keeps the dB accuracy instance that was passed in and
            // returns it unchanged.
            Assert.Same(dB, new MarkerLimitDataElement(0, new FixedAccuracy(1), dB).GetAccuracy(MarkerLimitUnitsEnum.dB));
        }

        [Fact]
        public void EnumAndBoolConvertersShowGuiNamesAndOnOff()
        {
            var e = new EnumDescConverter(typeof(AngularVelocityUnit));
            // The enum converter shows GUI names such as "°/s", and parses both a GUI name and a
            // plain member name.
            Assert.Equal("°/s", e.ConvertToInvariantString(AngularVelocityUnit.DegreesPerSecond));
            Assert.Equal(AngularVelocityUnit.RadiansPerSecond, e.ConvertFromInvariantString("rad/s"));
            Assert.Equal(AngularVelocityUnit.DegreesPerSecond, e.ConvertFromInvariantString("DegreesPerSecond"));
            Assert.Equal("On", BoolOnOffDescConverter.Instance.ConvertToInvariantString(true));
            Assert.False((bool)BoolOnOffDescConverter.Instance.ConvertFromInvariantString("Off"));
        }

        [Fact]
        public void DescriptionsComeFromTheEmbeddedResources()
        {
            // Both RtfDescriptionAttribute and the ordinary Description are expected to carry text
            // loaded from embedded resources.
            var state = TypeDescriptor.GetProperties(typeof(LicenseEntry))["State"];
            var rtf = (RtfDescriptionAttribute)state.Attributes[typeof(RtfDescriptionAttribute)];
            Assert.Equal("State.", rtf.Description);
            var amplitude = TypeDescriptor.GetProperties(typeof(SignalGeneratorNavigator))["RelativeAmplitude"];
            Assert.Equal("Relative Amplitude.", amplitude.Description);
        }
    }
}
