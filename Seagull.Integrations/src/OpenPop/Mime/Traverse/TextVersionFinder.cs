using System;

namespace OpenPop.Mime.Traverse
{
	/// <summary>
	/// <para>
	/// A <see cref="MessageTraverser{T}"/> that finds all the text messageParts in any
	/// specific part of a <see cref="Message"/>.
	/// </para>
	/// <para>
	/// All the <see cref="MessagePart"/>s that this traverser finds is such that
	/// they have <see cref="MessagePart.IsText"/> = true
	/// </para>
	/// </summary>
	internal class TextVersionFinder : MultipleMessagePartFinder {
        /// <summary>
        /// Cases the leaf.
        /// </summary>
        /// <param name="messagePart">The message part.</param>
        protected override System.Collections.Generic.List<MessagePart> CaseLeaf(MessagePart messagePart)
        {
            // Returns an empty list rather than null for non-text parts, so the merge step can add
            // it without checks.
            if (messagePart == null) {
                throw new ArgumentNullException("messagePart");
            }

            // Capacity 1 because a leaf contributes at most itself.
            System.Collections.Generic.List<MessagePart> list = new System.Collections.Generic.List<MessagePart>(1);
			if (messagePart.IsText)
				list.Add(messagePart);
			return list;
		}
	}
}
