using System;
using System.Collections.Generic;
using OpenPop.Mime;

namespace OpenPop.Mime.Traverse {
	/// <summary>
	/// <para>
	/// Finds all <see cref="MessagePart"/>s that are attachments.
	/// These are all the <see cref="MessagePart"/>s with
	/// the <see cref="MessagePart.IsAttachment"/> flag set to true.
	/// </para>
	/// </summary>
	internal class AttachmentFinder : MultipleMessagePartFinder {
		/// <inheritdoc />
		protected override List<MessagePart> CaseLeaf(MessagePart messagePart) {
			if (messagePart == null)
				throw new ArgumentNullException("messagePart");

			// A leaf contributes at most one part, hence capacity one; non-attachments yield an
			// empty list rather than null.
			var list = new List<MessagePart>(1);

			// Add it if it is an attachment
			if (messagePart.IsAttachment)
				list.Add(messagePart);

			return list;
		}
	}
}
