/*
 * Tests of CustomRegex, whose replacement template adds $(${group}?=text) blocks to the .NET
 * replacement syntax. They compare results with Regex.Replace where no block is present.
 */
using System.Text.RegularExpressions;
using FennoNor.Utility.RegexExtensions;
using Xunit;

namespace FennoNor.Utility.Tests
{
    public class CustomRegexTests
    {
        private const string Pattern = @"(?<num>\d+)(?<unit>[a-z]+)?";

        [Fact]
        public void BlockIsKeptWhenItsGroupMatchedAndDroppedWhenNot()
        {
            // In "12kg", unit matched, so both brackets are kept; in "7", unit did not match, so
            // both are dropped.
            var regex = new CustomRegex(Pattern, "$(${unit}?=<)${num}$(${unit}?=>)");
            Assert.Equal("<12> and 7", regex.Replace("12kg and 7"));
        }

        [Fact]
        public void TemplateWithoutBlockReplacesAsRegexReplace()
        {
            var regex = new CustomRegex(Pattern, "${unit}:${num}:${num}");
            // With no block, the output must match Regex.Replace given the same pattern and
            // template.
            Assert.Equal(Regex.Replace("12kg and 7", Pattern, "${unit}:${num}:${num}"), regex.Replace("12kg and 7"));
            // Set after a template with a block, it drops that block.
            regex = new CustomRegex(Pattern, "$(${unit}?=<)${num}");
            regex.SetReplacement("${unit}:${num}:${num}");
            Assert.Equal(Regex.Replace("12kg and 7", Pattern, "${unit}:${num}:${num}"), regex.Replace("12kg and 7"));
        }

        [Fact]
        public void EveryOccurrenceOfAGroupTokenIsReplaced()
        {
            var regex = new CustomRegex(Pattern, "$(${unit}?=<)${num}$(${unit}?=>)|${num}${unit}${unit}");
            // Each ${num} and ${unit} is filled, so "12kg" gives "<12>|12kgkg", and "7", with an
            // empty unit, gives "7|7".
            Assert.Equal("<12>|12kgkg and 7|7", regex.Replace("12kg and 7"));
            // A value holding its own token is put in once, not expanded again.
            regex = new CustomRegex(@"(?<t>\$\{t\})", "$(${t}?=[)${t}${t}$(${t}?=])");
            // Group t captures the literal "${t}", and the template inserts it twice between the
            // kept brackets.
            Assert.Equal("[${t}${t}]", regex.Replace("${t}"));
        }
    }
}
