/*
 * Delegate for editing query prompts, given an IntPtr parent and event arguments.
 */
using System;
using System.Data.Common;
using TorraTia.ConnectionDialog;

namespace TorraTia
{
	public delegate void EditQueryPromptsEventHandler(IntPtr parent, QueryPromptEventArgs e);
}
