using System;
using System.Drawing;

namespace DriverInteropLibrary
{
	/// <summary>
	/// Helpers for obtaining shell icons.
	/// </summary>
	public unsafe partial class ShellUtility
	{
		/// <summary>
		/// Gets a shell standard icon.
		/// </summary>
		/// <param name="stockIcon">ID of the icon.</param>
		/// <param name="type">Full size or small size</param>
		/// <returns>An Icon populated with the standard icon.</returns>
		public static Icon GetStockIcon( ShellStockIcon stockIcon, ShellIconType type )
		{
			HICON__* hIcon = GetStockIconHandle( stockIcon, type );
			return GetIconFromHandle( hIcon );
		}
		/// <summary>
		/// Gets a shell icon.
		/// </summary>
		/// <param name="shellIcon">ID of the shell icon.</param>
		/// <returns>An Icon populated with the shell icon.</returns>
		public static Icon GetShellIcon( uint shellIcon )
		{
			HICON__* hIcon = GetShellIconHandle( shellIcon );
			return GetIconFromHandle( hIcon );
		}
		/// <summary>
		/// Gets a printer icon.
		/// </summary>
		/// <param name="type">Type of shell icon.</param>
		/// <returns>An Icon populated with the printer icon.</returns>
		public static Icon GetPrinterIcon( PrinterIconType type )
		{
			ShellStockIcon stockID = ShellStockIcon.Printer;
			// The Shared bit is masked off so that the switch picks only the base icon; sharing is
			// added later as an overlay.
			switch( (PrinterIconType)((int)type & ~(int)PrinterIconType.Shared) )
			{
				case PrinterIconType.Default:
					stockID = ShellStockIcon.Printer;
					break;
				case PrinterIconType.UserDefault:
					stockID = ShellStockIcon.PrinterDef;
					break;
				case PrinterIconType.Net:
					stockID = ShellStockIcon.PrinterNet;
					break;
				case PrinterIconType.NetDefault:
					stockID = ShellStockIcon.PrinterNetDef;
					break;
				// Net file icons fall back to the plain file icon, because no separate network
				// file stock icon is used.
				case PrinterIconType.File:
				case PrinterIconType.NetFile:
					stockID = ShellStockIcon.PrinterFile;
					break;
				case PrinterIconType.UserDefaultFile:
				case PrinterIconType.NetDefaultFile:
					stockID = ShellStockIcon.PrinterFileDef;
					break;
				case PrinterIconType.Fax:
					stockID = ShellStockIcon.PrinterFax;
					break;
				case PrinterIconType.UserDefaultFax:
					stockID = ShellStockIcon.PrinterFaxDef;
					break;
				case PrinterIconType.NetFax:
					stockID = ShellStockIcon.PrinterFaxNet;
					break;
				case PrinterIconType.NetDefaultFax:
					stockID = ShellStockIcon.PrinterFaxNetDef;
					break;
				// Unknown values keep the plain printer icon set above.
				default:
					break;
			}

			// The icon handle belongs to this method and is destroyed below, once the combined
			// icon replaces it or after it has been copied.
			HICON__* hPrinter = GetStockIconHandle( stockID, ShellIconType.Large );
			if( (type&PrinterIconType.Shared) == PrinterIconType.Shared )
			{
				HICON__* hShared = GetStockIconHandle( ShellStockIcon.OverlayShare, ShellIconType.Large );
				if( hShared != (HICON__*)IntPtr.Zero )
				{
					HICON__* hCombined = CombineIcons( hShared, hPrinter );
					// If combining fails, the plain printer icon is kept and only the overlay
					// handle is released.
					if( hCombined != (HICON__*)IntPtr.Zero )
					{
						NativeMethods.DestroyIcon( hPrinter );
						hPrinter = hCombined;
					}
					NativeMethods.DestroyIcon( hShared );
				}
			}

			// This copies the icon and then destroys hPrinter, so no native handle is left open.
			return GetIconFromHandle( hPrinter );
		}

		/// <summary>
		/// Gets a Icon from an HICON
		/// </summary>
		/// <param name="hIcon">An HICON</param>
		/// <returns>An Icon populated with a copy of the image in the given HICON.</returns>
		static Icon GetIconFromHandle( HICON__* hIcon )
		{
			Icon icon = null, newIcon = null;
			
			newIcon = null;
			// A null handle gives a null Icon rather than an exception.
			if( hIcon != (HICON__*)IntPtr.Zero )
			{
				icon = Icon.FromHandle( new IntPtr( (void*)hIcon ) );
				// make a copy because the Icon ctor doesn't take ownership of passed in HANDLE
				// and we're destroying the one we already have
				newIcon = (Icon)icon.Clone();
				NativeMethods.DestroyIcon( hIcon );
				return newIcon;
			}
			return null;
		}
		/// <summary>
		/// Don't allow this class to be allocated.
		/// </summary>
		ShellUtility() {}
	}
}
