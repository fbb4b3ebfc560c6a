using System;
using System.Runtime.InteropServices;

namespace DriverInteropLibrary
{
	/// <summary>
	/// Commands for SetPrinter (PRINTER_CONTROL_*).
	/// </summary>
	internal enum SetPrinterCommand : uint
	{
		Pause = 1,
		Resume = 2,
		Purge = 3
	}

	/// <summary>
	/// Commands for SetJob (JOB_CONTROL_*).
	/// </summary>
	internal enum SetJobCommand : uint
	{
		Pause = 1,
		Resume = 2,
		Restart = 4
	}

	/// <summary>
	/// Driver information: DRIVER_INFO_3 as GetPrinterDriver fills it, followed by the driver directory.
	/// </summary>
	internal unsafe struct PrinterInfo
	{
		public uint cVersion;
		public char* pName;
		public char* pEnvironment;
		public char* pDriverPath;
		public char* pDataFile;
		public char* pConfigFile;
		public char* pHelpFile;
		public char* pDependentFiles;
		public char* pMonitorName;
		public char* pDefaultDataType;
		public char* pDriverDirectory;
	}

	/// <summary>
	/// Opaque native icon handle.
	/// </summary>
	internal struct HICON__ { }

	/// <summary>
	/// Opaque native window handle.
	/// </summary>
	internal struct HWND__ { }

	/// <summary>
	/// The printer's side of the security page: the descriptor parts and names the page shows.
	/// </summary>
	internal unsafe struct ISecurityInformation_Printer
	{
		public char* Dacl, Sacl, Group, Owner, ObjectName, ServerName;

		public char* GetDACL() { return Dacl; }
		public char* GetSACL() { return Sacl; }
		public char* GetGroup() { return Group; }
		public char* GetOwner() { return Owner; }
		public char* GetObjectName() { return ObjectName; }
		public char* GetServerName() { return ServerName; }
	}

	/// <summary>
	/// The Windows spooler, security and shell calls the wrappers make. All return zero (or null) on failure.
	/// </summary>
	internal static unsafe class NativeMethods
	{
		[StructLayout(LayoutKind.Sequential)]
		internal struct PrinterDefaults
		{
			public char* pDatatype;
			public void* pDevMode;
			public uint DesiredAccess;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct Trustee
		{
			public IntPtr pMultipleTrustee;
			public int MultipleTrusteeOperation;
			public int TrusteeForm;
			public int TrusteeType;
			public string ptstrName;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct StockIconInfo
		{
			public uint cbSize;
			public HICON__* hIcon;
			public int iSysImageIndex;
			public int iIcon;
			public fixed char szPath[260];
		}

		[DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int OpenPrinter(string pPrinterName, void** phPrinter, PrinterDefaults* pDefault);
		[DllImport("winspool.drv", SetLastError = true)]
		internal static extern int ClosePrinter(void* hPrinter);
		[DllImport("winspool.drv", EntryPoint = "GetPrinterW", SetLastError = true)]
		internal static extern int GetPrinter(void* hPrinter, uint level, void* pPrinter, uint cbBuf, uint* pcbNeeded);
		[DllImport("winspool.drv", EntryPoint = "SetPrinterW", SetLastError = true)]
		internal static extern int SetPrinter(void* hPrinter, uint level, void* pPrinter, uint command);
		[DllImport("winspool.drv", SetLastError = true)]
		internal static extern int DeletePrinter(void* hPrinter);
		[DllImport("winspool.drv", EntryPoint = "SetJobW", SetLastError = true)]
		internal static extern int SetJob(void* hPrinter, uint jobId, uint level, void* pJob, uint command);
		[DllImport("winspool.drv", EntryPoint = "GetPrinterDriverW", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int GetPrinterDriver(void* hPrinter, string pEnvironment, uint level, void* pDriverInfo, uint cbBuf, uint* pcbNeeded);
		[DllImport("winspool.drv", EntryPoint = "GetPrinterDriverDirectoryW", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int GetPrinterDriverDirectory(string pName, string pEnvironment, uint level, void* pDriverDirectory, uint cbBuf, uint* pcbNeeded);
		[DllImport("winspool.drv", EntryPoint = "DeviceCapabilitiesW", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int DeviceCapabilities(string pDevice, string pPort, ushort fwCapability, int* pOutput, void* pDevMode);
		[DllImport("winspool.drv", EntryPoint = "EnumPortsW", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int EnumPorts(string pName, uint level, void* pPorts, uint cbBuf, uint* pcbNeeded, uint* pcReturned);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern void* LocalAlloc(uint uFlags, UIntPtr uBytes);
		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern void* LocalFree(void* hMem);
		[DllImport("kernel32.dll")]
		internal static extern IntPtr GetCurrentProcess();

		[DllImport("advapi32.dll", EntryPoint = "GetNamedSecurityInfoW", CharSet = CharSet.Unicode)]
		internal static extern uint GetNamedSecurityInfo(string pObjectName, int objectType, uint securityInfo, void** ppsidOwner, void** ppsidGroup, void** ppDacl, void** ppSacl, void** ppSecurityDescriptor);
		[DllImport("advapi32.dll", EntryPoint = "ConvertSecurityDescriptorToStringSecurityDescriptorW", SetLastError = true)]
		internal static extern int ConvertSecurityDescriptorToStringSecurityDescriptor(void* pSecurityDescriptor, uint revision, uint securityInfo, char** pStringSecurityDescriptor, uint* pLength);
		[DllImport("advapi32.dll", EntryPoint = "GetEffectiveRightsFromAclW", CharSet = CharSet.Unicode)]
		internal static extern uint GetEffectiveRightsFromAcl(void* pacl, ref Trustee pTrustee, uint* pAccessRights);
		[DllImport("advapi32.dll", SetLastError = true)]
		internal static extern int OpenProcessToken(IntPtr processHandle, uint desiredAccess, IntPtr* tokenHandle);
		[DllImport("advapi32.dll", EntryPoint = "LookupPrivilegeValueW", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int LookupPrivilegeValue(string lpSystemName, string lpName, long* lpLuid);
		[DllImport("advapi32.dll", SetLastError = true)]
		internal static extern int AdjustTokenPrivileges(IntPtr tokenHandle, int disableAllPrivileges, void* newState, uint bufferLength, void* previousState, void* returnLength);
		[DllImport("kernel32.dll")]
		internal static extern int CloseHandle(IntPtr handle);

		[DllImport("shell32.dll")]
		internal static extern int SHGetStockIconInfo(uint siid, uint uFlags, StockIconInfo* psii);
		[DllImport("shell32.dll", EntryPoint = "ExtractIconExW", CharSet = CharSet.Unicode)]
		internal static extern uint ExtractIconEx(string lpszFile, int nIconIndex, HICON__** phiconLarge, HICON__** phiconSmall, uint nIcons);
		[DllImport("user32.dll")]
		internal static extern int DestroyIcon(HICON__* hIcon);
		[DllImport("user32.dll")]
		internal static extern HWND__* SetParent(HWND__* hWndChild, HWND__* hWndNewParent);
		[DllImport("user32.dll")]
		internal static extern int EndDialog(HWND__* hDlg, int nResult);
	}
}
