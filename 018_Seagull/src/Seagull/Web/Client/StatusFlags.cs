// The driver interop library's status enums under the names this assembly uses.
global using StatusFlags = DriverInteropLibrary.PrinterStatusFlags;
global using ExtendedStatusFlags = DriverInteropLibrary.PrinterExtendedStatusFlags;
