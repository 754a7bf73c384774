/*
 * Checks the license-expression evaluator against a comma-separated list of installed licenses and
 * a name-to-version map of subscriptions. A leaf first matches installed entries as text and then
 * as a wildcard pattern. A short leaf such as "-656" takes the model written on its left, and &
 * binds tighter than |. The rewriting test calls CreateBinTree, MakeFullName, Substitute and
 * Simplify in that order, and then prints the tree back with GetExpression.
 */
using System;
using System.Collections.Generic;
using Agilent.SS.Framework;
using Xunit;

namespace Agilent.SS.Framework.Tests
{
    public class LicenseCheckerTests
    {
        const string Installed = "N5182B-UNT,N5182B-656,N5172B-UNV";
        static readonly Dictionary<string, int> NoSubscriptions = new Dictionary<string, int>();

        [Fact]
        public void CheckEvaluatesInstalledLicensesAndSubscriptions()
        {
            // The constructor that takes a ready dictionary skips text parsing: D1001 is held at
            // version 11.
            var checker = new LicenseChecker("N5182B-UNT,N5182B-656",
                new Dictionary<string, int> { { "D1001", 11 } });
            Assert.True(checker.Check("N5182B-UNT&-656", ""));
            Assert.False(checker.Check("N5182B-UNV", null));
            // A subscription leaf "name:version" holds when the stored version is at least the one
            // asked for: 11 satisfies 11 here, but 12 fails on the next line.
            Assert.True(checker.Check("N5182B-UNV", "D1001:11"));
            Assert.False(checker.Check("N5182B-UNV", "D1001:12"));
        }

        [Fact]
        public void LeavesMatchAsTextThenWithWildcards()
        {
            // A bare "UNT" is found as text inside an installed entry before any wildcard is
            // tried.
            Assert.True(LicenseChecker.IsInstalled(Installed, "UNT"));
            Assert.True(LicenseChecker.IsInstalled(Installed, "N5182B-6##"));
            Assert.True(LicenseChecker.IsInstalled(Installed, "N5182B-U?T"));
            // "@" matches the U of UNT, but on the next line it cannot stand for the 5 of 656.
            Assert.True(LicenseChecker.IsInstalled(Installed, "N5182B-@NT"));
            Assert.False(LicenseChecker.IsInstalled(Installed, "N5182B-6@6"));
            // The last two cases fix the meaning of "~": it finds a match within the -656 entry
            // but not against the -UNV entry.
            Assert.True(LicenseChecker.IsInstalled(Installed, "N5182B-~5"));
            Assert.False(LicenseChecker.IsInstalled(Installed, "N5172B-~NV"));
        }

        [Fact]
        public void AndBindsTighterThanOrAndShortLeavesTakeTheModelOnTheirLeft()
        {
            Func<string, bool> valid = e => LicenseChecker.IsValid(Installed, NoSubscriptions, e, null);
            // This reads as (UNU & 656) | UNT: UNU is not installed, and the OR with the installed
            // UNT still holds.
            Assert.True(valid("N5182B-UNU&-656|-UNT"));
            Assert.False(valid("N5182B-UNU&(-656|-UNT)"));
            Assert.True(valid("((N5182B-UNU|-UNT))&-656"));
            // "-UNV" becomes N5182B-UNV, which is not installed (N5172B-UNV is).
            Assert.False(valid("N5182B-UNT&-UNV"));
        }

        [Fact]
        public void EnableOnlyOrSubscriptionDecides()
        {
            var subs = new Dictionary<string, int> { { "D1001", 11 } };
            Assert.True(LicenseChecker.IsValid(Installed, subs, "N5182B-UNX", ""));
            Assert.False(LicenseChecker.IsValid(Installed, subs, null, null));
            // Enable is empty here, so the subscription expression decides: UNT is installed and
            // version 11 meets D1001:10.
            Assert.True(LicenseChecker.IsValid(Installed, subs, "", "N5182B-UNT&D1001:10"));
            Assert.False(LicenseChecker.IsValid(Installed, subs, "", "N5182B-UNX&D1001:10"));
            Assert.False(LicenseChecker.IsValid(Installed, subs, "", "D2002:1"));
            // A subscription leaf is not allowed in the enable expression and is refused with
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => LicenseChecker.IsValid(Installed, subs, "D1001:11", null));
        }

        [Fact]
        public void SubscriptionTextKeepsTheHighestVersionPerName()
        {
            var checker = new LicenseChecker(Installed,
                "Name: D1001 Ver: 1.1 Bin: 2\r\nName: D1001   Ver: 1.3 Bin: 2\nName: D1001 Ver: 1.2 Bin: 1\n" +
                "Name: D2002 Ver: 2\nName: D3003 Ver: x Bin: 1\n");
            // Version 1.3 is stored as 13, the highest of 1.1, 1.3 and 1.2. The D2002 and D3003
            // lines leave no entry. Both \r\n and \n line ends and extra spaces are accepted.
            Assert.Equal(new Dictionary<string, int> { { "D1001", 13 } }, checker.SubscriptionDictionary);
            Assert.True(checker.Check(null, "D1001:13"));
            Assert.False(checker.Check(null, "D1001:14"));
        }

        [Fact]
        public void ExpressionsAreRewrittenForTheInstalledLicenses()
        {
            string text = "(N5182B-UNT|-UNU)&-656";
            var tree = LicenseChecker.CreateBinTree(text, 0, text.Length - 1);
            // MakeFullName gives each short leaf the model on its left, so -UNU and -656 become
            // full names.
            LicenseChecker.MakeFullName(tree, null);
            Assert.Equal("(N5182B-UNT|N5182B-UNU)&N5182B-656", LicenseChecker.GetExpression(tree));
            // Substitute sets every leaf matching the regular expression to false, and Simplify
            // then drops the false branch of the OR together with its parentheses.
            LicenseChecker.Substitute(tree, "^N5182B-UNU$", false);
            LicenseChecker.Simplify(tree);
            Assert.Equal("N5182B-UNT&N5182B-656", LicenseChecker.GetExpression(tree));

            Assert.Equal("N5182B-UNT", LicenseChecker.RemoveNotInstalledLicenseNodes("N5182B-UNT|-UNU", Installed));
            // The AND fails because -UNU is not installed. The whole expression then becomes the
            // fixed pattern shown, not an empty string.
            Assert.Equal("N7699A-D##", LicenseChecker.RemoveNotInstalledLicenseNodes("N5182B-UNU&-UNT", Installed));
            Assert.Equal("N7699A-D##|N5182B-656", LicenseChecker.Combine("N5182B-UNT|-U01", "N5182B-656"));
            Assert.Equal("N7699A-D##|N5182EMBC-TRL|N5182EMBC|(N5182B-???&N5182EMIC)", LicenseChecker.ConvertToEmbc("N5182B-TRL|-UNT"));
        }
    }
}
