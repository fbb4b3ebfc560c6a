// Stand-in for the OLE DB service components interop library (MSDASC): the Data Links dialog's interface, as callers
// use it on the object they create by its class id (which exists only where Windows' OLE DB is installed).
namespace MSDASC
{
    public interface DataLinks
    {
        int hWnd { get; set; }

        /// <summary>Shows the Data Links dialog on an ADO connection; false when the user cancels.</summary>
        bool PromptEdit(ref object ppADOConnection);
    }
}
