/*
 * Builds display markup for a progress bar by filling named placeholders in a caller-supplied
 * template.
 */
using System;

using XtremeSuiteControls;

namespace Maestro.Application.Controls
{
    public static class MarkupUtility
    {
        /// <summary>
        /// Replaces {Text}, {Remaining} and {Used}. For example, "{Text}: {Used}/{Remaining}" with
        /// "Jobs", position 3 and total 10 becomes "Jobs: 3/7". A position greater than the total
        /// makes Remaining negative.
        /// </summary>
        public static string GenerateProgressBar(string template, string displayText, int position, int total)
        {
            int capacity = total - position;
            template = template.Replace("{Text}", displayText);
            template = template.Replace("{Remaining}", capacity.ToString());
            template = template.Replace("{Used}", position.ToString());
            return template;
        }
    }
}
