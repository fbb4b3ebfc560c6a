/*
 * Builds a rule tree whose child rules, simple or nested, are joined by And or Or, and Clone
 * copies that tree deeply.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Seagull.Data.SAPIDocFileClient;
using Seagull.Framework.Diagnostics;

namespace Seagull.Data.SAPIDocFileClient
{
    public class MultilineRule : RepeatingSegmentRule
    {
        public enum CombiningOperator
        {
            And = 0,
            Or = 1,
            AND = And, OR = Or
        }
        [XmlAttributeAttribute()]
        public CombiningOperator CombineWith { get; set; }

        /// <summary>
        /// Each child serializes as a SimpleRule or MultilineRule element, so nested rules are read
        /// back with their concrete type.
        /// </summary>
        [XmlElement(typeof(SimpleRule))]
        [XmlElement(typeof(MultilineRule))]
        public List<RepeatingSegmentRule> Children { get; set; }

        public MultilineRule()
            : base()
        {
            Children = new List<RepeatingSegmentRule>();
        }

        public override object Clone()
        {
            MultilineRule cln = (MultilineRule)MemberwiseClone();
            // MemberwiseClone copied the list reference, so a new list keeps the copy from sharing
            // children with the original.
            cln.Children = new List<RepeatingSegmentRule>();
            if (Children.Count == 0)
            {
                return cln;
            }
            RepeatingSegmentRule tmp;
            foreach (RepeatingSegmentRule child in Children)
            {
                // Cloning each child in turn copies nested trees at every depth.
                tmp = (RepeatingSegmentRule)child.Clone();
                cln.Children.Add(tmp);
            }
            return cln;
        }

    }
}
