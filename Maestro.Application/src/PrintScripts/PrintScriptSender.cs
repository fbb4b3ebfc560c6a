/*
 * Sends print scripts to one or more computers in parallel and collects one result for each script
 * that ran. Scripts are added as tickets, then Send hands each ticket to an ActionController,
 * which runs PrintScriptCallback on pool threads and blocks until the batch finishes or is
 * cancelled. Each callback appends its result under a lock, and Send copies the list after the
 * controller returns.
 */
using ActionCallback = Maestro.Application.ActionControl.ActionCallback;
using ActionController = Maestro.Application.ActionControl.ActionController;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Xml.XPath;

using Maestro.Library.Networking;
using Maestro.Library;
using Maestro.Library.Scripting;

namespace Maestro.Application.PrintScripts
{
	internal class PrintScriptSender
	{
		/// <summary>
		/// Accesses in AddScript and Send lock this list itself.
		/// </summary>
		private List<PrintScriptTicket> _printScripts = new List<PrintScriptTicket>();
		private List<PrintScriptResult> _printScriptResults = new List<PrintScriptResult>();
		private int _nScriptsCompleted;

		internal PrintScriptSender()
		{
		}

		internal void AddScript(string computerName, XScript script, object scriptTag)
		{
			lock (_printScripts)
			{
				_printScripts.Add(new PrintScriptTicket(computerName, script, scriptTag, null));
			}
		}

		internal void AddScriptWithOutputDictionary(string computerName, XScript script, object scriptTag)
		{
			lock (_printScripts)
			{
				// A non-null dictionary selects the ExecutePrintScript overload that collects
				// script output.
				_printScripts.Add(new PrintScriptTicket(computerName, script, scriptTag, new StringDictionary()));
			}
		}

		/// <summary>
		/// Returns an empty array when no scripts were added. Results come in completion order, and
		/// if the progress dialog is closed early only scripts whose callback ran have a result, so
		/// the array can be shorter than ScriptCount.
		/// </summary>
		internal PrintScriptResult[] Send()
		{
			PrintScriptResult[] printScriptResults = new PrintScriptResult[0];

			if (_printScripts.Count > 0)
			{
				ActionController actionController = new ActionController();
				lock (_printScripts)
				{
					foreach (PrintScriptTicket printScript in _printScripts)
					{
						actionController.AddAction(printScript.ComputerName, new ActionCallback(PrintScriptCallback), printScript);
					}
				}

                actionController.Execute();

                lock (_printScriptResults)
                {
                    printScriptResults = _printScriptResults.ToArray();
                }
			}

			return printScriptResults;
		}

		#region Private Methods
		/// <summary>
		/// Runs on a pool thread for one ticket. Each call adds exactly one result: with a null
		/// exception on success or the thrown exception on failure, plus whatever output the ticket
		/// holds.
		/// </summary>
		private void PrintScriptCallback(string computerName, object contextInfo)
		{
			PrintScriptTicket printScriptTicket = contextInfo as PrintScriptTicket;

			try
			{
				PrintManagerProxy printManagerProxy = new PrintManagerProxy(printScriptTicket.ComputerName);
				if (printScriptTicket.ScriptOutput == null)
				{
					printManagerProxy.ExecutePrintScript(printScriptTicket.PrintScript.Script);
				}
				else
				{
					// Passed by ref, which needs the field rather than the property, so the proxy
					// can fill or replace the ticket's output dictionary.
					printManagerProxy.ExecutePrintScript(printScriptTicket.PrintScript.Script, ref printScriptTicket._scriptOutput);
				}

				lock (_printScriptResults)
				{
					_printScriptResults.Add(new PrintScriptResult(printScriptTicket.ComputerName, printScriptTicket.ScriptTag, null, printScriptTicket.ScriptOutput));
				}
			}
			catch (Exception exception)
			{
				lock (_printScriptResults)
				{
					_printScriptResults.Add(new PrintScriptResult(printScriptTicket.ComputerName, printScriptTicket.ScriptTag, exception, printScriptTicket.ScriptOutput));
				}
			}

			System.Threading.Interlocked.Increment(ref _nScriptsCompleted);
		}
		#endregion Private Methods

		#region Properties
		internal int ScriptCount
		{
			get
			{
				return _printScripts.Count;
			}
		}

		internal int ScriptsCompleted
		{
			get
			{
				return _nScriptsCompleted;
			}
		}	
		#endregion Properties

		private class PrintScriptTicket
		{
			/// <summary>
			/// A field rather than a property so PrintScriptCallback can pass it by ref.
			/// </summary>
			internal StringDictionary _scriptOutput;

			private string _computerName;
			private XScript _printScript;
			private object _scriptTag;

			internal PrintScriptTicket(string computerName, XScript printScript, object scriptTag, StringDictionary scriptOutput)
			{
				_computerName = computerName;
				_printScript = printScript;
				_scriptTag = scriptTag;
				_scriptOutput = scriptOutput;
			}

			internal string ComputerName
			{
				get
				{
					return _computerName;
				}
			}

			internal XScript PrintScript
			{
				get
				{
					return _printScript;
				}
			}

			internal object ScriptTag
			{
				get
				{
					return _scriptTag;
				}
			}
			
			internal StringDictionary ScriptOutput
			{
				get
				{
					return _scriptOutput;
				}
			}
		}
	}
}
