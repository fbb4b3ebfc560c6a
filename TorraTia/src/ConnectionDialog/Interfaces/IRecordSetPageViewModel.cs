/*
 * Describes one record set dialog page, which loads and saves its values and reports whether it
 * may be left or closed.
 */
using TorraTia.ConnectionDialog.ViewModels;
using TorraTia.Interfaces;
using TorraTia.Model;

namespace TorraTia.ConnectionDialog.Interfaces
{
	internal interface IRecordSetPageViewModel
	{
		RecordSetDescriptor RecordSet { get; set; }

		RecordSetPageType PageType { get; set; }

		IConnectionDialogOptions Options { get; }

		DatabaseSetupDialogViewModel SetupDialogParent { get; }

		void LoadPageValues();

		void SavePageValues();

		ValidationActionType CanLeavePage();

		bool CanClosePage();
	}
}
