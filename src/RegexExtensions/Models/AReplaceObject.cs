/*
 * Records that CustomRegex builds while parsing a replacement template;
 * ReplaceObjectGroupCondition holds one conditional block.
 */
namespace FennoNor.Utility.RegexExtensions.Models
{
    public abstract class AReplaceObject
    {
    }

    public class ReplaceObject : AReplaceObject
    {
        public string Value { get; set; }
    }

    public class ReplaceObjectGroupCondition : AReplaceObject
    {
        /// <summary>
        /// Index and Length locate the whole block in the original template.
        /// </summary>
        public int Index { get; set; }
        public int Length { get; set; }
        public string ConditionValue { get; set; }
        public string Condition { get; set; }
        public string Values { get; set; }
    }
}
