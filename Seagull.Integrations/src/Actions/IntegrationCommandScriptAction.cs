using System;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Xml.Serialization;

using BtSystem.Support;

using Seagull;
using Seagull.Framework;
using Seagull.Framework.Serialization;
using Seagull.Framework.Text;
using Seagull.Framework.Threading;
using Seagull.Framework.Win32;
using Seagull.Framework.Collections;
using Seagull.Framework.Exceptions;
using Seagull.Data.SharedConnections;
using Seagull.Scripting;

using Seagull.Integrations.Exceptions;
using Seagull.Integrations.Validation;
using Seagull.Integrations.Automation;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations.Actions
{
	[Serializable]
	[XmlRoot( "IntegrationCommandScriptAction" )]
	public class IntegrationCommandScriptAction : IntegrationAction
	{
		#region Constructors
		public IntegrationCommandScriptAction()
		{
			InitializeProperties_IntegrationCommandScriptAction();

			_bartenderAction = null;
			BTCommandLineCredentials = new ActionCredentials();
		}
		#endregion

		#region Properties
		[XmlElement]
		public DataTarget Script
		{
			get;
			set;
		}

		[XmlElement]
		public ActionCredentials BTCommandLineCredentials
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(false)]
		public bool IsInteractive
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue( 1 )]
		public int MaximumRetriesOnEngineFailure
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue( true )]
		public bool ResendFailedJobs
		{
			get;
			set;
		}
		#endregion

		#region Methods
		protected override ActionContext OnRun( ActionContext actionContext, IntegrationAction actionProperties )
		{
			_actionCopy = actionProperties as IntegrationCommandScriptAction;

			//Perform variable substitution
			string inputScript = Script.SubstituteVariables ? actionContext.Variables.SubstituteTwice( Script.Value ) : Script.Value;

			//If input is null or empty return with warning
			if(  string.IsNullOrEmpty( inputScript ) )
			{
				WriteMessage( actionContext, ActionMessageLevel.Warning,
					Resources.Msg_IntegrationCommandScriptAction_ScriptEmpty, DisplayName );
				return ( base.OnRun( actionContext, actionProperties ) );
			}

            //Process input line by line
            string line;
			using ( StringReader inputScriptReader = new StringReader( inputScript ) )
			{
				do
				{
					//Check for canceled status
					ThrowIfCanceled();

					line = inputScriptReader.ReadLine();
				}
				while ( line != null && ProcessLine( line, actionContext, inputScript ) );
			}
			
			//Return results
			return ( base.OnRun( actionContext, actionProperties ) );
		}

		protected override void OnValidate()
		{
			//Validate properties shared by all derived IntegrationActions.  
			base.OnValidate();

			//Validate text data source URI format, check for validity etc.
			try
			{
				DataTarget.Validate( Script );
			}
			catch ( ArgumentNullException )
			{
				throw new InvalidIntegrationActionException( Resources.Msg_IntegrationCommandScriptAction_ScriptEmpty, DisplayName );
			}
			catch ( Exception ex )
			{
				throw new InvalidIntegrationActionException( Resources.Msg_IntegrationCommandScriptAction_ScriptIsInvalid, DisplayName, ex.Message );
			}
		}

		protected override void OnRunException( Exception exception, ActionContext actionContext )
		{
		}

		public override void Cancel()
		{
			if ( _bartenderAction != null )
			{
				_bartenderAction.Cancel();
			}

			base.Cancel();
		}

		private bool ProcessLine( string line, ActionContext actionContext, string inputScript )
		{
			//Make line items easier to parse 
			line = line.Trim();

			//Skip empty lines
			if ( string.IsNullOrEmpty( line ) )
			{
				return ( true );
			}

			//All script commands are %<command>% so all lines must start with % 
			if ( line[ 0 ] != EscTag )
			{
				WriteMessage( actionContext, ActionMessageLevel.Error,
					Resources.Msg_IntegrationCommandScriptAction_UnsupportedScriptCommand, line );
				return ( true );
			}

			//Now locate end token of script commad 
			//and extract both command and arguemnt.
			int index;
			string scriptCommand = string.Empty;
			string argument = string.Empty;
			try
			{
				//Locate closing token
				index = line.IndexOf( EscTag, 1 );

				//Extract script command string
				scriptCommand = line.Substring( 0, index + 1 ).ToUpper();

				//Extract argument string
				argument = line.Substring( scriptCommand.Length, line.Length - scriptCommand.Length ).Trim();
			}
			catch ( ArgumentOutOfRangeException )
			{
				WriteMessage( actionContext, ActionMessageLevel.Error, Resources.Msg_IntegrationCommandScriptAction_UnsupportedScriptCommand, line );
				return ( true );
			}

			//Perform variable substitution
			argument = actionContext.Variables.Substitute( argument );

			//Execute script command
			switch ( scriptCommand )
			{
				case ScriptCmdBtw:
					ExecuteBTW( argument, actionContext, inputScript );
					break;

				case ScriptCmdSet:
					ExecuteSET( argument, actionContext );
					break;

				case ScriptCmdEcho:
					string message = string.Format( "{0}", argument );
					WriteMessage( actionContext, ActionMessageLevel.Info, message );
					break;

				case ScriptCmdRun:
				case ScriptCmdMin:
					ExecuteRUN( scriptCommand, argument, actionContext );
					break;

				case ScriptCmdWait:
					ExecuteWAIT( argument, actionContext );
					break;

				case ScriptCmdEnd:
					return ( false );

				default:
					WriteMessage( actionContext, ActionMessageLevel.Error,
						Resources.Msg_IntegrationCommandScriptAction_UnsupportedScriptCommand, line );
					break;
			}

			//Return ok response
			return ( true );
		}

		private void ExecuteSET( string cmdLine, ActionContext actionContext )
		{
			//Parse command into variable name and value
			int index = cmdLine.IndexOf( '=' );
			if ( index < 0 )
			{
				WriteMessage( actionContext, ActionMessageLevel.Error,
					Resources.Msg_IntegrationCommandScriptAction_UnsupportedScriptCommand, cmdLine );
				return;
			}
			string variableName = cmdLine.Substring( 0, index ).Trim();
			string variableValue = cmdLine.Substring( index + 1 ).Trim();

			//If integration variable then send warning and exit
			if ( VariableNames.FindName( variableName ) == true )
			{
				WriteMessage( actionContext, ActionMessageLevel.Info,
					Resources.Msg_IntegrationCommandScriptAction_SetReservedVaraiables, cmdLine, variableName );
				return;
			}

			//Update or add script variable and file properties
			actionContext.Variables[ variableName ] = variableValue;
			actionContext.Response.Result.Properties[ variableName ] = variableValue;
		}

		private void ExecuteBTW( string argument, ActionContext actionContext, string inputScript )
		{
			//Create and setup BarTenderCommandLine action
			_bartenderAction = new BarTenderCommandLineAction();
			_bartenderAction.CommandLine.Value = argument;
			_bartenderAction.Description = "Called by IntegrationCommandScriptAction to execute %BTW% command";
			_bartenderAction.Credentials = _actionCopy.BTCommandLineCredentials;
			_bartenderAction.CommandLineIsFromIntegrationScript = true;
			_bartenderAction.IntegrationScriptDataFileContent = inputScript;
			_bartenderAction.IntegrationScriptDataFileName = actionContext.Variables[ "FilePath" ];

			//Carry context to new action and log fields
			_bartenderAction.Name = this.Name;
			_bartenderAction.GUID = this.GUID;
			_bartenderAction.ParentGUID = this.ParentGUID;
			_bartenderAction.Parent = this.Parent;
			_bartenderAction.SetLogField( "IntegrationName", LogFields.IntegrationName );
			_bartenderAction.SetLogField( "IntegrationGUID", LogFields.IntegrationGUID );
			_bartenderAction.SetLogField( "ConnectionGUID", LogFields.ConnectionGUID );

			//Carry on IntegrationFileActionContext to BarTenderCommandLine and log fields
			if ( this.LogFields.Contains( "IntegrationFileGUID" ) )
			{
				_bartenderAction.SetLogField( "IntegrationFileGUID", LogFields.IntegrationFileGUID );
			}

			//Carry on IntegrationFileActionContext to BarTenderCommandLine and log fields
			if ( this.LogFields.Contains( "IntegrationFileName" ) )
			{
				_bartenderAction.SetLogField( "IntegrationFileName", LogFields.IntegrationFileName );
			}

			//Carry interactive setting
            _bartenderAction.IsInteractive = _actionCopy.IsInteractive;

			//Set Max Retries
			_bartenderAction.MaximumRetriesOnEngineFailure = ( _actionCopy.ResendFailedJobs == true ) ? _actionCopy.MaximumRetriesOnEngineFailure : 0;

			//Start BarTenderCommandLine action synchronously
			_bartenderAction.Run( CancelToken, true, true );

			//Block calling thread until done
			_bartenderAction.Wait();
		}

		private void ExecuteRUN( string scriptCommand, string commandLine, ActionContext actionContext )
		{
			//Get windows credentials if needed
			ActionCredentials windowsCredentials = GetActionCredentials();

			//Detach windows credentials for viewer/designer during execution of system command
			try
			{
				//Detach windows credentials
				if ( windowsCredentials != null ) DetachCredentials( true );

				//Create new command line process action
                Action<ActionMessageLevel, string> callback = ( level, msg ) => WriteMessage( actionContext, level, msg );
				CommandLineProcess commandLineProcess = new CommandLineProcess( commandLine, callback );

				//Attempt to launch process
				Process process = commandLineProcess.Launch( false, windowsCredentials );

				//If process launched successfully...
				if ( process != null )
				{
					//Log the run/min command
					WriteMessage( actionContext, ActionMessageLevel.Info, "{0} {1}", scriptCommand, commandLine );

					//If this is min command then minimize the process window
					if ( scriptCommand == ScriptCmdMin )
					{
						//Attmept to show process window
						ShowProcessWindow( process, SwMinimize );
					}

					//Attempt to capture std out, std err, and return value
					try
					{
						//Block until process id done capturing stdout/stderr and return value
						commandLineProcess.WaitProcess( false, false, -1, CancelToken );
					}
					catch ( Exception ex )
					{
						//Log failure to run command
						WriteMessage( actionContext, ActionMessageLevel.Error, 
                            Resources.Msg_IntegrationCommandScriptAction_RunCommandFailedWithDetails, commandLine, ex.Message.Replace( "\n", "" ) );
					}
				}
				else
				{
					//Log failure to run command
					WriteMessage( actionContext, ActionMessageLevel.Error, Resources.Msg_IntegrationCommandScriptAction_RunCommandFailed, commandLine );
				}
			}
			finally
			{
				//Reattach original windows credentials
				if ( windowsCredentials != null ) AttachCredentials( true );
			}
		}

		private void ExecuteWAIT( string argument, ActionContext actionContext )
		{
			//The time to wait
			int waitTimeMS = 0;

			//Convert to ms wait time
			try
			{
				waitTimeMS = Convert.ToInt32( argument );
			}
			catch ( Exception ex )
			{
				//Log conversion error
				WriteMessage( actionContext, ActionMessageLevel.Error, Resources.Msg_IntegrationCommandScriptAction_WaitConvertFailed, ex.Message );
				return;
			}

			//If Wait is zero or negative time notify user
			if ( waitTimeMS <= 0 )
			{
				WriteMessage( actionContext, ActionMessageLevel.Info, Resources.Msg_IntegrationCommandScriptAction_WaitNegativeTimeInterval, argument );
				return;
			}

			//Wait now
			CancelToken.WaitHandle.WaitOne( waitTimeMS );

			//Check for canceled token
			ThrowIfCanceled();
		}

		private void ShowProcessWindow( Process process, int nCmdShow )
		{
			//Check for bogus process
			if ( process == null || process.StartInfo.CreateNoWindow == true )
			{
				return;
			}

			//Attempt to locate process window
			while ( process.MainWindowHandle == IntPtr.Zero )
			{
				//Delay for 10 ms until process is done or check is canceled
				CancelToken.WaitHandle.WaitOne( 10 );

				//Check for canceled token
				ThrowIfCanceled();

				//Attempt to reget current properties on process
				try
				{
					process.Refresh();
				}
				catch
				{
					return;
				}
			}

			//Show window with desired window mode
			// Without user32 (Mono off Windows) the window keeps the mode it started with.
			try { User32.ShowWindow( process.MainWindowHandle, nCmdShow ); }
			catch ( TypeLoadException ) { }
		}
        #endregion

        #region Instance Data
        private BarTenderCommandLineAction _bartenderAction;
		
		private IntegrationCommandScriptAction _actionCopy;

		private const string ScriptCmdSet = "%SET%";

		private const string ScriptCmdEcho = "%ECHO%";

		private const string ScriptCmdWait = "%WAIT%";

		private const string ScriptCmdRun = "%RUN%";

		private const string ScriptCmdMin = "%MIN%";

		private const string ScriptCmdBtw = "%BTW%";

		private const string ScriptCmdEnd = "%END%";

		private const char EscTag = '%';

		private const int SwMinimize = 6;
		#endregion
        
        #region Intialization
        public void InitializeProperties_IntegrationCommandScriptAction()
        {
            //Intialize this derived classes properties...
            Script = new DataTarget();
            Name = Resources.DefaultValue_IntegrationScriptAction_Name;
            TypeName = MakeActionTypeName( Name );
			IsInteractive = false;
			MaximumRetriesOnEngineFailure = 1;
			ResendFailedJobs = true;
        }
        #endregion
        
        #region Serialization
        public bool ShouldSerializeScript()
        {
            return ( Script != null );
        }
		#endregion
	}
}
