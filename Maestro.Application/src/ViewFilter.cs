/*
 * Keeps a process-wide map from printer guid to a display filter state, and stores the
 * local-printers-only option in the user's registry settings. When the option is on,
 * UpdatePrinterFilterState marks each printer on a non-local computer Blocked unless it appears
 * among the printers installed on this machine; printers or jobs missing from the map read as
 * Normal. Changing LocalPrintersOnly or loading settings doesn't rebuild the map, so
 * UpdatePrinterFilterState must run afterwards for lookups to reflect the change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using Seagull.Framework.Utility;
using Microsoft.Win32;
using EventSystem.Configuration;
using Maestro.Library;

namespace Maestro.Application
{
	public class ViewFilter
	{
		public enum FilterState : int
		{
			Normal						= 0,
			Blocked						= 1,
			Hidden						= 2
		}
		
		
		Dictionary<string, FilterState> _filterMap = new Dictionary<string, FilterState>();
		object filterMapSync = new object();
		bool _localPrintersOnly = false;
		
		// ViewFilter uses a singleton pattern
		static readonly ViewFilter _instance = new ViewFilter();
		
		public static ViewFilter Instance
		{
			get
			{
				return _instance;
			}
		}

		// Does not check printer guid validity
		public ViewFilter.FilterState GetPrinterFilterState(string printerGuid)
		{
			lock (filterMapSync)
			{
				FilterState filterState;
				if (_filterMap.TryGetValue(printerGuid, out filterState))
				{
					return filterState;
				}
			}
			
			// Unknown guids, and every printer while the map is empty, are treated as Normal.
			return ViewFilter.FilterState.Normal;
		}
		
		// Does not check job guid validity
		public ViewFilter.FilterState GetJobFilterState(string jobGuid)
		{
			// A job takes its printer's state; a job that can't be found reads as Normal.
			NetworkDataSet.JobsRow jobRow = DataManager.Instance.FindJob(jobGuid);

			if (jobRow != null)
			{
				return GetPrinterFilterState(jobRow.PrinterGuid);
			}
			
			return ViewFilter.FilterState.Normal;
		}

		public bool LocalPrintersOnly
		{
			get
			{
				return _localPrintersOnly;
			}
			set
			{
				_localPrintersOnly = value;
			}
		}

		public void UpdatePrinterFilterState()
		{
			lock (filterMapSync)
			{
				// Cleared first, so with LocalPrintersOnly off the map stays empty and every
				// printer reads as Normal.
				_filterMap.Clear();
				if (_localPrintersOnly)
				{
					DataManager dataManager = DataManager.Instance;
					List<string> installedInstanceNames = null;
					
					NetworkDataSet.PrintersRow[] printersRows = dataManager.GetAllPrinters();
					foreach (NetworkDataSet.PrintersRow printersRow in printersRows)
					{
						FilterState filterState = FilterState.Normal;
						
						if (!PrinterUtility.IsComputerLocal(printersRow.ComputerName))
						{
							// Installed printer names are read at most once per update, and only
							// when some printer is remote.
							if (installedInstanceNames == null)
							{
								installedInstanceNames = new List<string>();
								try
								{
									foreach (string installedInstance in PrinterSettings.InstalledPrinters)
									{
										installedInstanceNames.Add(installedInstance);
									}
								}
								catch (Exception exc)
								{
									// On failure the list keeps whatever was read, possibly
									// nothing, so remote printers without a match become Blocked.
									Trace.TraceError("ViewFilter.UpdatePrinterFilterState: Exception Message: {0}\n", exc.Message);
								}
							}

							string instanceName = printersRow.FullPrinterName;
							filterState = FilterState.Blocked;
							foreach (string installedInstance in installedInstanceNames)
							{
								// Example: a remote printer whose full name matches an installed
								// printer, ignoring case, stays Normal; with no match it stays
								// Blocked.
								if (StringUtility.EqualInvariantCultureIgnoreCase(instanceName, installedInstance))
								{
									filterState = FilterState.Normal;
									break;
								}
							}
						}
						_filterMap[printersRow.PrinterGuid] = filterState;
					}
				}
			}
		}

		public void LoadFilterSettings()
		{
			using (RegistryKey settingsKey = RegistryUtility.OpenKeyReadOnly(Storage.Registry.RootName, @"UserRoot:Settings"))
			{
				if (settingsKey != null)
				{
					int val = RegistryUtility.GetInt(settingsKey, "LocalPrintersOnly", 0);
					// Only a stored 1 turns the option on; if the settings key can't be opened,
					// the current value is kept.
					_localPrintersOnly = (val == 1);
				}
			}
		}
		
		public void SaveFilterSettings()
		{
			using (RegistryKey settingsKey = RegistryUtility.CreateKey(Storage.Registry.RootName, @"UserRoot:Settings"))
			{
				if (settingsKey != null)
				{
					// Stored as DWORD 1 or 0, the form LoadFilterSettings reads back.
					settingsKey.SetValue("LocalPrintersOnly", _localPrintersOnly ? 1 : 0, RegistryValueKind.DWord);
				}
			}
		}
	}
}
