/*
 * Reads a legacy binary task-list file and turns it into an IntegrationFile of integrations and
 * actions. Convert(file) and Convert(byte[]) wrap their data in a stream for Convert(Stream). That
 * method reads in a fixed order: the text header up to byte 0x1A, the archive and application
 * versions, two counted strings, and then the task-list body, which is either Blowfish-decrypted
 * or taken as plain UTF-16LE XML. ParseTaskListXML then reads custom variables, caches command
 * handlers in _btCommandHandlers, and turns each job handler into an Integration through
 * ReadJobHandler. Every monitor, command and transform node is built by the function that its
 * SetID selects in _actionCreationFunctionMap, and the versions read from the header steer some of
 * the defaults chosen while building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml;
using System.Web;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;

using Seagull.Framework.Logging;
using Seagull.Framework.XML;
using Seagull.Framework.Utility;
using Seagull.Framework.Extensions;
using Seagull.Integrations.Actions;
using Seagull.Integrations.Integrations;
using Seagull.Integrations.Properties;
using Seagull.Framework.Serialization;
using Seagull.Framework.Encryption;

namespace Seagull.Integrations.Converter
{
	/// <summary>
	/// Holds per-conversion state: the header fields, the decoded XML, the handler cache, and the
	/// IntegrationFile and Messages that callers read afterwards. Convert clears none of these, so
	/// a second conversion on the same instance adds its integrations and messages to those of the
	/// first.
	/// </summary>
	public class TaskListToIntegrationFileConverter
	{
		#region const definitions

		/// <summary>
		/// Each SetID is compared as an exact, case-sensitive string. The dictionary lookups use
		/// the default ordinal comparer and CreateXslTransformAction uses a string switch, so a
		/// SetID written in another letter case is not found.
		/// </summary>
		const string _FileMonitorSetID = "{4211A9B3-2732-49d8-A1D2-E11BB1912B29}";
		const string _SerialPortMonitorSetID = "{3C30B8F5-1F29-49a2-862C-E254D341285A}";
		const string _TCPIPMonitorSetID = "{95ADDF8C-1551-4d3d-BC4B-675D9C50BBA1}";
		const string _EmailMonitorSetID = "{43F468DD-3AED-4953-B10F-F777D2A3CD5C}";

		const string _BTXMLCommandSetID = "{54696C18-890F-4f83-8820-A905A3785D5A}";
		const string _BarTenderCommandSetID = "{B5050399-AD0E-431b-A651-997C533DDC61}";
		const string _CommanderScriptSetID = "{F9956C4A-A1E5-4ae8-981F-D79D559CE02A}";
		const string _OSCommandSetID = "{927DDA44-2F92-407e-96D4-8D9FC32476EC}";

		const string _SaveToFileCommandSetID = "{83B8AD11-F73C-4edc-A392-48323EA3C826}";
		const string _SendToTCPIPCommandSetID = "{123DC0FE-8408-461a-A4A2-0A6D41FAAC73}";
		const string _SendToWebCommandSetID = "{783107ED-578D-495d-90FF-031B3447D8E1}";

		const string _TransformCommandSetID = "{21FC2CC6-5CCB-4e6f-8453-D4BD955117D8}";

		const string _PrintResponseToWebSphereSetID = "{238097A5-AB3D-4737-A1E3-A99C02718C8F}";
		const string _WebSphereToBTXMLSetID = "{DB0E0055-5E7A-4067-8227-6C291B03D3EE}";
		const string _WebSphereToBTXMLPrintStatusSetID = "{455CD120-1C08-4881-98A8-062DDD88663F}";
		const string _OracleToBTXMLSetID = "{9C7EFAB8-8E6A-49dc-850F-BB8CDB87F161}";
		const string _SAPAIIToBTXMLSetID = "{67643B60-4FE2-4D34-B318-96FB91CD70DF}";

		const string _SearchReplaceSetID = "{62764E95-412A-49fe-B89E-087AB89A1806}";
		const string _XSLStyleSheetSetID = "{883F8E93-035E-44c5-A95A-CC3D7E17CC93}";

		/// <summary>
		/// The constructor writes this into the file metadata as BuilderVersion, next to the class
		/// name as BuilderName.
		/// </summary>
		const double _version = 1.0;

		// Header tags
		const string _versionTag = "Version";
		/// <summary>
		/// ParseTaskListVersion parses everything after this tag with int.Parse, whose default
		/// style allows surrounding spaces, so "Configuration Version: 80100" gives 80100.
		/// </summary>
		const string _taskListVersionTag = "Configuration Version:";

		// Common tags
		const string _propertyTag = "Properties";
		const string _setIDTag = "SetID";
		const string _handlerIDTag = "HandlerID";

		// Task list structure tags
		const string _jobServerTag = "JobServer";
		const string _taskListVarTag = "CustomVariables";
		/// <summary>
		/// These paths are XPath steps relative to the JobServer node. ParseTaskListXML prefixes
		/// them with the JobServer step, and ReadJobHandler applies them to a job handler node with
		/// SelectNodes.
		/// </summary>
		const string _taskListHandlerTag = "BarTenderCommandHandlers/BarTenderCommandHandler";
		const string _taskListJobTag = "JobHandlers/JobHandler";
		const string _taskListMonitortag = "Monitor";
		const string _taskListTransformsTag = "Transforms";
		const string _taskListCommandsTag = "Commands/Command";
		const string _taskListSubNodeTag = "Variable";
		/// <summary>
		/// ReadCommentAndVariables takes custom variables with one of these two keys as file
		/// settings instead of turning them into variables.
		/// </summary>
		const string _taskListCommentTag = "__COMMENTS";
		const string _taskListPopupCommentsTag = "__PopupCommentsTag";
		const string _integrationEnabledTag = "Enabled";
		const string _integrationNameTag = "Name";
		const string _varKeyTag = "Key";
		const string _varValueTag = "Value";

		// File trigger tags
		const string _fileTriggerDetectionTypeTag = "DetectionType";
		const string _fileTriggerDetectionActionTag = "PostAction";
		const string _fileTriggerTimeGranularityTag = "TimeGranularity";
		const string _fileTriggerScanInvertalTag = "ScanInterval";
		const string _fileTriggerScanFolderTag = "ScanFolder";
		const string _fileTriggerScanFilterTag = "ScanFilter";
		const string _fileTriggerRenameExtensionTag = "RenameExtension";
		const string _fileTriggerLockedTimeoutTag = "LockTimeout";
		const string _fileTriggerEncodingTag = "FileEncoderType";
		const string _fileTriggerMultipleScanningTag = "ScannedByMultipleCommanders";

		// Serial port trigger tags
		const string _serialTriggerPortTag = "SerialPortTriggerSerialPort";
		const string _serialTriggerBaudRateTag = "SerialPortTriggerBaudRate";
		const string _serialTriggerDataBitsTag = "SerialPortTriggerDataBits";
		const string _serialTriggerParityTag = "SerialPortTriggerParity";
		const string _serialTriggerStopBitsTag = "SerialPortTriggerStopBits";
		const string _serialTriggerFlowControlTag = "SerialPortTriggerFlowControl";
		const string _serialTriggerGreetingTag = "SerialPortTriggerGreeting";
		const string _serialTriggerResponseTag = "SerialPortTriggerResponse";
		const string _serialTriggerEventTag = "SerialPortTriggerEventType";
		const string _serialTriggerNumExpectedTag = "SerialPortTriggerNumExpected";
		const string _serialTriggerExpectedTag = "SerialPortTriggerExpected";
		const string _serialTriggerTrigSendCharsTag = "SerialPortTriggerTrigSendChars";
		const string _serialTriggerIdleTimeTag = "SerialPortTriggerIdleTime";
		const string _serialTriggerEncodingTag = "SerialPortTriggerEncoding";
		const string _serialTriggerSaveToFileTag = "SerialPortTriggerSaveToFile";
		const string _serialTriggerSaveFileNameTag = "SerialPortTriggerSaveFileName";
		const string _serialTriggerSaveFileEncoderTypeTag = "SerialPortTriggerSaveFileEncoderType";

		// TCP/IP trigger tags
		const string _tcpTriggerPortTag = "TcpTriggerSocketPort";
		const string _tcpTriggerTimeoutTag = "TcpTriggerSocketTimeout";
		const string _tcpTriggerMaximumConnectionTag = "TcpTriggerSocketMaxConn";
		const string _tcpTriggerWelcomeMessageTag = "TcpTriggerSocketWelcome";
		const string _tcpTriggerResponseMessageTag = "TcpTriggerSocketResponse";
		const string _tcpTriggerEncodingTag = "TcpTriggerMsgEncoding";
		const string _tcpTriggerEventTag = "TcpTriggerEventType";
		const string _tcpTriggerNumExpectedTag = "TcpTriggerNumExpected";
		const string _tcpTriggerExpectedTag = "TcpTriggerExpected";
		const string _tcpTriggerSendCharsTag = "TcpTriggerSendChars";
		const string _tcpTriggerIdleTimeTag = "TcpTriggerIdleTime";
		const string _tcpTriggerSaveDataTag = "TcpTriggerSaveData";
		const string _tcpTriggerFileNameTag = "TcpTriggerFileName";
		const string _tcpTriggerFileEncodingTag = "TcpTriggerFileEncoding";

		// Email trigger tags
		const string _emailTriggerForwardTo = "MailForwardTo";
		const string _emailTriggerInterval = "Interval";
		const string _emailTriggersubject = "Subject";
		const string _emailTriggerAction = "Action";
		const string _emailTriggerPop3Server = "Pop3Server";
		const string _emailTriggerPop3EmailAddress = "Pop3EmailAddress";
		const string _emailTriggerPop3Login = "Pop3Login";
		const string _emailTriggerPop3Password = "Pop3Password";
		const string _emailTriggerPop3Port = "Pop3Port";
		const string _emailTriggerSmtpServer = "SmtpServer";
		const string _emailTriggerSmtpFrom = "SmtpFrom";
		const string _emailTriggerSmtpRequiresLogin = "SmtpRequiresLogin";
		const string _emailTriggerSmtpLoginType = "SmtpLoginType";
		const string _emailTriggerSmtpLogin = "SmtpLogin";
		const string _emailTriggerSmtpPassword = "SmtpPassword";
		const string _emailTriggerSmtpPort = "SmtpPort";
		const string _emailTriggerTimeout = "Timeout";
		const string _emailTriggerSaveToFile = "SaveToFile";
		const string _emailTriggerSaveToFileName = "SaveToFileName";
		const string _emailTriggerSaveFileEncoderType = "SaveFileEncoderType";

		// OS command tags
		const string _osCommandWaitForCompletionTag = "WaitForCompletion";
		const string _osCommandStopIfFailsTag = "StopIfFails";
		const string _osCommandLogOutputTag = "LogOutput";
		const string _osCommandCommandLineTag = "CommandLine";

		// Send to TCP/IP command tags
		const string _sendTCPIPCommdIPTag = "IP";
		const string _sendTCPIPCommdPortTag = "Port";
		const string _sendTCPIPCommdTerminateWhenDoneTag = "TerminateWhenDone";
		const string _sendTCPIPCommdEncodingTag = "Encoding";
		const string _sendTCPIPCommdSendToInboundTag = "ResponseThruOriginalChannel";
		const string _sendTCPIPCommdInputTag = "InputType";
		const string _sendTCPIPCommdCustomTag = "CustomType";
		const string _sendTCPIPCommdCustomOutputTag = "Output";
		const string _sendTCPIPCommdInputEncodeTag = "InputEncoding";
		const string _sendTCPIPCommdInputFileTag = "InputPath";

		// Send to web command tags
		const string _sendWebCommdURLTag = "ConnectionURL";
		const string _sendWebCommdMethodTag = "ConnectionMethod";
		const string _sendWebCommdContentTypeTag = "ContentType";
		const string _sendWebCommdAuthenTag = "AuthenticateMethod";
		const string _sendWebCommdUIDTag = "AuthenticateUID";
		const string _sendWebCommdPWDTag = "AuthenticatePWD";
		const string _sendWebCommdDomainTag = "AuthenticateDomain";
		const string _sendWebCommdSuccessCodesTag = "SuccessfulCodes";
		const string _sendWebCommdInputTag = "InputType";
		const string _sendWebCommdCustomTag = "CustomType";
		const string _sendWebCommdCustomOutputTag = "Output";
		const string _sendWebCommInputEncodeTag = "InputEncoding";
		const string _sendWebCommdInputFileTag = "InputPath";
		const string _sendWebCommdRequestTag = "ReqVariablePair";
		const string _sendWebCommdKeyTag = "Key";
		const string _sendWebCommdValueTag = "Value";
		const string _sendWebCommdIfSaveResponseToFileTag = "IfSaveResponseToFile";
		const string _sendWebCommdResponseFileTag = "ResponseFileName";

		// Save to file command tags
		const string _saveFilePathTag = "Path";
		const string _saveFilePathVariableTag = "Variable";
		const string _saveFileModeTag = "FileMode";
		const string _saveFileEncodingTag = "Encoding";
		const string _saveFileOverwriteTimeoutTag = "Timeout";
		const string _saveFileInputTag = "InputType";
		const string _saveFileCustomTag = "CustomType";
		const string _saveFileCustomOutputTag = "Output";
		const string _saveFileCustomInputEncodeTag = "InputEncoding";
		const string _saveFileInputFileTag = "InputPath";

		// Transform tags
		const string _transformTag = "Transform";
		const string _transformSourceTag = "SourceType";
		const string _transformSetXslEmbeddedTag = "Embedded";
		const string _transformSetXslTextTag = "XslText";
		const string _transformSetXslFileTag = "XslFileName";
		const string _transformSearchReplaceActionListTag = "SRActionItem";
		const string _transformSearchReplaceActionTag = "SRAction";
		const string _transformSearchReplaceSearchTypeTag = "SRSearchType";
		const string _transformSearchReplaceDescriptionTag = "SRDescription";
		const string _transformSearchReplaceFirstOnlyTag = "SRFirstOnly";
		const string _transformSearchReplaceSearchStrTag = "SRSearchStr";
		const string _transformSearchReplaceReplaceStrTag = "SRReplaceStr";
		/// <summary>
		/// Matches only when the whole value starts with "![CDATA[" and ends with "]]", and the
		/// capture keeps what lies between them. Without the Singleline option "." does not match a
		/// newline, so a multi-line value is left as it is.
		/// </summary>
		const string _regCDATAString = "^!\\[CDATA\\[(.*)\\]\\]$";

		/// <summary>
		/// A positional table read by CodePageIDToActionTextEncoding. The stored encoding code is
		/// an index into it, so inserting or reordering entries changes the meaning of every code
		/// after that point. The 32 entries cover indexes 0 to 31.
		/// </summary>
		static readonly int[] _CodePageMap =
		{
			1200,1201,65001,0,1256,1257,1250,
			936,950,1251,1253,1255,932,949,1361,874,
			1254,1252,850,20127,1258,28596,28594,28592,
			28595,28597,28598,28591,28599,28603,-899,54936
		};

		/// <summary>
		/// Each array below turns a stored integer code into an enum value by position, so code 0
		/// is the first entry. A code outside the array throws IndexOutOfRangeException, and
		/// ReadJobHandler's rethrow turns that into a failed conversion.
		/// </summary>
		static readonly DetectionMethod[] _DetectionMathodMap =
		{
			DetectionMethod.Immediate,
			DetectionMethod.Polling
		};

		static readonly FileAction[] _DectectionActionMap =
		{
			FileAction.Rename,
			FileAction.Delete
		};

		/// <summary>
		/// The serial maps follow the same positional rule. For example, a stored parity code of 2
		/// selects Parity.None and a flow-control code of 1 selects Handshake.RequestToSend.
		/// </summary>
		static readonly Parity[] _ParityMap =
		{
			Parity.Even,
			Parity.Odd,
			Parity.None,
			Parity.Mark,
			Parity.Space
		};

		static readonly StopBits[] _StopBitsMap =
		{
			StopBits.None,
			StopBits.One,
			StopBits.OnePointFive,
			StopBits.Two
		};

		static readonly Handshake[] _HandshakeMap =
		{
			Handshake.XOnXOff,
			Handshake.RequestToSend,
			Handshake.None
		};

		static readonly EmailArrivalAction[] _EmailArrivalActionMap =
		{
			EmailArrivalAction.ForwardAndDelete,
			EmailArrivalAction.Delete
		};

		/// <summary>
		/// Only CreateSaveFileAction uses this map. The save actions built for trigger data set
		/// SerializedSuffix directly.
		/// </summary>
		static readonly FileActionSaveMethod[] _FileActionSaveMethodMap =
		{
			FileActionSaveMethod.SerializedSuffix,
			FileActionSaveMethod.Append,
			FileActionSaveMethod.Overwrite
		};

		static readonly HttpAuthentication[] _AuthenticationMap =
		{
			HttpAuthentication.Anonymous,
			HttpAuthentication.CurrentUser,
			HttpAuthentication.SpecifiedUser
		};

		/// <summary>
		/// Keyed by the method text itself rather than by a numeric code. The dictionary uses the
		/// default case-sensitive comparer, so "post" or an unlisted method such as "PATCH" throws
		/// KeyNotFoundException in CreateSendWebRequestAction.
		/// </summary>
		static readonly Dictionary<string, WebRequestMethod> _WebRequestMethodMap = new Dictionary<string, WebRequestMethod>()
		{
			{ "DELETE", WebRequestMethod.DELETE },
			{ "GET", WebRequestMethod.GET },
			{ "HEAD", WebRequestMethod.HEAD },
			{ "POST", WebRequestMethod.POST },
			{ "PUT", WebRequestMethod.PUT }
		};

		/// <summary>
		/// Unlike the other maps, this one is read with the stored code minus one. So SRAction 3
		/// selects Replace and SRAction 8 selects DeleteEverythingAfter.
		/// </summary>
		static readonly StringTransformType[] _StringTransformTypeMap =
		{
			StringTransformType.InsertAfter,
			StringTransformType.InsertBefore,
			StringTransformType.Replace,
			StringTransformType.Delete,
			StringTransformType.Prepend,
			StringTransformType.Append,
			StringTransformType.DeleteEverythingBefore,
			StringTransformType.DeleteEverythingAfter
		};

		static readonly StringTransformSearchSyntax[] _StringTransformSearchSyntaxMap =
		{
			StringTransformSearchSyntax.Literal,
			StringTransformSearchSyntax.Wildcards,
			StringTransformSearchSyntax.RegularExpression
		};

		#endregion

		#region Member definitions

		/// <summary>
		/// The raw header text up to the 0x1A terminator, with each byte widened to one char. Only
		/// TraceHeader reads it back.
		/// </summary>
		string _header;
		/// <summary>
		/// The first UInt32 after the header. It is either uint.MaxValue, which means a table of
		/// archive versions follows, or the version of archive 0.
		/// </summary>
		uint _formatVersion;
		uint _appVersion;

		string _bartenerOEMName;
		string _cmdrDocumentID;
		/// <summary>
		/// The decoded XML body set by ReadTaskListContent. It stays unset until a conversion
		/// reaches that step, and ParseTaskListXML and both decoded-task-list getters parse it
		/// again from the text.
		/// </summary>
		string _taskListXML;

		// Converted from cmdr version string
		int _cmdrVersion;
		// Converted from task list XML configuration version
		int _taskListVersion;
		/// <summary>
		/// Maps an archive id to its version. ReadHeader always fills this before it returns,
		/// either from the table or under key 0, and reads key 0 when the header gives no task list
		/// version.
		/// </summary>
		Dictionary<int, uint> _archiveVersions = new Dictionary<int, uint>();

		/// <summary>
		/// Maps a SetID to its creation function; the constructor fills it once. ReadJobHandler
		/// casts a monitor function's result to Integration. It accepts a single action, a group or
		/// null from the command functions.
		/// </summary>
		Dictionary<string, Func<XmlNodeWrapper, IntegrationAction>> _actionCreationFunctionMap =
			new Dictionary<string, Func<XmlNodeWrapper, IntegrationAction>>();

		/// <summary>
		/// Handler options keyed by UniqueID. ParseTaskListXML fills this before reading any job
		/// handler, so BindBTCommandHandler can look up each command's HandlerID. A later handler
		/// with the same UniqueID replaces the earlier one.
		/// </summary>
		Dictionary<string, BarTenderCommandOptions> _btCommandHandlers = new Dictionary<string, BarTenderCommandOptions>();

		/// <summary>
		/// Static, so all instances share one array. GetCmdrEncryptKey writes into it and then
		/// returns that same array.
		/// </summary>
		static readonly byte[] _cmdrEncryptKey = new byte[32];

		static readonly byte[] _btPwdEncryptKey = new byte[32];

		/// <summary>
		/// One static log shared by all instances. LogMessage writes every message to it.
		/// </summary>
		static Log _log = new Log();

		/// <summary>
		/// The constructor sets its metadata. ParseTaskListXML adds the integrations, variables and
		/// descriptions during Convert.
		/// </summary>
		public IntegrationFile IntegrationFile { get; private set; }
		/// <summary>
		/// The formatted text of each logged message whose level passes the filter in LogMessage,
		/// so a caller can show it after Convert returns.
		/// </summary>
		public List<string> Messages { get; private set; }
		#endregion

		#region public member functions
		/// <summary>
		/// Registers the creation functions. Six SetIDs share CreateXslTransformAction, which
		/// switches on the SetID again to pick the transform type. The transform command SetID goes
		/// to CreateTransformAction, which sends its Transform child back through this same map.
		/// </summary>
		public TaskListToIntegrationFileConverter()
		{
			IntegrationFile = new IntegrationFile();
			Messages = new List<string>();
			IntegrationFile.Metadata.Properties.BuilderName = GetType().Name;
			IntegrationFile.Metadata.Properties.BuilderVersion = _version;
			// File Monitor Integration
			_actionCreationFunctionMap[_FileMonitorSetID] = CreateFileTriggerIntegration;
			// Serial Port Monitor Integration
			_actionCreationFunctionMap[_SerialPortMonitorSetID] = CreateSerialPortIntegration;
			// TCP/IP Port Monitor Integration
			_actionCreationFunctionMap[_TCPIPMonitorSetID] = CreateSocketIntegration;
			// Email Port Monitor Integration
			_actionCreationFunctionMap[_EmailMonitorSetID] = CreateEmailTriggerIntegration;
			// BTXML Task Monitor
			_actionCreationFunctionMap[_BTXMLCommandSetID] = CreateBarTenderBatchAction;
			// BarTender Command Monitor
			_actionCreationFunctionMap[_BarTenderCommandSetID] = CreateBarTenderCommandLineAction;
			// Integration Command Script
			_actionCreationFunctionMap[_CommanderScriptSetID] = CreateIntegrationCommandScriptAction;
			// OS Command
			_actionCreationFunctionMap[_OSCommandSetID] = CreateShellCommandAction;
			// Save to File Command
			_actionCreationFunctionMap[_SaveToFileCommandSetID] = CreateSaveFileAction;
			// Send to TCP Command
			_actionCreationFunctionMap[_SendToTCPIPCommandSetID] = CreateSendSocketAction;
			// Send to Web Command
			_actionCreationFunctionMap[_SendToWebCommandSetID] = CreateSendWebRequestAction;
			// Transform Command
			_actionCreationFunctionMap[_TransformCommandSetID] = CreateTransformAction;
			// Print Response to WebSphere Transform
			_actionCreationFunctionMap[_PrintResponseToWebSphereSetID] = CreateXslTransformAction;
			// WebSphere To BTXML Transform
			_actionCreationFunctionMap[_WebSphereToBTXMLSetID] = CreateXslTransformAction;
			// WebSphere to BTXML With Status Transform
			_actionCreationFunctionMap[_WebSphereToBTXMLPrintStatusSetID] = CreateXslTransformAction;
			// Oracle to BTXML Transform
			_actionCreationFunctionMap[_OracleToBTXMLSetID] = CreateXslTransformAction;
			// SAP to BTXML Transform
			_actionCreationFunctionMap[_SAPAIIToBTXMLSetID] = CreateXslTransformAction;
			// Search and Replace Transform
			_actionCreationFunctionMap[_SearchReplaceSetID] = CreateSearchReplaceAction;
			// Custom XSL Transform
			_actionCreationFunctionMap[_XSLStyleSheetSetID] = CreateXslTransformAction;
		}

		/// <summary>
		/// Logs the fields parsed by ReadHeader and ReadOEMVersion. Convert(Stream) calls it after
		/// the header and before the body, so the values are logged even when the version is then
		/// rejected. The archive version table is printed to the console.
		/// </summary>
		public void TraceHeader()
		{
			LogMessage(LogLevel.Information, "File Header:\n{0}", _header);
			LogMessage(LogLevel.Information, "Commander version: {0}", _cmdrVersion);
			LogMessage(LogLevel.Information, "FormatVerion: {0:X}", _formatVersion);
			LogMessage(LogLevel.Information, "Application verion: {0}", _appVersion);
			LogMessage(LogLevel.Information, "OEM BT name: {0}", _bartenerOEMName);
			LogMessage(LogLevel.Information, "CmdrDocID: {0}", _cmdrDocumentID);
			LogMessage(LogLevel.Information, "Task List version: {0}\n", _taskListVersion);

			foreach (KeyValuePair<int, uint> item in _archiveVersions)
			{
				Console.WriteLine("Archive version[{0}] = {1}", item.Key, item.Value);
			}
		}

		/// <summary>
		/// Parses _taskListXML again and writes it indented to fileName, creating the file or
		/// truncating an existing one. Any exception, whether from loading, parsing or writing, is
		/// logged and gives false instead of propagating.
		/// </summary>
		public bool SaveDecodedTaskListToFile(string fileName)
		{
			try
			{
				XmlDocument taskDoc = new XmlDocument();
				taskDoc.LoadXml(_taskListXML);
				using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
				{
					XmlWriterSettings writerSetting = new XmlWriterSettings();
					writerSetting.Indent = true;
					using (XmlWriter writer = XmlWriter.Create(fs, writerSetting))
					{
						taskDoc.Save(writer);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				LogMessage(LogLevel.Error, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Does the same parse and indented output as SaveDecodedTaskListToFile, but into a string.
		/// Returns null on any exception.
		/// </summary>
		public string GetDecodedTaskList()
		{
			try
			{
				XmlDocument taskDoc = new XmlDocument();
				taskDoc.LoadXml(_taskListXML);
				StringBuilder sb = new StringBuilder();
				XmlWriterSettings writerSetting = new XmlWriterSettings();
				writerSetting.Indent = true;
				// The XmlWriter is never disposed or flushed here, so the builder may not yet hold
				// all of the output when it is read.
				taskDoc.Save(XmlWriter.Create(sb, writerSetting));
				return sb.ToString();
			}
			catch (Exception ex)
			{
				LogMessage(LogLevel.Error, ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Opens the file read-only and hands it to Convert(Stream). The name is set from the file
		/// name without its extension, and the integration XML is logged, whether or not the inner
		/// conversion succeeded. Exceptions from opening the file are caught here and give false.
		/// </summary>
		public bool Convert(String fileName)
		{
			try
			{
				LogMessage(LogLevel.Information, "Reading '{0}'", fileName);
				using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					bool ret = Convert(fs, fileName);
					IntegrationFile.Name = System.IO.Path.GetFileNameWithoutExtension(fileName);
					LogMessage(LogLevel.Information, "Integration File:\n{0}", IntegrationFile.ToXML());
					return ret;
				}
			}
			catch (Exception ex)
			{
				LogMessage(LogLevel.Error, Resources.Msg_Converter_GeneralError, fileName, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// The bytes are read through a MemoryStream, so they must follow the same header and body
		/// layout as a file. A null array makes the MemoryStream constructor throw, which the catch
		/// turns into false.
		/// </summary>
		public bool Convert(byte[] content, string integrationName)
		{
			try
			{
				LogMessage(LogLevel.Information, "Reading byte area");
				using (MemoryStream ms = new MemoryStream(content))
				{
					bool ret = Convert(ms, integrationName);
					// The name is applied only on success and only when it is non-blank, and the
					// extension is stripped, as in the file overload.
					if (ret == true && !string.IsNullOrWhiteSpace(integrationName))
					{
						IntegrationFile.Name = System.IO.Path.GetFileNameWithoutExtension(integrationName);
					}
					return ret;
				}
			}
			catch (Exception ex)
			{
				LogMessage(LogLevel.Error, Resources.Msg_Converter_GeneralParseError, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Reads the stream from its current position in the order the layout requires. Each step
		/// consumes the bytes that the next step expects, so no step can be reordered or skipped.
		/// The BinaryReader is not disposed, which leaves the stream to its caller. Every failure,
		/// including the version check and an unrecognized body, is thrown, logged in the catch,
		/// and returned as false.
		/// </summary>
		public bool Convert(Stream dataStream, string name)
		{
			try
			{
				BinaryReader reader = new BinaryReader(dataStream);

				ReadHeader(reader, name);

				ReadOEMVersion(reader, name);

				TraceHeader();

				// Task list versions below 80100 are rejected before any content is read.
				if (_taskListVersion >= 80100)
				{
					ReadTaskListContent(reader);

					// ParseTaskListXML returns false only when the XML has no JobServer child.
					// Errors inside ReadJobHandler are rethrown and reach the catch below instead.
					if (!ParseTaskListXML())
					{
						throw new Exception(string.Format(Resources.Msg_Converter_UnrecognizedFormat, name));
					}
				}
				else
				{
					throw new Exception(String.Format(Resources.Msg_Converter_VersionNotSupported, _taskListVersion));
				}

				return true;
			}
			catch (Exception ex)
			{
				LogMessage(LogLevel.Error, Resources.Msg_Converter_GeneralParseError, ex.Message);
				return false;
			}
		}

		#endregion

		#region private member functions

		/// <summary>
		/// Takes the first space-separated token as a number read with the invariant culture, so
		/// "8.5" parses the same under any locale. Only a second token that starts with "SR" adds a
		/// patch, and other tokens are ignored. An empty string gives 0. Any parse failure,
		/// including "SR" with no digits after it, makes the whole result 0.
		/// </summary>
		int VersionStringToInt(string valueString)
		{
			string[] splits = valueString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (splits.Length == 0)
			{
				return 0;
			}

			try
			{
				double value = double.Parse(splits[0], System.Globalization.CultureInfo.InvariantCulture);
				int patch = 0;

				if (value > 0 && splits.Length >= 2 && splits[1].StartsWith("SR"))
				{
					patch = int.Parse(splits[1].Substring(2));
				}
				// Values of 10000 or more are taken as already encoded; smaller ones are scaled by
				// 100 and the SR patch is added. For example "8.0 SR2" gives 802, and "9.10" gives
				// 910.
				return value >= 10000 ? (int)value : (int)(value * 100) + patch;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns -1 when no "Version" tag or no value follows it, 0 for versions too old for task
		/// lists, a bucket value for some ranges, and otherwise the number from VersionStringToInt.
		/// For example, "Version:7.0" gives 700 directly. "Version=80001;" falls in the 80000 to
		/// 80002 range and gives 770.
		/// </summary>
		int ParseCommanderVersion(string versionString)
		{
			int versionPos = versionString.IndexOf(_versionTag);
			if (versionPos < 0)
			{
				return -1;
			}

			// versionPos now points at the character right after the tag. That character must be
			// ':' or '='; any other character leaves versionValue empty, and the method returns
			// -1.
			versionPos += _versionTag.Length;
			string versionValue = "";
			// Two header syntaxes are accepted: "Version:value" to the end of the line, or
			// "Version=value;" ending at the first semicolon. An '=' form with no ';' leaves the
			// value empty and yields -1.
			if (versionString[versionPos] == ':')
			{
				versionValue = versionString.Substring(versionPos + 1);
			}
			else if (versionString[versionPos] == '=')
			{
				int endPos = versionString.IndexOf(';', versionPos + 1);
				if (endPos >= 0)
				{
					versionValue = versionString.Substring(versionPos + 1, endPos - versionPos - 1);
				}
			}

			if (!string.IsNullOrEmpty(versionValue))
			{
				int ver = VersionStringToInt(versionValue);
				// Encoded versions are folded into the coarse buckets compared elsewhere (700,
				// 711, 770); 0 marks a version too old for task lists, and -1 means no version was
				// found.
				if (ver >= 10000 && ver < 20004)
					return 0; // task list is not supported.
				if (ver >= 20004 && ver < 71001)
					return 700;
				if (ver >= 71001 && ver < 80000)
					return 711;
				if (ver >= 80000 && ver <= 80002)
					return 770;

				return ver;
			}

			return -1;
		}
		/// <summary>
		/// Returns the integer after "Configuration Version:". It returns -1 when the tag is absent
		/// or the rest of the line is not a plain integer, so "80100 beta" gives -1.
		/// </summary>
		int ParseTaskListVersion(string versionString)
		{
			int pos = versionString.IndexOf(_taskListVersionTag);
			if (pos < 0)
			{
				return -1;
			}

			string valueString = versionString.Substring(pos + _taskListVersionTag.Length);
			try
			{
				return int.Parse(valueString);
			}
			catch { return -1; }
		}

		/// <summary>
		/// Reads the file prologue in order: a two-character lead-in, text header lines up to byte
		/// 0x1A, a UInt32 format version, an optional archive version table, and a UInt32
		/// application version. The header lines set _cmdrVersion and _taskListVersion, which
		/// Convert and the builders read later.
		/// </summary>
		void ReadHeader(BinaryReader reader, string name)
		{
			StringBuilder headerBuilder = new StringBuilder();

			char[] tmp = reader.ReadChars(2);
			// This only rejects the stream when neither of the first two bytes matches CR LF. A
			// stream where just one of them matches still passes.
			if (tmp[0] != '\r' && tmp[1] != '\n')
			{
				throw new Exception(string.Format(Resources.Msg_Converter_UnrecognizedFormat, name));
			}

			// The header is scanned byte by byte up to the 0x1A terminator. More than 512
			// collected bytes, or end of stream before the terminator, ends the conversion with an
			// error.
			const int maxHeaderLength = 512;
			// The max length of header is 512 byte. We should find the end before that.
			while (true)
			{
				byte b = reader.ReadByte();
				if (b == 0x1a) // == CRT + Z
				{
					break;
				}
				// Each byte is widened to one char, so the header is treated as single-byte text;
				// a multi-byte character would show up as several chars.
				headerBuilder.Append((char)b);
				if (headerBuilder.Length > maxHeaderLength)
				{
					throw new Exception(string.Format(Resources.Msg_Converter_UnrecognizedFormat, name));
				}
			}

			_header = headerBuilder.ToString();
			// Splitting on both CR and LF, with empty entries removed, gives one entry per text
			// line whether lines end in CR LF or a bare LF.
			string[] headers = _header.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string headerLine in headers)
			{
				// The Commander version must be found first. Only the lines after it are searched
				// for the task list version, and the search stops at the first positive value.
				if (_cmdrVersion <= 0)
				{
					// A line without the tag returns -1 and a too-old version returns 0. Both keep
					// this branch active, so the next line is tried again as a version line.
					_cmdrVersion = ParseCommanderVersion(headerLine);
				}
				else
				{
					_taskListVersion = ParseTaskListVersion(headerLine);
					if (_taskListVersion > 0)
					{
						break;
					}
				}

			}

			// Only -1, meaning no line held a usable version, stops the conversion here. A 0 from
			// a too-old version passes, and the task list version check in Convert decides
			// instead.
			if (_cmdrVersion < 0)
			{
				throw new Exception(string.Format(Resources.Msg_Converter_UnrecognizedFormat, name));
			}


			_formatVersion = reader.ReadUInt32();
			// A format version of uint.MaxValue means a count of (id, version) pairs follows. Any
			// other value is itself the version of archive 0.
			if (_formatVersion == uint.MaxValue)
			{
				// In this form the table holds archiveCount pairs of an Int32 id and a UInt32
				// version, and a repeated id keeps the later version. A count of zero or less
				// reads no pairs.
				int archiveCount = reader.ReadInt32();
				for (int i = 0; i < archiveCount; i++)
				{
					int id = reader.ReadInt32();
					uint version = reader.ReadUInt32();
					_archiveVersions[id] = version;
				}
			}
			else
			{
				_archiveVersions[0] = _formatVersion;
			}
			// When the header gives no task list version, archive 0's version is used. Convert
			// then rejects anything below 80100.
			if (_taskListVersion <= 0)
			{
				// When the table form has no id 0, this indexer throws KeyNotFoundException, which
				// Convert reports as a parse error.
				_taskListVersion = (int)_archiveVersions[0];
			}

			// Read last, so the next bytes in the stream are the two counted strings that
			// ReadOEMVersion reads.
			_appVersion = reader.ReadUInt32();
		}

		/// <summary>
		/// Reads two counted strings in the format that ReadCStringObject decodes. They are stored
		/// only for TraceHeader.
		/// </summary>
		void ReadOEMVersion(BinaryReader reader, string name)
		{
			_bartenerOEMName = ReadCStringObject(reader);
			_cmdrDocumentID = ReadCStringObject(reader);
		}

		/// <summary>
		/// The body layout is a UInt32 of flags, a UInt32 byte length, and then that many bytes.
		/// ReadBytes returns fewer bytes instead of throwing when the stream ends early, so a
		/// truncated body is not detected here.
		/// </summary>
		void ReadTaskListContent(BinaryReader reader)
		{
			uint flag = reader.ReadUInt32();
			// Bit 0 of the flag selects Blowfish-ECB decryption. Otherwise the buffer is taken as
			// raw UTF-16LE text.
			bool encryptContent = ((flag & 1) != 0);
			uint length = reader.ReadUInt32();
			byte[] taskListBuffer = reader.ReadBytes((int)length);

			_taskListXML = encryptContent ? BlowFishDecrypt(taskListBuffer, GetCmdrEncryptKey()) : Encoding.Unicode.GetString(taskListBuffer);
		}

		/// <summary>
		/// Applies a cached handler's run-as account, password and retry count to an action. An ID
		/// with no cached handler leaves the action unchanged. The account is used only when it is
		/// non-empty and UseAccount is set, while the retry count is applied whatever the account
		/// settings are.
		/// </summary>
		void BindBTCommandHandler(IntegrationAction action, string btHandlerID)
		{
			BarTenderCommandOptions btcommandOption = _btCommandHandlers.ContainsKey(btHandlerID) ? _btCommandHandlers[btHandlerID] : null;
			if (btcommandOption == null)
			{
				return;
			}

			if (!string.IsNullOrEmpty(btcommandOption.Account) && btcommandOption.UseAccount)
			{
				string[] accountParts = btcommandOption.Account.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
				if (accountParts.Length == 2)
				{
					action.Credentials.Domain = accountParts[0];
					action.Credentials.UserName = accountParts[1];
				}
				else
				{
					action.Credentials.UserName = accountParts[0];
				}

				if (!string.IsNullOrEmpty(btcommandOption.Password))
				{
					string pwdString = btcommandOption.Password;
					// Restores the Base64 padding that the stored password leaves out. For
					// example, 10 characters are padded with '=' to 12. The decrypted text is then
					// cut at the first NUL, which removes the block padding.
					int validLength = (pwdString.Length + 3) / 4 * 4;
					pwdString = BlowFishDecrypt(System.Convert.FromBase64String(pwdString.PadRight(validLength, '=')), GetBTHandlerPwdEncryptKey());
					int strEndPos = pwdString.IndexOf('\0');
					action.Credentials.Password.Value = strEndPos >= 0 ? pwdString.Substring(0, strEndPos) : pwdString;
				}
			}
			// Only the three BarTender action types take retry settings. For any other action
			// type, MaxRetries is ignored.
			if (btcommandOption.MaxRetries > 0)
			{
				if (action is BarTenderCommandLineAction)
				{
					(action as BarTenderCommandLineAction).ResendFailedJobs = true;
					(action as BarTenderCommandLineAction).MaximumRetriesOnEngineFailure = btcommandOption.MaxRetries;
				}
				else if (action is BarTenderBatchAction)
				{
					(action as BarTenderBatchAction).ResendFailedJobs = true;
					(action as BarTenderBatchAction).MaximumRetriesOnEngineFailure = btcommandOption.MaxRetries;
				}
				else if (action is IntegrationCommandScriptAction)
				{
					(action as IntegrationCommandScriptAction).ResendFailedJobs = true;
					(action as IntegrationCommandScriptAction).MaximumRetriesOnEngineFailure = btcommandOption.MaxRetries;
				}
			}
		}

		/// <summary>
		/// Builds the action that the serial, socket and email triggers add when their save-data
		/// flag is set. The encoding argument is an index into _CodePageMap, not a code page
		/// number.
		/// </summary>
		SaveFileAction CreateSaveToFileAction(string filePath, int encoding)
		{
			SaveFileAction saveFileAction = new SaveFileAction();
			// Saves the raw trigger data with a serialized suffix. The internal flag variable is
			// set to true on this save action.
			saveFileAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("InitialEventData");
			saveFileAction.SaveMode = FileActionSaveMethod.SerializedSuffix;
			saveFileAction.File.Path = filePath;
			saveFileAction.TextEncoding = CodePageIDToActionTextEncoding(encoding);
			saveFileAction.Variables["%__internal_save_trigger_event_file_info__%"] = true;
			return saveFileAction;
		}

		/// <summary>
		/// Builds a FileTriggerIntegration from the monitor's Properties node. The optional enum
		/// codes and the encoding apply only when their tags hold text, while the folder, filter,
		/// rename extension and lock timeout are always read. When the multiple-scanning tag is
		/// missing, the default depends on the header version: false below 910, otherwise true.
		/// </summary>
		IntegrationAction CreateFileTriggerIntegration(XmlNodeWrapper monitor)
		{
			XmlNodeWrapper triggerEventData = monitor[_propertyTag];
			FileTriggerIntegration fileTriggeredIntegration = new FileTriggerIntegration();

			// The detection code is positional: 0 selects Immediate and 1 selects Polling. For the
			// post action, 0 renames and 1 deletes.
			if (XmlNodeHasValue(triggerEventData[_fileTriggerDetectionTypeTag]))
				fileTriggeredIntegration.DetectionMethod = _DetectionMathodMap[(int)triggerEventData[_fileTriggerDetectionTypeTag]];

			if (XmlNodeHasValue(triggerEventData[_fileTriggerDetectionActionTag]))
				fileTriggeredIntegration.DetectionAction = _DectectionActionMap[(int)triggerEventData[_fileTriggerDetectionActionTag]];

			// The stored scan interval is multiplied by TimeGranularity when that tag exists, and
			// by 1 otherwise. For example, ScanInterval 5 with TimeGranularity 1000 gives a
			// polling interval of 5000.
			int intervalBase = 1;
			// for the compatible of old task list
			if (triggerEventData.HasChild(_fileTriggerTimeGranularityTag))
			{
				intervalBase = (int)triggerEventData[_fileTriggerTimeGranularityTag];
				fileTriggeredIntegration.PollingInterval = (int)triggerEventData[_fileTriggerScanInvertalTag];
			}

			fileTriggeredIntegration.PollingInterval = (int)triggerEventData[_fileTriggerScanInvertalTag] * intervalBase;
			fileTriggeredIntegration.ScanFolder.Path = (string)triggerEventData[_fileTriggerScanFolderTag];
			fileTriggeredIntegration.Filter = (string)triggerEventData[_fileTriggerScanFilterTag];
			fileTriggeredIntegration.DetectionExtension = (string)triggerEventData[_fileTriggerRenameExtensionTag];
			fileTriggeredIntegration.LockedFileTimeout = (int)triggerEventData[_fileTriggerLockedTimeoutTag];

			if (XmlNodeHasValue(triggerEventData[_fileTriggerEncodingTag]))
				fileTriggeredIntegration.Encoding = CodePageIDToActionTextEncoding((int)triggerEventData[_fileTriggerEncodingTag]);

			if (triggerEventData.HasChild(_fileTriggerMultipleScanningTag))
				fileTriggeredIntegration.MultipleScanning = (bool)triggerEventData[_fileTriggerMultipleScanningTag];
			else
				fileTriggeredIntegration.MultipleScanning = _cmdrVersion < 910 ? false : true;
			return fileTriggeredIntegration;
		}

		/// <summary>
		/// Builds a SerialPortIntegration. Port name, baud rate and data bits are always read,
		/// while parity, stop bits and handshake use the positional maps only when their tags hold
		/// text. The greeting and response go through RestoreControlChars, and the
		/// expected-character sequence goes through RestoreXmlControlChars.
		/// </summary>
		IntegrationAction CreateSerialPortIntegration(XmlNodeWrapper monitor)
		{
			XmlNodeWrapper triggerEventData = monitor[_propertyTag];
			SerialPortIntegration serialPortIntegration = new SerialPortIntegration();
			serialPortIntegration.Port.PortName = (string)triggerEventData[_serialTriggerPortTag];
			serialPortIntegration.Port.BaudRate = (int)triggerEventData[_serialTriggerBaudRateTag];
			serialPortIntegration.Port.DataBits = (int)triggerEventData[_serialTriggerDataBitsTag];

			if (XmlNodeHasValue(triggerEventData[_serialTriggerParityTag]))
				serialPortIntegration.Port.Parity = _ParityMap[(int)triggerEventData[_serialTriggerParityTag]];

			if (XmlNodeHasValue(triggerEventData[_serialTriggerStopBitsTag]))
				serialPortIntegration.Port.StopBits = _StopBitsMap[(int)triggerEventData[_serialTriggerStopBitsTag]];

			if (XmlNodeHasValue(triggerEventData[_serialTriggerFlowControlTag]))
				serialPortIntegration.Port.Handshake = _HandshakeMap[(int)triggerEventData[_serialTriggerFlowControlTag]];

			serialPortIntegration.WelcomeMessage = (SerializableString)CharacterAssistantConverter.RestoreControlChars((string)triggerEventData[_serialTriggerGreetingTag], false);
			serialPortIntegration.ResponseMessage = (SerializableString)CharacterAssistantConverter.RestoreControlChars((string)triggerEventData[_serialTriggerResponseTag], false);
			// Serial event codes start at 0: 0 waits for a character count, 1 for a character
			// sequence and 2 for an idle time. Any other code leaves TriggerEvent at its default.
			switch ((int)triggerEventData[_serialTriggerEventTag])
			{
				case 0:
					{
						int expectedNumber = (int)triggerEventData[_serialTriggerNumExpectedTag];
						serialPortIntegration.TriggerEvent = new CharacterNumberStreamDataEvent(expectedNumber);
					}
					break;
				case 1:
					{
						string expectedChars = CharacterAssistantConverter.RestoreXmlControlChars((string)triggerEventData[_serialTriggerExpectedTag], false);
						bool sendMatchedChar = (bool)triggerEventData[_serialTriggerTrigSendCharsTag];
						serialPortIntegration.TriggerEvent = new CharacterSequenceStreamDataEvent(expectedChars, sendMatchedChar);
					}
					break;
				case 2:
					{
						int idleTime = (int)triggerEventData[_serialTriggerIdleTimeTag];
						serialPortIntegration.TriggerEvent = new IdleStreamDataEvent(idleTime);
					}
					break;
			}

			if (XmlNodeHasValue(triggerEventData[_serialTriggerEncodingTag]))
			{
				serialPortIntegration.Encoding = CodePageIDToActionTextEncoding((int)triggerEventData[_serialTriggerEncodingTag]);
			}

			// The save action becomes the integration's first action, because ReadJobHandler
			// appends the transforms and commands only after the integration has been created.
			if ((bool)triggerEventData[_serialTriggerSaveToFileTag])
			{
				serialPortIntegration.Actions.Add(CreateSaveToFileAction((string)triggerEventData[_serialTriggerSaveFileNameTag],
													(int)triggerEventData[_serialTriggerSaveFileEncoderTypeTag]));
			}

			return serialPortIntegration;
		}

		/// <summary>
		/// Builds a SocketIntegration from the monitor's properties. Unlike the serial builder, it
		/// passes both the welcome and the response message through RestoreXmlControlChars.
		/// </summary>
		IntegrationAction CreateSocketIntegration(XmlNodeWrapper monitor)
		{
			XmlNodeWrapper triggerEventData = monitor[_propertyTag];
			SocketIntegration socketIntegration = new SocketIntegration();

			socketIntegration.Port = (int)triggerEventData[_tcpTriggerPortTag];
			int timeout = (int)triggerEventData[_tcpTriggerTimeoutTag];
			// A positive timeout is raised to at least 1000; zero or a negative value means no
			// timeout. For example, 200 becomes 1000 and 0 stays 0.
			socketIntegration.ReadTimeout = timeout <= 0 ? 0 : Math.Max(1000, timeout);
			socketIntegration.MaximumConnections = (int)triggerEventData[_tcpTriggerMaximumConnectionTag];
			socketIntegration.WelcomeMessage = (SerializableString)CharacterAssistantConverter.RestoreXmlControlChars((string)triggerEventData[_tcpTriggerWelcomeMessageTag], false);
			socketIntegration.ResponseMessage = (SerializableString)CharacterAssistantConverter.RestoreXmlControlChars((string)triggerEventData[_tcpTriggerResponseMessageTag], false);

			if (XmlNodeHasValue(triggerEventData[_tcpTriggerEncodingTag]))
				socketIntegration.Encoding = CodePageIDToActionTextEncoding((int)triggerEventData[_tcpTriggerEncodingTag]);

			// The TCP event codes start at 1, while the serial codes start at 0. Codes that are
			// not listed leave TriggerEvent at its default.
			switch ((int)triggerEventData[_tcpTriggerEventTag])
			{
				case 1:
					{
						int expectedNumber = (int)triggerEventData[_tcpTriggerNumExpectedTag];
						socketIntegration.TriggerEvent = new CharacterNumberStreamDataEvent(expectedNumber);
					}
					break;
				case 2:
					{
						string expectedChars = CharacterAssistantConverter.RestoreXmlControlChars((string)triggerEventData[_tcpTriggerExpectedTag], false);
						bool sendMatchedChar = (bool)triggerEventData[_tcpTriggerSendCharsTag];
						socketIntegration.TriggerEvent = new CharacterSequenceStreamDataEvent(expectedChars, sendMatchedChar);
					}
					break;
				case 3:
					{
						int idleTime = (int)triggerEventData[_tcpTriggerIdleTimeTag];
						socketIntegration.TriggerEvent = new IdleStreamDataEvent(idleTime);
						//  In the old behavior, when using idle time, there is no timeout.
						socketIntegration.ReadTimeout = 0;
					}
					break;
			}

			if ((bool)triggerEventData[_tcpTriggerSaveDataTag])
			{
				socketIntegration.Actions.Add(CreateSaveToFileAction((string)triggerEventData[_tcpTriggerFileNameTag],
													(int)triggerEventData[_tcpTriggerFileEncodingTag]));
			}
			return socketIntegration;
		}

		/// <summary>
		/// Builds an EmailTriggerIntegration by copying the POP3 and SMTP settings as stored. Both
		/// passwords are assigned as the stored text with no decryption step. SmtpLoginType 1 makes
		/// the SMTP login reuse the POP3 settings; any other value leaves UsePop3Setting false.
		/// </summary>
		IntegrationAction CreateEmailTriggerIntegration(XmlNodeWrapper monitor)
		{
			XmlNodeWrapper triggerEventData = monitor[_propertyTag];
			EmailTriggerIntegration emailTriggerIntegration = new EmailTriggerIntegration();

			emailTriggerIntegration.ForwardTo = (string)triggerEventData[_emailTriggerForwardTo];
			emailTriggerIntegration.CheckInterval = (int)triggerEventData[_emailTriggerInterval];
			emailTriggerIntegration.Subject = (string)triggerEventData[_emailTriggersubject];

			if (XmlNodeHasValue(triggerEventData[_emailTriggerAction]))
				emailTriggerIntegration.EmailDetectionAction = _EmailArrivalActionMap[(int)triggerEventData[_emailTriggerAction]];

			emailTriggerIntegration.MailSetup.Pop3.MailServer = (string)triggerEventData[_emailTriggerPop3Server];
			emailTriggerIntegration.MailSetup.Pop3.EmailAddress = (string)triggerEventData[_emailTriggerPop3EmailAddress];
			emailTriggerIntegration.MailSetup.Pop3.UserName = (string)triggerEventData[_emailTriggerPop3Login];
			emailTriggerIntegration.MailSetup.Pop3.Password.Value = (string)triggerEventData[_emailTriggerPop3Password];
			emailTriggerIntegration.MailSetup.Pop3.IncomingPort = (int)triggerEventData[_emailTriggerPop3Port];

			emailTriggerIntegration.MailSetup.Smtp.MailServer = (string)triggerEventData[_emailTriggerSmtpServer];
			emailTriggerIntegration.MailSetup.Smtp.EmailAddressFrom = (string)triggerEventData[_emailTriggerSmtpFrom];
			emailTriggerIntegration.MailSetup.Smtp.RequireAuthentication = (bool)triggerEventData[_emailTriggerSmtpRequiresLogin];
			emailTriggerIntegration.MailSetup.Smtp.UsePop3Setting = (int)triggerEventData[_emailTriggerSmtpLoginType] == 1;
			emailTriggerIntegration.MailSetup.Smtp.UserName = (string)triggerEventData[_emailTriggerSmtpLogin];
			emailTriggerIntegration.MailSetup.Smtp.Password.Value = (string)triggerEventData[_emailTriggerSmtpPassword];
			emailTriggerIntegration.MailSetup.Smtp.OutgoingPort = (int)triggerEventData[_emailTriggerSmtpPort];

			emailTriggerIntegration.MailSetup.Timeout = (int)triggerEventData[_emailTriggerTimeout];

			if ((bool)triggerEventData[_emailTriggerSaveToFile])
			{
				emailTriggerIntegration.Actions.Add(CreateSaveToFileAction((string)triggerEventData[_emailTriggerSaveToFileName],
													(int)triggerEventData[_emailTriggerSaveFileEncoderType]));
			}
			return emailTriggerIntegration;
		}


		/// <summary>
		/// The batch XML is the tagged EventData variable rather than text from the node. Only
		/// HandlerID is read from the command's properties.
		/// </summary>
		IntegrationAction CreateBarTenderBatchAction(XmlNodeWrapper command)
		{
			XmlNodeWrapper commandParam = command[_propertyTag];
			BarTenderBatchAction batchAction = new BarTenderBatchAction();
			batchAction.Name = Resources.DefaultValue_PrintBTXMLAction_Name;
			batchAction.BatchXml.Value = (SerializableString)VariableNames.GetVariableWithTags("EventData");

			BindBTCommandHandler(batchAction, (string)commandParam[_handlerIDTag]);
			return batchAction;
		}

		/// <summary>
		/// BarTenderCommandOptions parses the command's Properties node to get the command line,
		/// which is then passed through CorrectLegacyNames. The account and retries still come from
		/// the cached handler named by HandlerID, not from these options.
		/// </summary>
		IntegrationAction CreateBarTenderCommandLineAction(XmlNodeWrapper command)
		{
			XmlNodeWrapper commandParam = command[_propertyTag];
			BarTenderCommandLineAction barTenderCommandAction = new BarTenderCommandLineAction();
			BarTenderCommandOptions option = new BarTenderCommandOptions(commandParam);
			barTenderCommandAction.CommandLine.Value = (SerializableString)VariableNames.CorrectLegacyNames(option.CommandLine);

			BindBTCommandHandler(barTenderCommandAction, (string)commandParam[_handlerIDTag]);
			return barTenderCommandAction;
		}

		/// <summary>
		/// Has the same shape as the batch action: the script text is the tagged EventData
		/// variable, and only HandlerID is read.
		/// </summary>
		IntegrationAction CreateIntegrationCommandScriptAction(XmlNodeWrapper command)
		{
			XmlNodeWrapper commandParam = command[_propertyTag];
			IntegrationCommandScriptAction scriptAction = new IntegrationCommandScriptAction();
			scriptAction.Script.Value = (SerializableString)VariableNames.GetVariableWithTags("EventData");

			BindBTCommandHandler(scriptAction, (string)commandParam[_handlerIDTag]);

			return scriptAction;
		}

		IntegrationAction CreateShellCommandAction(XmlNodeWrapper command)
		{
			XmlNodeWrapper commandParam = command[_propertyTag];

			// Each flag has a default for when its tag is absent: Asynchronous true,
			// IgnoreCommandFailure true and LogCommandOutput false. WaitForCompletion and
			// StopIfFails are stored as the opposite of these properties, so both are negated. For
			// example, WaitForCompletion true gives Asynchronous false.
			ShellCommandAction shellAction = new ShellCommandAction()
			{
				Asynchronous = commandParam.HasChild(_osCommandWaitForCompletionTag) ? !(bool)commandParam[_osCommandWaitForCompletionTag] : true,
				IgnoreCommandFailure = commandParam.HasChild(_osCommandStopIfFailsTag) ? !(bool)commandParam[_osCommandStopIfFailsTag] : true,
				LogCommandOutput = commandParam.HasChild(_osCommandLogOutputTag) ? (bool)commandParam[_osCommandLogOutputTag] : false,
				Command =
				{
					Value = (SerializableString)VariableNames.CorrectLegacyNames((string)commandParam[_osCommandCommandLineTag])
				}
			};

			return shellAction;
		}

		IntegrationAction CreateSendSocketAction(XmlNodeWrapper command)
		{
			XmlNodeWrapper commandParam = command[_propertyTag];
			SendSocketAction sendSocketAction = new SendSocketAction();
			int ip = (int)commandParam[_sendTCPIPCommdIPTag];
			// Unpacks an IPv4 address from a packed int, high byte first. Because ip is signed, it
			// is widened to long for the mask, so the top octet comes out in 0..255. For example,
			// 0xC0A80001 gives 192.168.0.1.
			sendSocketAction.HostName = string.Format("{0}.{1}.{2}.{3}", (ip & 0xff000000) >> 24, (ip & 0x00ff0000) >> 16, (ip & 0x0000ff00) >> 8, (ip & 0xff));
			sendSocketAction.Port = (int)commandParam[_sendTCPIPCommdPortTag];
			// TerminateWhenDone is stored inverted, so true gives KeepAlive false.
			sendSocketAction.KeepAlive = !((bool)commandParam[_sendTCPIPCommdTerminateWhenDoneTag]);
			if (XmlNodeHasValue(commandParam[_sendTCPIPCommdEncodingTag]))
			{
				sendSocketAction.Encoding = CodePageIDToActionTextEncoding((int)commandParam[_sendTCPIPCommdEncodingTag]);
			}
			sendSocketAction.SendToInboundConnection = (bool)commandParam[_sendTCPIPCommdSendToInboundTag];
			// Input type codes: 0 sends the tagged EventData variable, 1 sends InitialEventData, 2
			// sends custom content and 3 sends the tagged Response variable. The save-file and web
			// builders use the same codes, and an unlisted code leaves the source at its default.
			switch ((int)commandParam[_sendTCPIPCommdInputTag])
			{
				case 0: //property message
					sendSocketAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("EventData");
					break;
				case 1: //initial message
					sendSocketAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("InitialEventData");
					break;
				case 2: //Custom
					{
						// CustomType 1 means inline text, which is restored with
						// RestoreXmlControlChars and passed through CorrectLegacyNames. Any other
						// value reads from the file at InputPath, using the encoding from
						// InputEncoding when that tag has text and UTF-8 otherwise.
						if ((int)commandParam[_sendTCPIPCommdCustomTag] == 1)
						{
							string message = CharacterAssistantConverter.RestoreXmlControlChars((string)commandParam[_sendTCPIPCommdCustomOutputTag], true);
							sendSocketAction.Source.Value = (SerializableString)VariableNames.CorrectLegacyNames(message);
						}
						else
						{
							if (XmlNodeHasValue(commandParam[_sendTCPIPCommdInputEncodeTag]))
							{
								sendSocketAction.Source.DataSystem = new FileDataSystem((string)commandParam[_sendTCPIPCommdInputFileTag],
																			CodePageIDToActionTextEncoding((int)commandParam[_sendTCPIPCommdInputEncodeTag]));
							}
							else
							{
								sendSocketAction.Source.DataSystem = new FileDataSystem((string)commandParam[_sendTCPIPCommdInputFileTag],
																			ActionTextEncoding.UnicodeUTF8);
							}
						}
					}
					break;
				case 3:	// From Data detected on this port.
					sendSocketAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("Response");
					break;
			}
			return sendSocketAction;
		}

		/// <summary>
		/// Builds a SendWebRequestAction, which may be wrapped in an ActionGroup together with a
		/// save action. The method, content type, authentication and password are set only when
		/// their tags hold text. The user name, domain and success codes are copied even when they
		/// are empty.
		/// </summary>
		IntegrationAction CreateSendWebRequestAction(XmlNodeWrapper command)
		{
			XmlNodeWrapper commandParam = command[_propertyTag];
			SendWebRequestAction webAction = new SendWebRequestAction();
			webAction.URL = (string)commandParam[_sendWebCommdURLTag];
			if (XmlNodeHasValue(commandParam[_sendWebCommdMethodTag]))
				webAction.Method = _WebRequestMethodMap[(string)commandParam[_sendWebCommdMethodTag]];

			if (XmlNodeHasValue(commandParam[_sendWebCommdContentTypeTag]))
				webAction.ContentType = ((string)commandParam[_sendWebCommdContentTypeTag]).ParseUserString<HttpContentType>(true);

			if (XmlNodeHasValue(commandParam[_sendWebCommdAuthenTag]))
				webAction.Authentication = _AuthenticationMap[(int)commandParam[_sendWebCommdAuthenTag]];
			webAction.UserName = (string)commandParam[_sendWebCommdUIDTag];
			if (XmlNodeHasValue(commandParam[_sendWebCommdPWDTag]))
				webAction.Password.Value = (string)commandParam[_sendWebCommdPWDTag];
			webAction.Domain = (string)commandParam[_sendWebCommdDomainTag];
			webAction.SuccessfulStatusCodes = (string)commandParam[_sendWebCommdSuccessCodesTag];

			string message;
			switch ((int)commandParam[_sendWebCommdInputTag])
			{
				case 0: //property message
					webAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("EventData");
					break;
				case 1: //initial message
					webAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("InitialEventData");
					break;
				case 2: //Custom
					if ((int)commandParam[_sendWebCommdCustomTag] == 1)
					{
						message = CharacterAssistantConverter.RestoreXmlControlChars((string)commandParam[_sendWebCommdCustomOutputTag], true);
						webAction.Source.Value = (SerializableString)VariableNames.CorrectLegacyNames(message);
					}
					else
					{
						if (XmlNodeHasValue(commandParam[_sendWebCommInputEncodeTag]))
						{
							webAction.Source.DataSystem = new FileDataSystem((string)commandParam[_sendWebCommdInputFileTag],
														CodePageIDToActionTextEncoding((int)commandParam[_sendWebCommInputEncodeTag]));
						}
						else
						{
							webAction.Source.DataSystem = new FileDataSystem((string)commandParam[_sendWebCommdInputFileTag],
														ActionTextEncoding.UnicodeUTF8);
						}
					}
					break;
				case 3: //From port response
					webAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("Response");
					break;
				// Code 4 sends form variables. Each ReqVariablePair child adds its Key and Value
				// to a WebUrlDataSystem, and a repeated key keeps its last value.
				case 4:
					{
						WebUrlDataSystem webData = new WebUrlDataSystem();
						foreach (XmlNode variableNode in commandParam.XmlNode.SelectNodes(_sendWebCommdRequestTag))
						{
							XmlNodeWrapper wrapper = new XmlNodeWrapper(variableNode);
							webData.Variables[(string)wrapper[_sendWebCommdKeyTag]] = (string)wrapper[_sendWebCommdValueTag];
						}
						webAction.Source.DataSystem = webData;
					}
					break;
			}

			// Save Post response data to file
			if ((bool)commandParam[_sendWebCommdIfSaveResponseToFileTag])
			{
				// The group holds the web action first and then a SaveFileAction that reads the
				// web action's response variable. ReadJobHandler unpacks the group, so both become
				// separate actions of the integration, in this order.
				ActionGroup groupActions = new ActionGroup();
				groupActions.Add(webAction);
				SaveFileAction saveToFileAction = new SaveFileAction();
				saveToFileAction.SaveMode = FileActionSaveMethod.SerializedSuffix;
				saveToFileAction.File.Path = (string)commandParam[_sendWebCommdResponseFileTag];
				saveToFileAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags(webAction.HTTPRequestResponseVariable);
				// Save binary data to text
				saveToFileAction.TextEncoding = ActionTextEncoding.Binary;
				groupActions.Add(saveToFileAction);
				return groupActions;
			}

			return webAction;
		}

		/// <summary>
		/// Builds a SaveFileAction. The path and path variable are always copied. The mode and
		/// encoding are set only when their tags hold text; otherwise the action's defaults stay.
		/// </summary>
		IntegrationAction CreateSaveFileAction(XmlNodeWrapper command)
		{
			XmlNodeWrapper commandParam = command[_propertyTag];
			SaveFileAction saveFileAction = new SaveFileAction();
			saveFileAction.File.Path = (string)commandParam[_saveFilePathTag];
			saveFileAction.PathVariableName = (string)commandParam[_saveFilePathVariableTag];
			if (XmlNodeHasValue(commandParam[_saveFileModeTag]))
				saveFileAction.SaveMode = _FileActionSaveMethodMap[(int)commandParam[_saveFileModeTag]];

			if (XmlNodeHasValue(commandParam[_saveFileEncodingTag]))
				saveFileAction.TextEncoding = CodePageIDToActionTextEncoding((int)commandParam[_saveFileEncodingTag]);

			// The stored timeout is in seconds and is converted to milliseconds here.
			saveFileAction.LockedFileTimeout = (int)commandParam[_saveFileOverwriteTimeoutTag] * 1000;

			// Uses the same input codes as CreateSendSocketAction, including the inline or file
			// choice for custom content.
			switch ((int)commandParam[_saveFileInputTag])
			{
				case 0: //property message
					saveFileAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("EventData");
					break;
				case 1: //initial message
					saveFileAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("InitialEventData");
					break;
				case 2: //Custom
					{
						if ((int)commandParam[_saveFileCustomTag] == 1)
						{
							string message = CharacterAssistantConverter.RestoreXmlControlChars((string)commandParam[_saveFileCustomOutputTag], true);
							saveFileAction.Source.Value = (SerializableString)VariableNames.CorrectLegacyNames(message);
						}
						else
						{
							if (XmlNodeHasValue(commandParam[_saveFileCustomInputEncodeTag]))
							{
								saveFileAction.Source.DataSystem = new FileDataSystem((string)commandParam[_saveFileInputFileTag],
																			CodePageIDToActionTextEncoding((int)commandParam[_saveFileCustomInputEncodeTag]));
							}
							else
							{
								saveFileAction.Source.DataSystem = new FileDataSystem((string)commandParam[_saveFileInputFileTag],
																			ActionTextEncoding.UnicodeUTF8);
							}
						}
					}
					break;
				case 3:
					saveFileAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("Response");
					break;
			}
			return saveFileAction;
		}

		/// <summary>
		/// Called either with a command node whose SetID is the transform command or with a job
		/// handler's Transforms node. In both cases the Transform child's SetID is looked up in
		/// _actionCreationFunctionMap; for the transform set IDs this leads to
		/// CreateXslTransformAction or CreateSearchReplaceAction. The result then gets the source
		/// and output variable that SourceType selects.
		/// </summary>
		IntegrationAction CreateTransformAction(XmlNodeWrapper command)
		{
			XmlNodeWrapper commandParam = command[_propertyTag];

			// Handles both a command node with a Properties child and a bare Transforms node. In
			// either case the Transform child decides the concrete action.
			XmlNodeWrapper transform = commandParam != null ? commandParam[_transformTag] : command[_transformTag];
			IntegrationAction transformAction;
			if (transform != null)
			{
				string setID = (string)transform[_setIDTag];
				// A SetID that is not in the map throws KeyNotFoundException. When
				// CreateXslTransformAction returns null for an unknown ID, transformAction is
				// null, neither branch below matches, and the method returns null.
				transformAction = _actionCreationFunctionMap[setID](transform);
			}
			else
			{
				// When no transform child is present, the default depends on the Commander
				// version: Oracle WMS up to 922, and a custom stylesheet above that.
				if (_cmdrVersion <= 922)
				{
					XslTransformAction xslTransAction = new XslTransformAction();
					// Default transform to oracle WMS
					xslTransAction.TransformType = XslTransformType.OracleWMS_To_BTXML;
					xslTransAction.Name = Resources.XslTransformAction_OracleWMSToBTXML_Name;
					transformAction = xslTransAction;
				}
				else
				{
					XslTransformAction xslTransAction = new XslTransformAction();
					xslTransAction.TransformType = XslTransformType.Custom;
					xslTransAction.Name = Resources.XslTransformAction_XSLStyleSheet_Name;
					transformAction = xslTransAction;
				}
			}
			// Source type 0 reads and writes EventData, and 1 reads and writes Response. Any other
			// value leaves the source unset.
			int sourceType = commandParam != null && XmlNodeHasValue(commandParam[_transformSourceTag]) ? (int)commandParam[_transformSourceTag] : 0;
			// An XslTransformAction gets its source and output variable directly from sourceType.
			// A group gets them set on each StringTransformAction in turn.
			if (transformAction is XslTransformAction)
			{
				XslTransformAction xslTransAction = (XslTransformAction)transformAction;
				switch (sourceType)
				{
					case 0:
						xslTransAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("EventData");
						xslTransAction.TransformOutputVariable = "EventData";
						break;
					case 1:
						xslTransAction.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("Response");
						xslTransAction.TransformOutputVariable = "Response";
						break;
				}
				return xslTransAction;
			}
			else if (transformAction is ActionGroup)
			{
				ActionGroup group = transformAction as ActionGroup;
				// The cast assumes the group holds only StringTransformActions, which is what
				// CreateSearchReplaceAction builds.
				foreach (StringTransformAction action in group.Actions)
				{
					switch (sourceType)
					{
						case 0:
							action.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("EventData");
							action.OutputVariableName = (SerializableString)"EventData";
							break;
						case 1:
							action.Source.Value = (SerializableString)VariableNames.GetVariableWithTags("Response");
							action.OutputVariableName = (SerializableString)"Response";
							break;
					}
				}
				// An empty group yields no action and a single item is unwrapped, so callers
				// receive either null, one action or a group.
				if (group.Count == 0)
					return null;

				if (group.Count == 1)
					return group[0];

				return group;
			}

			return null;
		}

		/// <summary>
		/// Sets the transform type and display name from the SetID. Every case that leaves the
		/// switch, the built-in types included, reaches the final line and gets its XSL from the
		/// file in XslFileName. Only an embedded custom stylesheet returns earlier, with inline
		/// text.
		/// </summary>
		IntegrationAction CreateXslTransformAction(XmlNodeWrapper transform)
		{
			XmlNodeWrapper parameters = transform[_propertyTag];
			XslTransformAction xslTransAction = new XslTransformAction();
			string setID = (string)transform[_setIDTag];
			switch (setID)
			{
				case _OracleToBTXMLSetID:
					xslTransAction.TransformType = XslTransformType.OracleWMS_To_BTXML;
					xslTransAction.Name = Resources.XslTransformAction_OracleWMSToBTXML_Name;
					break;
				case _PrintResponseToWebSphereSetID:
					xslTransAction.TransformType = XslTransformType.BTXML_To_IBMWebSphere;
					xslTransAction.Name = Resources.XslTransformAction_BTXMLToIBMWebSphere_Name;
					break;
				case _WebSphereToBTXMLSetID:
					xslTransAction.TransformType = XslTransformType.IBMWebSphere_To_BTXML;
					xslTransAction.Name = Resources.XslTransformAction_IBMWebSphereToBTXML_Name;
					break;
				case _WebSphereToBTXMLPrintStatusSetID:
					xslTransAction.TransformType = XslTransformType.IBMWebSphere_To_BTXMLWithPrintStatus;
					xslTransAction.Name = Resources.XslTransformAction_IBMWebSphereToBTXMLWithPrintStatus_Name;
					break;
				case _SAPAIIToBTXMLSetID:
					xslTransAction.TransformType = XslTransformType.SAP_To_BTXML;
					xslTransAction.Name = Resources.XslTransformAction_SAPToBTXML_Name;
					break;
				case _XSLStyleSheetSetID:
					{
						xslTransAction.TransformType = XslTransformType.Custom;
						xslTransAction.Name = Resources.XslTransformAction_XSLStyleSheet_Name;
						// Embedded XSL text returns early. Otherwise the stylesheet is read from
						// XslFileName as UTF-8.
						if ((bool)parameters[_transformSetXslEmbeddedTag] == true)
						{
							xslTransAction.XSL.Value = (SerializableString)CharacterAssistantConverter.RestoreControlChars(
														VariableNames.CorrectLegacyNames((string)parameters[_transformSetXslTextTag]), false);
							// The legacy behavior is to use Embedded XSL text.
							return xslTransAction;
						}
					}
					break;
				default:
					LogMessage(LogLevel.Error, "Unknown setID {0}", setID);
					return null;
			}

			xslTransAction.XSL.DataSystem = new FileDataSystem((string)parameters[_transformSetXslFileTag], ActionTextEncoding.UnicodeUTF8);
			return xslTransAction;
		}

		/// <summary>
		/// Builds one StringTransformAction for each SRActionItem child, in document order, and
		/// collects them in an ActionGroup. With no items the group is empty, and
		/// CreateTransformAction turns that into null.
		/// </summary>
		IntegrationAction CreateSearchReplaceAction(XmlNodeWrapper transform)
		{
			XmlNodeWrapper parameters = transform[_propertyTag];
			ActionGroup group = new ActionGroup();

			foreach (XmlNode actions in parameters.XmlNode.SelectNodes(_transformSearchReplaceActionListTag))
			{
				XmlNodeWrapper wrapper = new XmlNodeWrapper(actions);
				StringTransformAction stringTransform = new StringTransformAction();
				if (XmlNodeHasValue(wrapper[_transformSearchReplaceActionTag]))
				{
					// SRAction codes start at 1, so code 1 maps to InsertAfter. A code of 0 or
					// above 8 throws.
					stringTransform.Type = _StringTransformTypeMap[(int)wrapper[_transformSearchReplaceActionTag] - 1];
				}
				if (XmlNodeHasValue(wrapper[_transformSearchReplaceSearchTypeTag]))
				{
					// SRSearchType is zero-based, unlike SRAction: 0 is literal, 1 is wildcards
					// and 2 is a regular expression.
					stringTransform.SearchSyntax = _StringTransformSearchSyntaxMap[(int)wrapper[_transformSearchReplaceSearchTypeTag]];
				}
				stringTransform.Description = (string)wrapper[_transformSearchReplaceDescriptionTag];
				// When FirstOnly is set, only the first match is changed; 0 means every
				// occurrence.
				stringTransform.MaxOccurrences = (bool)wrapper[_transformSearchReplaceFirstOnlyTag] ? 1 : 0;
				// Strips a whole-string "![CDATA[...]]" wrapper. Control characters are restored
				// next, and then hex escapes are switched from the 'x' to the 'u' delimiter.
				string searchStr = Regex.Replace((string)wrapper[_transformSearchReplaceSearchStrTag], _regCDATAString, "$1");
				stringTransform.SearchText = (SerializableString)CharacterAssistantConverter.RestoreXmlControlChars(searchStr, true);
				stringTransform.SearchText = (SerializableString)StringUtility.ReplaceHexDelimiter((string)stringTransform.SearchText, 'x', 'u');
				string replacement = Regex.Replace((string)wrapper[_transformSearchReplaceReplaceStrTag], _regCDATAString, "$1");
				stringTransform.NewText = (SerializableString)CharacterAssistantConverter.RestoreXmlControlChars(replacement, true);
				stringTransform.NewText = (SerializableString)StringUtility.ReplaceHexDelimiter((string)stringTransform.NewText, 'x', 'u');

				group.Add(stringTransform);
			}

			return group;
		}

		/// <summary>
		/// Builds one integration. The monitor node gives the Integration, and the Enabled and Name
		/// tags set its startup type and name. An enabled Transforms node then adds one action, and
		/// each Command node adds its action or the members of its group, in document order. Names
		/// are made unique within the integration, each source is remapped to the output of an
		/// earlier transform, and embedded data sources finally get their control characters
		/// restored.
		/// </summary>
		Integration ReadJobHandler(XmlNodeWrapper jobHandler)
		{
			try
			{
				XmlNodeWrapper monitor = jobHandler[_taskListMonitortag];
				string setID = (string)monitor[_setIDTag];
				// A set ID that is not registered throws, and ReadJobHandler logs and rethrows,
				// which fails the whole conversion.
				Integration integration = _actionCreationFunctionMap[setID](monitor) as Integration;

				// An Enabled value of true gives the Enabled startup type, and false gives
				// Disabled.
				integration.StartupType = (bool)jobHandler[_integrationEnabledTag]
											? IntegrationStartupType.Enabled : IntegrationStartupType.Disabled;
				integration.Name = (string)jobHandler[_integrationNameTag];
				LogMessage(LogLevel.Information, "Created Integration '{0}':\n{1}\n", integration.Name, integration.ToXML());

				// Only actions added in this method are entered in this list. Actions that a
				// trigger builder has already placed in the integration are not.
				List<string> actionNameList = new List<string>();
				XmlNodeWrapper transforms = jobHandler[_taskListTransformsTag];
				// The transform step is added before any command so that the commands after it can
				// be remapped to its output variable.
				if (transforms != null && (bool)transforms[_integrationEnabledTag])
				{
					IntegrationAction action = CreateTransformAction(transforms);
					if (action != null)
					{
						LogMessage(LogLevel.Information, "Created action:\n{0}\n", action.ToXML());
						integration.Actions.Add(action);
						MakeUniqueName(actionNameList, action);
						// Called after Add, so the loop in CorrectActionSourceVariable finds this
						// action in the list, stops there, and compares it only with the actions
						// before it.
						CorrectActionSourceVariable(action, integration);
					}
				}

				foreach (XmlNode commandNode in jobHandler.XmlNode.SelectNodes(_taskListCommandsTag))
				{
					XmlNodeWrapper command = new XmlNodeWrapper(commandNode);
					setID = (string)command[_setIDTag];
					IntegrationAction action = _actionCreationFunctionMap[setID](command);
					if (action != null)
					{
						LogMessage(LogLevel.Information, "Created action:\n{0}\n", action.ToXML());
						// A group, such as a web request with its response save, is unpacked so
						// that each member is named, remapped and stored as its own action of the
						// integration.
						if (action is ActionGroup)
						{
							ActionGroup group = action as ActionGroup;
							foreach (IntegrationAction act in group)
							{
								integration.Actions.Add(act);
								MakeUniqueName(actionNameList, act);
								CorrectActionSourceVariable(act, integration);
							}
						}
						else
						{
							integration.Actions.Add((action));
							MakeUniqueName(actionNameList, action);
							CorrectActionSourceVariable(action, integration);
						}
					}
				}

				// Control sequences are enabled because Commander has decoded the content. Restore them now.
				RestoreControlCharsForEmbeddedDataSrouce(integration);

				LogMessage(LogLevel.Information, "Integration XML:\n{0}\n", integration.ToXML());
				return integration;
			}
			catch (Exception ex)
			{
				LogMessage(LogLevel.Error, "Error occurred while parsing legacy Commander task list. Details:{0}", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// The source data system of action is in version 7.0.3 task list is not marked encoded. 
		/// We must do the decoding manually
		/// </summary>
		/// <param name="action"></param>
		static void RestoreControlCharsForEmbeddedDataSrouce(IntegrationAction action)
		{
			if (action == null)
			{
				return;
			}

			try
			{
				// Only properties declared exactly as DataTarget whose data system is the base
				// DataSystem type are restored. File and web data systems are left unchanged.
				// Reflection failures are ignored.
				foreach (var property in action.GetType().GetProperties())
				{
					if (property.PropertyType == typeof(DataTarget))
					{
						DataTarget target = property.GetValue(action, null) as DataTarget;
						if (target != null && target.DataSystem != null && target.DataSystem.GetType() == typeof(DataSystem))
						{
							target.DataSystem.Value = (SerializableString)CharacterAssistantConverter.RestoreControlChars((string)target.DataSystem.Value, false);
						}
					}
				}
			}
			catch { }

			// Recurses into the child actions of integrations and groups, so nested embedded
			// sources are restored too.
			if (action is Integration)
			{
				RestoreControlCharsForEmbeddedDataSrouce((action as Integration).Actions);
			}
			else if (action is ActionGroup)
			{
				foreach (var subAction in (action as ActionGroup).Actions)
				{
					RestoreControlCharsForEmbeddedDataSrouce(subAction);
				}
			}
		}

		/// <summary>
		/// Each Variable child under CustomVariables has a Key and a Value. __COMMENTS sets both
		/// the file description and the action list's description. __PopupCommentsTag is read as an
		/// int, and any non-zero value turns the popup on.
		/// </summary>
		void ReadCommentAndVariables(XmlNodeWrapper customVariables)
		{
			if (customVariables == null)
				return;

			XmlNodeList variableNodes = customVariables.XmlNode.SelectNodes(_taskListSubNodeTag);
			foreach (XmlNode node in variableNodes)
			{
				XmlNodeWrapper variable = new XmlNodeWrapper(node);
				string key = (string)variable[_varKeyTag];
				switch (key)
				{
					case _taskListCommentTag:
						IntegrationFile.Description = (string)variable[_varValueTag];
						IntegrationFile.Actions.Description = (string)variable[_varValueTag];
						break;
					case _taskListPopupCommentsTag:
						IntegrationFile.Metadata.Properties.PopupCommentDialog = ((int)variable[_varValueTag] != 0);
						break;
					default:
						// Every key that is not one of the two comment tags becomes a file-level
						// variable, and a repeated key keeps its last value.
						IntegrationFile.Actions.Variables[key] = variable[_varValueTag].ValueString;
						break;
				}
			}
		}

		/// <summary>
		/// The order of steps matters. Variables come first, then every command handler goes into
		/// _btCommandHandlers, then the job handlers are read, and they use that cache while their
		/// actions are built. Returns true even when there are no job handlers, as long as the
		/// JobServer element exists.
		/// </summary>
		bool ParseTaskListXML()
		{
			XmlNodeWrapper doc = XmlNodeWrapper.Parse(_taskListXML);
			if (!doc.HasChild(_jobServerTag))
			{
				// There are no job handlers
				return false;
			}

			// Customer variables and comments
			ReadCommentAndVariables(doc["./" + _jobServerTag + "/" + _taskListVarTag]);

			// BT Command handlers
			XmlNodeList clvNodes = doc.XmlNode.SelectNodes("./" + _jobServerTag + "/" + _taskListHandlerTag);
			foreach (XmlNode clvNode in clvNodes)
			{
				BarTenderCommandOptions tmp = new BarTenderCommandOptions(new XmlNodeWrapper(clvNode));
				_btCommandHandlers[tmp.UniqueID] = tmp;
			}

			// Job Handlers
			List<string> integrationNameList = new List<string>();
			XmlNodeList nodes = doc.XmlNode.SelectNodes("./" + _jobServerTag + "/" + _taskListJobTag);
			foreach (XmlNode node in nodes)
			{
				Integration integration = ReadJobHandler(new XmlNodeWrapper(node));
				if (integration != null)
				{
					IntegrationFile.Add(integration);
					// MakeUniqueName runs after Add but changes the same object, so the stored
					// integration carries the suffixed name.
					MakeUniqueName(integrationNameList, integration);
				}
			}

			// Sort Integrations by name ascending
			if (IntegrationFile.Actions.Count > 1)
			{
				var natComparer = new NaturalStringComparer(StringComparer.InvariantCultureIgnoreCase);
				IntegrationFile.Actions.Actions.Sort(
					(integ1, integ2) => { return natComparer.Compare(integ1.Name, integ2.Name); }
				);
			}
			return true;
		}

		/// <summary>
		/// Writes one element of the shared static array and returns that same instance on every
		/// call, so all converters use the same key bytes.
		/// </summary>
		static byte[] GetCmdrEncryptKey()
		{
			_cmdrEncryptKey[30] = 3;
			return _cmdrEncryptKey;
		}

		/// <summary>
		/// Follows the same pattern for the array that BindBTCommandHandler uses to decrypt handler
		/// passwords.
		/// </summary>
		static byte[] GetBTHandlerPwdEncryptKey()
		{
			_btPwdEncryptKey[11] = 113;
			return _btPwdEncryptKey;
		}

		// Task List utilities
		static ulong ReadCStringLength(BinaryReader reader, out int charSize)
		{
			// Decodes a length prefix that widens in steps. A byte below 0xFF is the length
			// itself, and 0xFF means a UInt16 follows. A UInt16 of 0xFFFE marks two-byte
			// characters and starts the prefix again with a byte. 0xFFFF escapes to a UInt32, and
			// 0xFFFFFFFF escapes to a UInt64. For example, bytes FF FE FF 05 give 5 two-byte
			// characters, and FF 2C 01 gives 300 one-byte characters.
			ulong length = 0;
			uint word = 0;
			ushort shortword = 0;
			byte bval = 0;

			charSize = 1;
			bval = reader.ReadByte();
			if (bval < 0xFF)
				return bval;

			shortword = reader.ReadUInt16();
			if (shortword == 0xFFFE)
			{
				charSize = 2;
				bval = reader.ReadByte();
				if (bval < 0xFF)
				{
					return bval;
				}
				shortword = reader.ReadUInt16();
			}

			if (shortword < 0xFFFF)
			{
				return shortword;
			}

			word = reader.ReadUInt32();
			if (word < 0xFFFFFFFF)
			{
				return word;
			}

			length = reader.ReadUInt64();
			return length;
		}

		/// <summary>
		/// Returns an empty string for a length of zero. One-byte characters are decoded as ASCII,
		/// where bytes above 0x7F become '?'. Two-byte characters are decoded as UTF-16LE.
		/// </summary>
		static string ReadCStringObject(BinaryReader reader)
		{
			int charLength = 0;
			// The length counts characters, so the byte count is length * charLength. A length
			// above int.MaxValue wraps when cast to int.
			int length = (int)ReadCStringLength(reader, out charLength);
			if (length == 0)
			{
				return string.Empty;
			}

			byte[] buffer = reader.ReadBytes(length * charLength);

			// The unicode constant string is serialized as u(size) + ascii(name)
			// xCP is the ANSI constant string serialization as
			// x(size) + ansi/multibyte(name) + D(instance_progid) + u(instance_clsid)
			System.Text.Encoding encoding = (charLength == 1) ? System.Text.Encoding.ASCII : System.Text.Encoding.Unicode;
			return encoding.GetString(buffer);
		}

		/// <summary>
		/// Runs Decrypt_ECB over the whole buffer and decodes the result as UTF-16LE. Nothing is
		/// trimmed here; BindBTCommandHandler does its own cut at the first NUL.
		/// </summary>
		static string BlowFishDecrypt(byte[] encryptedBytes, byte[] decryptKey)
		{
			BlowfishEncryption blowFish = new BlowfishEncryption(decryptKey);
			byte[] contentBuffer = blowFish.Decrypt_ECB(encryptedBytes);
			return Encoding.Unicode.GetString(contentBuffer);
		}

		#endregion


		#region common utilities

		/// <summary>
		/// The message is always used as a format string, with args filling its placeholders, both
		/// for Messages and for the log.
		/// </summary>
		void LogMessage(LogLevel level, string message, params object[] args)
		{
			// Only levels whose numeric value is above 2 are collected into Messages. Every level
			// still goes to the log.
			if ((int)level > 2)
			{
				Messages.Add(String.Format(message, args));
			}

			_log.Write(level, message, args);
		}

		/// <summary>
		/// Uses DisplayName when Name is empty. Returns "" and changes nothing when the list or the
		/// action is null. Names are compared case-sensitively, since List.Contains uses default
		/// string equality, so "print" and "Print" are both kept as they are.
		/// </summary>
		string MakeUniqueName(List<string> nameList, IntegrationAction action)
		{
			if (nameList == null || action == null)
				return "";
			string baseName = (string.IsNullOrEmpty(action.Name)) ? action.DisplayName : action.Name;
			string uniqueName = baseName;
			int counter = 1;
			// Appends " (n)" starting at 1 until the name is free. For example, a second "Print"
			// becomes "Print (1)". The name is written back onto the action.
			while (nameList.Contains(uniqueName))
			{
				uniqueName = String.Format("{0} ({1})", baseName, counter);
				++counter;
			}
			nameList.Add(uniqueName);

			action.Name = uniqueName;
			return uniqueName;
		}

		bool XmlNodeHasValue(XmlNodeWrapper node)
		{
			// A node counts as having a value only when it exists and its text is non-empty. This
			// keeps blank optional tags at their defaults.
			return node != null && node.XmlNode != null && !string.IsNullOrEmpty(node.ValueString);
		}


		/// <summary>
		/// Redirects an action's Source to the output variable of an earlier transform that read
		/// the same value. Source is read through reflection, so an action without a readable
		/// DataTarget Source property is left alone.
		/// </summary>
		void CorrectActionSourceVariable(IntegrationAction action, Integration parentIntegration)
		{
			// There are some XSL transformations are output variable Display instead with EventData one.

			SerializableString value = (SerializableString)string.Empty;
			DataTarget source = null;
			try
			{
				source = ClassUtility.InvokeObjectGetProperty(action, "Source") as DataTarget;
				if (source == null)
				{
					return;
				}

				value = source.Value;
			}
			catch
			{
				return;
			}

			// Walks the actions that come before this one. When an earlier transform read the same
			// source value, the source is redirected to that transform's output variable. For
			// example, it becomes "%EventData%".
			foreach (IntegrationAction tmpAction in parentIntegration.Actions)
			{
				if (tmpAction == action)
				{
					break;
				}

				string outputVariable = string.Empty;
				string variableName = string.Empty;

				if (tmpAction is XslTransformAction)
				{
					XslTransformAction xslTransAction = tmpAction as XslTransformAction;
					outputVariable = (string)xslTransAction.Source.Value;
					variableName = xslTransAction.TransformOutputVariable;
				}
				else if (tmpAction is StringTransformAction)
				{
					StringTransformAction sTransAction = tmpAction as StringTransformAction;
					outputVariable = (string)sTransAction.Source.Value;
					variableName = (string)sTransAction.OutputVariableName;
				}

				// The comparison uses value as it has already been updated. After one match, a
				// later transform that read the remapped variable can redirect it again, so
				// transforms chain in list order.
				if (outputVariable == (string)value && !string.IsNullOrEmpty(variableName))
				{
					value = (SerializableString)string.Format("%{0}%", variableName);
				}
			}

			try
			{
				if (source != null)
				{
					// The new value is set through reflection on the same DataTarget, so the
					// change reaches the action held in the integration. Errors in this step are
					// ignored.
					ClassUtility.InvokeObjectSetProperty(source, value, "Value");
				}
			}
			catch { }
		}

		/// <summary>
		/// Once the remap is done, a stored code of 2, for example, selects the third entry of
		/// _CodePageMap. That entry is then converted by ToActionTextEncoding.
		/// </summary>
		ActionTextEncoding CodePageIDToActionTextEncoding(int codePageID)
		{
			if (codePageID == 98052)
			{
				codePageID = 30;
			}
			// The stored code is an index into _CodePageMap, not a code page; 98052 is remapped to
			// index 30 first. An index outside 0..31 throws IndexOutOfRangeException.
			return _CodePageMap[codePageID].ToActionTextEncoding();
		}

		#endregion
	}
}
