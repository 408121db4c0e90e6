/*
 * Extends Regex with conditional blocks in the replacement template. Setting a replacement parses
 * it for blocks of the form $(${name}?=text) or $(${name}=?text) and records each block's position
 * and contents. For every match, Replace then keeps a block's text only when the named group
 * captured something, drops the tokens of groups that captured nothing and fills in the rest.
 * Templates without blocks use the ordinary .NET substitution.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FennoNor.Utility.RegexExtensions.Models;

namespace FennoNor.Utility.RegexExtensions
{
    public class CustomRegex : Regex
    {
        /// <summary>
        /// Paired with replaceObjects, which DefineReplacement rebuilds on every change; a
        /// CustomRegex built from a pattern alone has neither until SetReplacement runs.
        /// </summary>
        private string replacement;
        private List<AReplaceObject> replaceObjects;

        public CustomRegex(string pattern) : base(pattern)
        {
        }

        public CustomRegex(string pattern, string replacement) : base(pattern)
        {
            this.replacement = replacement;
            DefineReplacement();
        }

        public void SetReplacement(string replacement)
        {
            this.replacement = replacement;
            DefineReplacement();
        }

        /// <summary>
        /// Requires a replacement: with none set, the base Replace receives null and throws.
        /// </summary>
        public string Replace(string input)
        {
            if (replaceObjects != null && replaceObjects.Count > 0)
            {
                return Regex.Replace(input, pattern, match =>
                {
                    var tempReplacement = replacement;
                    // Group values are keyed as ${name} tokens; groups that captured nothing are
                    // listed separately so their tokens can be removed.
                    var groupValues = new Dictionary<string, string>();
                    var groupNames = new List<string>();
                    foreach (var group in match.Groups)
                        if (group is Group g)
                            if (!string.IsNullOrEmpty(g.Value))
                                groupValues.Add($"${{{g.Name}}}", g.Value);
                            else
                                groupNames.Add($"${{{g.Name}}}");
                    // Block positions were recorded against the original template, so shift holds
                    // how many characters earlier edits removed. For example, in "a$(${x}?=Y)b"
                    // the 10-character block at index 1 becomes "Y" when x matched, giving "aYb"
                    // and shift 9; otherwise it is removed, giving "ab" and shift 10.
                    var shift = 0;
                    foreach (var replaceObject in replaceObjects)
                    {
                        if (replaceObject is ReplaceObjectGroupCondition obj)
                        {
                            tempReplacement = tempReplacement.Remove(obj.Index - shift, obj.Length);
                            var dif = obj.Length;
                            if (groupValues.ContainsKey(obj.ConditionValue))
                            {
                                tempReplacement = tempReplacement.Insert(obj.Index - shift, obj.Values);
                                dif -= obj.Values.Length;
                            }
                            shift += dif;
                        }
                    }
                    // Unmatched group tokens are dropped from the template; every occurrence of
                    // each is removed.
                    foreach (var groupName in groupNames)
                    {
                        tempReplacement = tempReplacement.Replace(groupName, "");
                    }
                    // Every occurrence of each matched token is substituted with the group value
                    // in one pass, so a value holding its own token is not expanded again.
                    foreach (var name in groupValues.Keys)
                    {
                        tempReplacement = tempReplacement.Replace(name, groupValues[name]);
                    }
                    return tempReplacement;
                });
            }
            return Replace(input, replacement);
        }

        /// <summary>
        /// Block parsing uses the static Regex.Match with its own pattern, not this instance's
        /// pattern. (?n) keeps only named groups, and the close-open balancing group plus the final
        /// conditional reject a block whose parentheses do not balance.
        /// </summary>
        private void DefineReplacement()
        {
            replaceObjects = new List<AReplaceObject>();
            var match = Match(replacement,
                @"(?n)(?<block>((?<open>(\$\()(?<cval>\$\{[^\$\{\}\(\)]+\})(?<cond>(\?=|=\?))(?<value>[^\)]*)))+(?<close-open>(\))+)*)(?(open)(?!))");
            if (match.Success)
            {
                var tempMatch = match;
                var lastIndex = 0;
                // Fill returns the next match; the loop stops at the empty match that NextMatch
                // gives once no more blocks are found.
                do
                {
                    tempMatch = Fill(tempMatch, replaceObjects, replacement, ref lastIndex);
                } while (!string.IsNullOrEmpty(tempMatch.Value));
            }
        }

        /// <summary>
        /// Reads the named groups of one block match and records the block only when the token,
        /// condition and text are all non-blank. A block with empty text, such as $(${x}?=), is
        /// therefore not recorded and stays in the template.
        /// </summary>
        private Match Fill(Match match, List<AReplaceObject> replaceObjects, string replacement, ref int lastIndex)
        {
            string cval = null;
            string cond = null;
            var value = "";
            int? index = null;
            int? length = null;
            foreach (var group in match.Groups)
            {
                if (group is Group g)
                {
                    switch (g.Name)
                    {
                        case "cval":
                            cval = g.Value;
                            break;
                        case "cond":
                            cond = g.Value;
                            break;
                        case "value":
                            value = g.Value;
                            break;
                        case "block":
                            index = g.Index;
                            length = g.Length;
                            break;
                    }
                    if (!string.IsNullOrWhiteSpace(cval) && !string.IsNullOrWhiteSpace(cond) &&
                        !string.IsNullOrWhiteSpace(value) && index.HasValue && length.HasValue) break;
                }
            }
            lastIndex = match.Index + match.Length;
            if (!string.IsNullOrWhiteSpace(cval) && !string.IsNullOrWhiteSpace(cond) &&
                !string.IsNullOrWhiteSpace(value) && index.HasValue && length.HasValue)
                replaceObjects.Add(new ReplaceObjectGroupCondition
                {
                    Values = value,
                    ConditionValue = cval,
                    Condition = cond,
                    Index = index.Value,
                    Length = length.Value
                });
            return match.NextMatch();
        }
    }
}
