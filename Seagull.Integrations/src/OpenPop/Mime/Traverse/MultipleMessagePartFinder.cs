using System;
using System.Collections.Generic;

namespace OpenPop.Mime.Traverse
{
	/// <summary>
	/// An abstract traverser whose answer is a list of the <see cref="MessagePart"/>s it finds.
	/// </summary>
	public abstract class MultipleMessagePartFinder : AnswerMessageTraverser<List<MessagePart>>
	{
		/// <summary>
		/// Takes the list of lists and merges them togeather to one list
		/// </summary>		
		protected override List<MessagePart> MergeLeafAnswers(List<List<MessagePart>> leafAnswers) {
            // Each leaf answer is a list of found parts; merging keeps them in traversal order.
            if (leafAnswers == null) {
                throw new ArgumentNullException("leafAnswers");
            }

            List<MessagePart> returnList = new List<MessagePart>();
			// A null inner list would make AddRange throw, so CaseLeaf must always return a list,
			// even an empty one.
			foreach (List<MessagePart> list in leafAnswers) {
			    returnList.AddRange(list);
			}

			return returnList;
		}
	}
}
