/*
 * Visits every segment reachable through Sibling and Child links, calling the callback on each
 * node first, then walking its sibling chain before its children, unlike FindParserSegment's
 * child-first order.
 */
using System;

namespace Seagull.Data.SAPIDocFileClient
{
    public static class ParserSegmentExtensions
    {
        public static void WalkTree(this ParserSegment segment, Action<ParserSegment> OnWalk)
        {
            if (segment == null ||
                OnWalk == null)
            {
                return;
            }
            OnWalk(segment);
            if (segment.Sibling != null)
            {
                WalkTree(segment.Sibling, OnWalk);
            }
            if (segment.Child != null)
            {
                WalkTree(segment.Child, OnWalk);
            }
        }
    }
}
