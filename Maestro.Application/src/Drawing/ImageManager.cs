/*
 * Holds one shared set of application icons in parallel lists, plus matching 16x16 and 32x32
 * ImageLists. A single index selects the same picture in every list and in both ImageLists. The
 * static constructor loads the built-in icons in the order fixed by the Images constants.
 * GetIconIndex appends icons for file extensions on demand through the Windows shell and caches
 * the index for each extension. Menu bitmaps are made from the small icons on first request.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Maestro.Application.Properties;
using System.Diagnostics;

namespace Maestro.Application.Drawing
{
	public sealed class ImageManager
	{
		/// <summary>
		/// Each constant is a position in the lists and ImageLists. It stays correct only while the
		/// constructor adds icons in this exact order.
		/// </summary>
		public class  Images  
		{
			// EnumDisplay,  QueryPrinter
			public const int Network			= 0;
			public const int Computer			= 1;
			public const int Printer			= 2;
			public const int Job				= 3;

			// QueryPrinter
			public const int PrinterReady		= 4;
			public const int PrinterWarning		= 5;
			public const int PrinterError		= 6;

			// Toolbar
			public const int Search				= 7;
			public const int AddPrinter			= 8;
			public const int Events				= 9;
			public const int Hardware			= 10;
			public const int Inventory			= 11;
			public const int Media				= 12;
			public const int Pigment			= 13;
			public const int Statistics			= 14;
			// Also -- Network, Computer, Printer

			// Events Pane
			public const int	Error			= 15;
			public const int	Warning			= 16;
			public const int	Information		= 17;

			// MessageUtility
			public const int Question			= 18;

			public const int Tools				= 19;
			public const int UserElevated		= 20;				// Vista Style information
			public const int UserRestricted		= 21;

			public const int  ManageComputer	= 22;
			public const int  RemoteDesktop		= 23;
			public const int  Refresh			= 24;
			public const int  PrintersFolder	= 25;
			public const int  Delete             = 26;
			public const int  Help               = 27;
			public const int  Rename             = 28;
			public const int  Allow              = 29;
			public const int  Deny               = 30;
			public const int  Plus               = 31;
			public const int  Minus              = 32;
			public const int Remove              = 33;			// Actions/RemoveComputer

			public const int  JobCompleted       = 34;

			public const int Web = 35;
		}


		#region  Methods

		/// <summary>
		/// Managed layout of the shell's file-information structure, filled by SHGetFileInfo; the
		/// two strings are fixed-size character buffers.
		/// </summary>
		public struct SHFILEINFO
		{
			public IntPtr hIcon;
			public IntPtr iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
			public string szTypeName;
		};

		[DllImport("shell32.dll")]
		public static extern IntPtr SHGetFileInfo(string pszPath,
			uint dwFileAttributes, ref SHFILEINFO psfi,
			uint cbSizeFileInfo, uint uFlags);
		/// <summary>
		/// Flag bits for SHGetFileInfo. ICON requests an icon handle, SMALLICON or LARGEICON picks
		/// its size, and USEFILEATTRIBUTES makes the shell use the given attributes instead of
		/// reading a file, so an extension alone is enough.
		/// </summary>
		static  uint SHGFI_ICON =							0x000000100;     // get icon
		static  uint SHGFI_LARGEICON =						0x000000000;     // get large icon
		static  uint SHGFI_SMALLICON =						0x000000001;     // get small icon
		static  uint SHGFI_USEFILEATTRIBUTES =				0x000000010; // use passed dwFileAttribute
		static  uint FILE_ATTRIBUTE_NORMAL =				0x000000080;

		[DllImport("User32.dll")]
		public static extern int DestroyIcon(IntPtr hIcon);

		#endregion

		/// <summary>
		/// _icons, _largeIcons, _smallIcons and _menuImages grow together by one entry per icon, so
		/// an index valid in one is valid in all; GetIconIndex also locks on _icons.
		/// </summary>
		private List<Icon>		_icons = new List<Icon>();
		private List<Icon>		_largeIcons = new List<Icon>();
		private List<Icon>		_smallIcons = new List<Icon>();
		private List<Image>		_menuImages = new List<Image>();

		/// <summary>
		/// Maps a file extension to its icon index; matching ignores case, so ".TXT" and ".txt"
		/// share an entry.
		/// </summary>
		private Dictionary<string, int> _extensions = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

		#region Constructor
		/// <summary>
		/// Adds 36 built-in icons at indices 0 to 35, the last being Web.
		/// </summary>
		private ImageManager()
		{
			// Initialize the ImageLists
			_largeImageList = new ImageList();
			_largeImageList.ImageSize = new Size(32, 32);

			_smallImageList = new ImageList();
			_smallImageList.ImageSize = new Size(16, 16);    // "small icon" size=16 x 16

			AddIcon(Resources.ServersIcon);
			AddIcon(Resources.ComputerIcon);
			AddIcon(Resources.PrintersIcon);
			AddIcon(Resources.JobIcon);
			AddIcon(Resources.PrinterReadyIcon);
			AddIcon(Resources.PrinterWarningIcon);
			AddIcon(Resources.PrinterErrorIcon);

			AddIcon(Resources.SearchIcon);
			AddIcon(Resources.AddPrinterIcon);
			AddIcon(Resources.EventsIcon);
			AddIcon(Resources.HardwareIcon);
			AddIcon(Resources.InventoryIcon);
			AddIcon(Resources.MediaIcon);
			AddIcon(Resources.PigmentIcon);
			AddIcon(Resources.StatisticsIcon);

			AddIcon(Resources.ErrorIcon);
			AddIcon(Resources.WarningIcon);
			AddIcon(Resources.InformationIcon);
			AddIcon(Resources.QuestionIcon);
			AddIcon(Resources.ToolsIcon);
			AddIcon(Resources.UserElevatedIcon);
			AddIcon(Resources.UserRestrictedIcon);

			AddIcon(Resources.ManageComputerIcon);
			AddIcon(Resources.RemoteDesktopIcon);
			AddIcon(Resources.RefreshIcon);
			AddIcon(Resources.PrintersFolderIcon);

			AddIcon(Resources.DeleteIcon);
			AddIcon(Resources.HelpIcon);
			AddIcon(Resources.RenameIcon);
			AddIcon(Resources.AllowIcon);
			AddIcon(Resources.DenyIcon);

			AddIcon(Resources.PlusIcon);
			AddIcon(Resources.MinusIcon);
			AddIcon(Resources.RemoveIcon);
			AddIcon(Resources.JobCompletedIcon);

			AddIcon(Resources.WebIcon);
		}
		#endregion

		/// <summary>
		/// Keeps the original icon and stores copies resized to the small and large ImageList
		/// sizes.
		/// </summary>
		private void AddIcon(Icon icon)
		{
			_icons.Add(icon);

			AddIcon(new Icon(icon, _smallImageList.ImageSize), new Icon(icon, _largeImageList.ImageSize));
		}


		/// <summary>
		/// Adds a null menu image so that GetMenuImage can fill it lazily, then adds to both
		/// ImageLists at the same index as the lists.
		/// </summary>
		private void AddIcon(Icon smallIcon, Icon largeIcon)
		{
			_largeIcons.Add(largeIcon);
			_smallIcons.Add(smallIcon);
			_menuImages.Add(null);

			_largeImageList.Images.Add(largeIcon);
			_smallImageList.Images.Add(smallIcon);
		}

		/// <summary>
		/// Asks the shell for the small and large icons of an extension and appends them, so the
		/// first new extension after the built-ins gets index 36. On any exception, defaultIndex is
		/// stored for the extension instead, and later lookups return it without asking the shell
		/// again.
		/// </summary>
		private int AddIcon(string fileExtension, int defaultIndex)
		{
			int returnValue = defaultIndex;

			// Add a specific icon for the printer within the system and associate it with the file extension
			// type.  Return the new file in the return value.
			try
			{
				SHFILEINFO shinfo;
				uint flags = SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES;

				// Initialize the structure, then call Shell.. to retrieve the file information.
				shinfo = new SHFILEINFO();
				SHGetFileInfo(fileExtension, FILE_ATTRIBUTE_NORMAL, 
					ref shinfo, (uint)Marshal.SizeOf(shinfo), flags);

				// Create an Icon from the small icon. Clone it, then destroy the unmanaged icon
				Icon smallIcon = (Icon)Icon.FromHandle(shinfo.hIcon).Clone();
				DestroyIcon(shinfo.hIcon);


				// Retrieve the large icon
				flags = SHGFI_ICON | SHGFI_LARGEICON | SHGFI_USEFILEATTRIBUTES;
				SHGetFileInfo(fileExtension, FILE_ATTRIBUTE_NORMAL,
					ref shinfo, (uint)Marshal.SizeOf(shinfo), flags);

				// Create an Icon from the large icon. Clone it, then destroy the unmanaged icon
				Icon largeIcon = (Icon)Icon.FromHandle(shinfo.hIcon).Clone();
				DestroyIcon(shinfo.hIcon);

				// For extension icons the large icon is what GetIcon returns.
				_icons.Add(largeIcon);

				AddIcon(smallIcon, largeIcon);
				
				returnValue = _icons.Count - 1;
			}
			catch(Exception e)
			{
				if(TraceControl.TraceLevelSwitch.TraceError)
					Trace.TraceError("ImageManager.AddIcon  Exception message: {0}\n", e.Message);
			}

			// Add the mapping for the extension, then return it
			_extensions[fileExtension] = returnValue;
			
			return returnValue;
		}

		/// <summary>
		/// Returns the cached index for an extension, or creates one. existed reports whether it
		/// was already cached. The lock keeps two callers from adding the same extension at once.
		/// </summary>
		public static int GetIconIndex(string fileExtension, int defaultIndex, out bool existed)
		{
			// Check if the extension exists in the table
			int returnValue;

			// Synchronize access across the shared instance
			lock(ImageManager.instance._icons)
			{
				existed = ImageManager.instance._extensions.TryGetValue(fileExtension, out returnValue);
			
				if(!existed)		// Setup an extension for this newly encountered file type
				{
					returnValue = ImageManager.instance.AddIcon(fileExtension, defaultIndex);
				}
			}

			return returnValue;
		}

		private ImageList _largeImageList;
		private ImageList _smallImageList;

		#region Public Properties

		/// <summary>
		/// Both ImageList properties return the same shared instances, whose contents follow the
		/// Images constants.
		/// </summary>
		public static ImageList LargeImageList
		{
			get
			{
				// Singleton instance
				return ImageManager.instance._largeImageList;
			}
		}

		public static ImageList SmallImageList
		{
			get
			{
				// Singleton instance
				return ImageManager.instance._smallImageList;
			}
		}
		#endregion

		#region Fields

		private static readonly ImageManager instance;

		#endregion

		#region Methods
		/// <summary>
		/// Runs once, before the first use of any static member, so every accessor finds the icons
		/// loaded.
		/// </summary>
		static ImageManager()
		{
			instance = new ImageManager();
		}
		
		/// <summary>
		/// Throws for an index outside the range of added icons.
		/// </summary>
		public static Icon GetIcon(int iconIndex)
		{
			// Singleton instance
			return ImageManager.instance._icons[iconIndex];
		}

		public static Icon GetLargeIcon(int iconIndex)
		{
			return ImageManager.instance._largeIcons[iconIndex];
		}

		public static Icon GetSmallIcon(int iconIndex)
		{
			return ImageManager.instance._smallIcons[iconIndex];
		}

		/// <summary>
		/// Converts the small icon to a bitmap on the first request for an index and caches it;
		/// later calls return the same Image object.
		/// </summary>
		public static Image GetMenuImage(int iconIndex)
		{
			if(ImageManager.instance._menuImages[iconIndex] == null)
			{
				Icon icon = ImageManager.GetSmallIcon(iconIndex);
				ImageManager.instance._menuImages[iconIndex] = icon.ToBitmap();
			}
			return ImageManager.instance._menuImages[iconIndex];
		}
		#endregion
	}
}
