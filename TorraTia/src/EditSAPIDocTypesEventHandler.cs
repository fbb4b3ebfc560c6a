/*
 * Delegate for editing SAP IDoc types, given an IntPtr parent and arguments.
 */
using System;
using System.Data.Common;

namespace TorraTia
{
	public delegate void EditSAPIDocTypesEventHandler(IntPtr parent, SAPIDocTypeEditEventArgs e);
}
