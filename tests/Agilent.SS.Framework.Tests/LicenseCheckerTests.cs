using System.Collections.Generic;
using Agilent.SS.Framework;
using Xunit;

namespace Agilent.SS.Framework.Tests
{
    public class LicenseCheckerTests
    {
        [Fact]
        public void CheckEvaluatesInstalledLicensesAndSubscriptions()
        {
            var checker = new LicenseChecker("N5182B-UNT,N5182B-656",
                new Dictionary<string, int> { { "D1001", 11 } });
            Assert.True(checker.Check("N5182B-UNT&-656", ""));
            Assert.False(checker.Check("N5182B-UNV", null));
            Assert.True(checker.Check("N5182B-UNV", "D1001:11"));
            Assert.False(checker.Check("N5182B-UNV", "D1001:12"));
        }
    }
}
