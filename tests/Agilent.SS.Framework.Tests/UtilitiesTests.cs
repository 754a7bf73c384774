/*
 * Tests the framework utilities that need no instrument: Complex arithmetic and ordering, PN
 * sequence generators, the growable Fifo ring, BuildDate, the Tools file helpers, ObjectDumper's
 * console output, and extensions on dictionaries, Hashtable and Collection. Each test builds its
 * own data and checks exact outputs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Agilent.SS.Framework;
using Agilent.SS.Framework.Engine;
using Xunit;

namespace Agilent.SS.Framework.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void ComplexArithmeticAndMagnitudeOrder()
        {
            var a = new Complex(1, 2);
            var b = new Complex(3, -1);
            // (1+2i)(3-i) = 3 - i + 6i - 2i² = 5 + 5i.
            Assert.Equal(new Complex(5, 5), a * b);
            Assert.Equal(new Complex(4, 1), a + b);
            Assert.Equal(new Complex(-2, 3), a - b);
            var q = (a * b) / b;
            Assert.Equal(1, q.Real, 12);
            Assert.Equal(2, q.Imaginary, 12);
            // sqrt(3² + 4²) = sqrt(25) = 5.
            Assert.Equal(5, new Complex(3, 4).Magnitude);
            Assert.Equal(new Complex(1, -2), a.Conjugate);
            // Ordering is by magnitude only: (3,4) and (0,5) are neither < nor >, yet not ==.
            Assert.False(new Complex(3, 4) < new Complex(0, 5));
            Assert.False(new Complex(3, 4) == new Complex(0, 5));
            Assert.True(new Complex(1, 0) < new Complex(0, 2));
            // Parse reads the "a+bi" form with exponents under the invariant culture.
            Assert.Equal(new Complex(1e-3, 2e-4), Complex.Parse("1e-3+2e-4i", CultureInfo.InvariantCulture));
        }

        [Fact]
        public void Pn9SequenceHasKnownStartAndPeriod()
        {
            // x^9 + x^5 + 1 from an all-ones register, packed most significant bit first.
            Assert.Equal(new byte[] { 0xFF, 0x83, 0xDF }, new DataSourcePN(9).GetByte(3).ToArray());

            // 1022 bits are two full periods of 2^9 - 1 = 511. A maximal-length sequence has 2^8 =
            // 256 ones per period, and 255 is not a period.
            byte[] bits = new PN(9).Generate(1022).ToArray();
            Assert.Equal(bits.Take(511), bits.Skip(511));
            Assert.Equal(256, bits.Take(511).Count(b => b == 1));
            Assert.NotEqual(bits.Take(255), bits.Skip(255).Take(255));

            // A register with inv set inverts a run shorter than its length too.
            Assert.Equal(new PN(15).Generate(200).Take(10).ToArray(), new PN(15).Generate(10).ToArray());

            // A shift given to the constructor advances the start, also past the output length.
            Assert.Equal(bits.Skip(3).Take(20), new PN(9, 3).Generate(20).ToArray());
            // A shift of 30 is larger than the 20 bits produced and still advances the start.
            Assert.Equal(bits.Skip(30).Take(20), new PN(9, 30).Generate(20).ToArray());

            // The truncated form repeats its first 10 bits: 1111111110 1111111110 ...
            var truncated = new DataSourceTruncatedPN(9, true, 10);
            Assert.Equal(new byte[] { 0xFF, 0xBF, 0xEF, 0xFB, 0xFE }, truncated.GetByte(5).ToArray());
            Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 1 }, truncated.GetBit(12).ToArray());
        }

        [Fact]
        public void FifoKeepsOrderWhileGrowingAndWrapping()
        {
            var fifo = new Fifo<int>();
            // Writing 60 and reading 50 leaves 10 queued.
            fifo.Write(Enumerable.Range(0, 60).ToArray());
            var first = new int[50];
            Assert.True(fifo.Read(first));
            Assert.Equal(Enumerable.Range(0, 50), first);
            // Wraps around the end of the 68-slot ring, then grows past it.
            fifo.Write(Enumerable.Range(60, 100).ToArray());
            // The 10 left plus the 100 new ones make 110, with 50 as the oldest.
            Assert.Equal(110, fifo.Count);
            Assert.Equal(50, fifo[0]);
            Assert.Equal(Enumerable.Range(50, 110), fifo.ToArray());
            // Read() removes the head, leaving 109 values, 51 to 159.
            Assert.Equal(50, fifo.Read());

            // Asking for 200 with 109 queued throws while EnableException is on. With it off, Read
            // fills what it can, returns false and empties the queue.
            Assert.Throws<FifoOutOfRangeException>(() => fifo.Read(new int[200]));
            fifo.EnableException = false;
            var rest = new int[200];
            Assert.False(fifo.Read(rest));
            Assert.Equal(Enumerable.Range(51, 109), rest.Take(109));
            int x;
            // Reading one value from an empty Fifo returns false instead of throwing.
            Assert.False(fifo.Read(out x));
            Assert.Equal(0, fifo.Count);

            // A block pushed in front that crosses the start of the array keeps its order.
            var front = new Fifo<int>();
            front.Write(Enumerable.Range(0, 10).ToArray());
            // After reading 5, the head sits at index 5. Pushing 8 in front moves it back past
            // index 0, so the block wraps to the end of the array.
            front.Read(new int[5]);
            front.Push(Enumerable.Range(100, 8).ToArray());
            Assert.Equal(Enumerable.Range(100, 8).Concat(Enumerable.Range(5, 5)), front.ToArray());
        }

        [Fact]
        public void BuildDateReadsTheLinkerTimestamp()
        {
            string path = typeof(Complex).Assembly.Location;
            // BuildDate takes the assembly's URI. Its date must lie within 25 hours of the file's
            // write time, and MonthAndYear formats it as "MMMM yyyy" in en-US.
            var date = new BuildDate(new Uri(path).AbsoluteUri);
            Assert.True(Math.Abs((date.Value - File.GetLastWriteTime(path)).TotalHours) < 25);
            Assert.Equal(date.Value.ToString("MMMM yyyy", new CultureInfo("en-US")), date.MonthAndYear);
        }

        [Fact]
        public void ToolsDumpArraysAndReadFilesBack()
        {
            string path = Path.GetTempFileName();
            try
            {
                // order {1, 0} prints the transposed table, one row per line.
                Tools.Dump(path, new int[,] { { 1, 2, 3 }, { 4, 5, 6 } }, new[] { 1, 0 });
                // Append writes the separator after every item, including the last, giving "a,b,".
                Tools.Append(path, new List<string> { "a", "b" }, ",");
                Assert.Equal(new[] { "1 4 ", "2 5 ", "3 6 ", "a,b," }, Tools.ReadTextFile(path));

                Tools.WriteBytes(path, new byte[] { 1, 2 });
                Tools.AppendBytes(path, new byte[] { 3 });
                // With a count, ReadBytes returns only that many bytes from the start. A missing
                // file gives an empty array rather than an exception.
                Assert.Equal(new byte[] { 1, 2 }, Tools.ReadBytes(path, 2));
                Assert.Equal(new byte[] { 1, 2, 3 }, Tools.ReadBytes(path));
                Assert.Empty(Tools.ReadBytes(path + ".missing"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Mixes a public field with properties. The dumper lists the field Id after the
        /// properties, as the expected lines show.
        /// </summary>
        public class DumpNode
        {
            public int Id = 7;
            public string Name { get; set; } = "top";
            public DumpNode Child { get; set; }
            public List<int> Items { get; set; } = new List<int> { 1, 2 };
        }

        [Fact]
        public void ObjectDumperWritesMembersToTheGivenDepth()
        {
            var node = new DumpNode { Child = new DumpNode { Name = "kid" } };
            var output = new StringWriter();
            TextWriter old = Console.Out;
            // Output goes to the StringWriter, and the finally block restores the console even if
            // Write throws.
            Console.SetOut(output);
            try
            {
                ObjectDumper.Write(node, 1);
            }
            finally
            {
                Console.SetOut(old);
            }
            string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // Members are padded into columns. A class-typed member prints as "{ }" whether it is
            // set or null, and a list prints as "...". Depth 1 then expands Child and each Items
            // entry one level down, indented two spaces and prefixed with the member name.
            Assert.Equal("Name=top        Child={ }       Items=...       Id=7", lines[0]);
            Assert.Equal("  Child: Name=kid         Child={ }       Items=...       Id=7", lines[1]);
            Assert.Equal("  Items: 1", lines[2]);
            Assert.Equal("  Items: 2", lines[3]);
        }

        [Fact]
        public void GenericCollectionExtensionsCopyAndReadValues()
        {
            var table = new DataTable();
            table.Columns.Add("a", typeof(string));
            table.Columns.Add("b", typeof(string));
            DataRow row = table.Rows.Add("1", DBNull.Value);
            IDictionary<string, string> d = new Dictionary<string, string> { { "b", "old" }, { "c", "keep" } };
            // ReadFrom copies each column. The DBNull in b removes the existing "b" entry instead
            // of storing null.
            d.ReadFrom(row);
            Assert.Equal("1", d["a"]);
            Assert.False(d.ContainsKey("b"));
            Assert.Equal("keep", d.GetValue("c", "x"));
            Assert.Equal("x", d.GetValue("missing", "x"));

            var h = new System.Collections.Hashtable { { "n", 3 }, { "z", null } };
            Assert.Equal(3, h.GetValue("n", 0));
            // A key stored with a null value falls back to the default, 9.
            Assert.Equal(9, h.GetValue("z", 9));
            h.SetValue("s", "t");
            Assert.Equal("t", h.GetValue("s"));
            // A stored string cannot be returned as an int, so GetValue throws
            // InvalidCastException.
            Assert.Throws<InvalidCastException>(() => h.GetValue("s", 0));

            var c = new Collection<int> { 1 };
            c.AddRange(new[] { 2, 3 });
            Assert.Equal(new[] { 1, 2, 3 }, c);
        }
    }
}
