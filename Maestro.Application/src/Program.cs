using System;
using System.Diagnostics;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

using Maestro.Application.Controls;

using Seagull.Framework.Utility;
using Seagull.Framework.OS;
using Seagull.Security;

// End of using directives ===========================================================================

namespace Maestro.Application
{
	static class Program
	{
		#region Programs members ==========================================================================
		// Program members
		private static string _computerName = Dns.GetHostName().ToUpperInvariant(); 
		/// <summary>
		/// The lock guards ComputerName reads and writes across threads. The starting value is this
		/// machine's DNS host name, upper-cased with invariant rules.
		/// </summary>
		private static object _computerNameSyncObject = new object();
		#endregion

		#region Program properties/constructors ===========================================================

		// Program properties/constructors		
		public static string ComputerName
			{
			get
				{
				string val;
				lock(_computerNameSyncObject)
					{
					val = _computerName;
					}
				return val;
				}
			set
				{
				lock(_computerNameSyncObject)
					{
					_computerName = value;
					}
				}
			}

		/// <summary>
		/// Stays null until Main has passed the start permission check, so anything reading it
		/// earlier gets null.
		/// </summary>
		private static EventLog _applicationEventLog;
		public static EventLog ApplicationEventLog
			{
			get
				{
				return _applicationEventLog;
				}
			}
		#endregion

		#region Program event handler methods ============================================================

		//=========================================================================
		[STAThread]
		static void Main(string[] args)
		{
			CultureSupport.UpdateCurrentUICulture();

			Controls.Licensing.RegisterCodejock();
			TraceControl.InitializeTraceControl();

			bool startApplication = true;

			if (Elevation.UACSupported() && Elevation.UACEnabled())
			{
				bool alreadyElevated = false;

				// Check to see if the program has already been elevated
				if (args.Length > 0)
				{
					// A first argument of /elevated, in any case, counts as already elevated, so
					// no restart is tried even when IsElevated reports false.
					if (args[0].EqualInvariantCultureIgnoreCase("/elevated"))
					{
						alreadyElevated = true;
					}
				}

				if (Elevation.IsElevated() == false && alreadyElevated == false)
				{
					// Try to restart the application using elevation

					try
					{
						// Restart the application
						string appPath = Maestro.Identity.Component.ApplicationPath;

						// If starting the elevated process throws, startApplication stays true and
						// the application runs in this process without elevation.
						Process elevatedProcess = Elevation.RunElevatedProcess(appPath);

						// Wait for the elevated process to respond, we don't want to miss
						// any security errors
						while (true)
						{
							try
							{
								// Polls once a second until the elevated process reports
								// Responding. An exception from reading Responding is ignored and
								// polling goes on, unless the elevated process has exited.
								if (elevatedProcess.Responding)
								{
									// Since the process is responding we are finished
									startApplication = false;
									// With startApplication false, this unelevated instance ends
									// when Main returns and leaves the elevated one running.
									break;
								}
							}
							catch (Exception)
							{
								if (elevatedProcess.HasExited)
								{
									// The elevated instance ran and has ended, so this one ends too.
									startApplication = false;
									break;
								}
							}
							finally
							{
								// Wait a second
								Thread.Sleep(1000);
							}
						}
					}
					catch (Elevation.ElevationException)
					{
						// The user declined the UAC dialog, just carry on without 
						// elevated privileges
					}
					catch (Exception)
					{
						// Something else went wrong, just carry on without elevation
					}
				}
			}

			if (startApplication == true)
			{
				// Attempt to connect to any Gobbler servers on the network
				SecurityManager.Instance.ConnectTcp();

				// Check permission to start the application
				if (SecurityManager.Instance.HasPermission(SecurityPermission.ApplicationStart) == false)
				{
					// Display the license denial message

                    string message = String.Format(Properties.Resources.denyMessage,
                        WindowsIdentity.GetCurrent().Name, // The user name of the logged in
                                                           // user.
                        SecurityManager.SecurityPermissionText(SecurityPermission.ApplicationStart),
                        SecurityManager.SecurityApplicationText(SecurityApplication.Maestro));

					// Returning here ends the process before the event log or main form is
					// created.
					MessageBox.Show(message, Maestro.Identity.Product.Name, 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);

					// That's all for now
					return;
					}


				// Initialize the event log
				Program._applicationEventLog = new EventLog("Application", ".", 
					Maestro.Identity.Product.Name);

				// Run the application
				System.Windows.Forms.Application.EnableVisualStyles();
				// WinForms requires this call before any window is created, so it must stay ahead
				// of Run.
				System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
 				System.Windows.Forms.Application.Run(new MainForm());
				}
			}
		#endregion
		}
	}
