using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Seagull.Framework.Collections;
using Seagull.Framework.Logging;
using Seagull.Framework.Extensions;
using Seagull.Framework.Serialization;
using Seagull.Framework.Utility;
using Seagull.Framework.Win32;
using Seagull.Performance;
using Seagull.Framework;

using Seagull.BtSystem.Support;
using Seagull.BtSystem.Integration;
using Seagull.BtSystem.Integration.Performance;

using Seagull.Integrations;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations.Integrations
{
	/// <summary>
	/// Defines a web request integration.
	/// </summary>
	[Serializable]
	[XmlRoot("WebRequestIntegration")]
	public class WebRequestIntegration : Integration
	{
	#region Fields

		private const Int32 _minPort = 1;

		private Boolean _actionResponseAsActionSummaryMessage;

	#endregion Fields


	#region Initialization
		/// <summary>
		/// Initialize an instance of a WebRequestIntegration with defaults
		/// </summary>
		public void InitializeProperties_WebRequestIntegration()
		{
			this.ServiceName					= "%IntegrationName%";
			this.Port							= 80;
			this.ResponseAction					= null;
			this.ResponseHeaders				= new SerializableStringDictionary();
			this.ResponseFormat					= ResponseFormat.Xml;
			this.ResponseData					= new DataTarget
													{
														Value = (SerializableString)String.Format("%{0}%", BuiltIn.Variables.Response),
													};
			this.ResponseWaitForCompletion		= true;
			this.Authentication					= WebRequestAuthenticationType.Anonymous;
			this.Name							= Resources.DefaultValue_WebRequestIntegration_Name;
			this.TypeName						= MakeIntegrationTypeName(this.Name);
			this.SendResponseToClient			= true;
		}
		
	#endregion Initialization

	#region Properties

		/// <summary>
		/// Gets or sets the port used by the HttpListener. /// </summary>
		[DefaultValue(80)]
		[XmlAttribute]
		public Int32 Port { get; set; }

		/// <summary>
		/// Gets or sets the listener path used by the HttpListener.
		/// </summary>
		[XmlAttribute]
		[DefaultValue("%IntegrationName%")]
		public String ServiceName { get; set; }

		/// <summary>
		/// Gets or sets the implementation type for response validation
		/// </summary>
		[XmlElement]
		public ActionGroup ResponseAction { get; set; }

		/// <summary>
		/// Gets or sets the headers used in the response.
		/// </summary>
		[XmlElement]
		public SerializableStringDictionary ResponseHeaders { get; set; }

		/// <summary>
		/// Gets or sets the format used in the response.
		/// </summary>
		[DefaultValue(ResponseFormat.Xml)]
		[XmlAttribute]
		public ResponseFormat ResponseFormat { get; set; }

		/// <summary>
		/// Gets or sets the response data.
		/// </summary>
		[XmlElement]
		public DataTarget ResponseData { get; set; }

		/// <summary>
		/// Gets or sets the action to wait for completion.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(true)]
		public Boolean ResponseWaitForCompletion { get; set; }

		/// <summary>
		/// Gets or sets the authentication used by the HttpListener.
		/// </summary>
		[DefaultValue(WebRequestAuthenticationType.Anonymous)]
		[XmlAttribute]
		public WebRequestAuthenticationType Authentication { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the results from the triggered (i.e. inner) actions are sent in the response to the client web request.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(true)]
		public Boolean SendResponseToClient { get; set; }


	#endregion Properties

		#region Constructors

		public WebRequestIntegration() { this.InitializeProperties_WebRequestIntegration(); }

		#endregion Constructors

		#region Methods

		#region Overrides

		#region MinimumRequiredEdition

		/// <summary>
		/// Gets the minimum required edition.
		/// </summary>
		/// <value>The minimum required edition.</value>
		[XmlIgnore]
		public override BtEdition MinimumRequiredEdition { get { return BtEdition.Enterprise; } }

		#endregion MinimumRequiredEdition

		#region OnRun

		/// <summary>
		/// Called when the action runs. Called within an Try-Catch block.
		/// </summary>
		/// <param name="actionContext">The action context.</param>
		/// <param name="actionProperties">The action properties.</param>
		/// <returns></returns>
		protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
		{
			WebRequestIntegration triggerProperties = actionProperties as WebRequestIntegration;
			WebRequestIntegrationState state        = new WebRequestIntegrationState(actionContext, triggerProperties);

			OnRunVariableSubstituteAndValidate(state, actionContext.Variables);

			try
			{
				state.Listener = new HttpListener();
				state.Listener.Prefixes.Add(GetHttpListenerUrlPrefix(triggerProperties.Port, state.ServiceName));

				switch (state.Properties.Authentication)
				{
					case WebRequestAuthenticationType.Anonymous:
						state.Listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
						break;

					case WebRequestAuthenticationType.Basic:
						state.Listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
						break;

					case WebRequestAuthenticationType.Windows:
					default:
						state.Listener.AuthenticationSchemes = AuthenticationSchemes.IntegratedWindowsAuthentication;
						break;
				}

				state.Listener.Start();
				StartNewRequestHandler(state);

				while (this.KeepRunning && !this.CancelToken.WaitHandle.WaitOne(200))
				{
				}

				Stopwatch stopWatch = Stopwatch.StartNew();

				while (state.ExecutingRequestCount > 0 && stopWatch.ElapsedMilliseconds < 5000)
				{
					Thread.Sleep(200);
				}
			}
			catch (HttpListenerException ex)
			{
				ThrowHttpListenerListenFailed
				(
					triggerProperties.DisplayName,
					triggerProperties.Port,
					state.ServiceName,
					ex
				);
			}
			finally
			{
				if (state.Listener != null)
				{
					try
					{
						state.Listener.Stop();
						state.Listener.Close();
					}
					catch { }
				}
			}

			ThrowIfCanceled();
			return base.OnRun(actionContext, actionProperties);
		}
	
		private void OnRunVariableSubstituteAndValidate(WebRequestIntegrationState state, VariableDictionary variableDictionary)
		{
			WebRequestIntegration triggerProperties = state.Properties;

			// Order of stuff is important:
			state.ServiceName  = state.Properties.ServiceName; // Be sure we start with the raw value

			// A. Substitute variables
			if (DynamicConcurrentDictionary.HasUnresolvedVariables(state.ServiceName)) { state.ServiceName  = variableDictionary.SubstituteTwice(state.ServiceName); ValidateUrlPath(state.ServiceName , triggerProperties.DisplayName); }
		}

	#endregion OnRun

	#region OnValidate

		/// <summary>
		/// Validates the action.
		/// </summary>
		protected override void OnValidate()
		{
			base.OnValidate();

			if ((this.Port < _minPort) || (65535 < this.Port))
			{
				throw new InvalidIntegrationActionException(Resources.Msg_WebRequestIntegration_InvalidPortNumber, this.DisplayName, this.Port, _minPort, 65535);
			}

			if (!DynamicConcurrentDictionary.HasUnresolvedVariables(this.ServiceName))
			{
				ValidateUrlPath(this.ServiceName, this.DisplayName);
				ValidateUrl(this.Port, this.ServiceName, this.DisplayName);
			}
		}

	#endregion OnValidate

	#region GetPerformanceCounterNames

		protected internal override List<String> GetPerformanceCounterNames()
		{
			List<String> names = base.GetPerformanceCounterNames();
			names.Add(ActionSDKPerformanceCounters.ExecutingWebRequests);
			return names;
		}

	#endregion GetPerformanceCounterNames

	#region GetBuiltInVariableInfoList

		public override List<VariableInfo> GetBuiltInVariableInfoList()
		{
			List<VariableInfo> infos = base.GetBuiltInVariableInfoList();

			infos.AddRange(GetBuiltInEventDataVariableInfoList(this.ContentData.ContentDataType));
				
			infos.Add(new VariableInfo(BuiltIn.Variables.UserAgent,									typeof(String),									"Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/41.0.2272.89 Safari/537.36"));
			infos.Add(new VariableInfo(BuiltIn.Variables.UserHostAddress,							typeof(String),									"[::1]:80"));
			infos.Add(new VariableInfo(BuiltIn.Variables.UserHostName,								typeof(String),									"localhost"));
			infos.Add(new VariableInfo(BuiltIn.Variables.BodyContentType,							typeof(String),									"text/html"));
			infos.Add(new VariableInfo(BuiltIn.Variables.HttpMethod,								typeof(String),									"GET"));
			infos.Add(new VariableInfo(BuiltIn.Variables.Url,										typeof(String),									"http://localhost/Integration/WebServiceIntegration/Execute"));
			infos.Add(new VariableInfo(BuiltIn.Variables.UrlHost,									typeof(String),									"localhost"));
			infos.Add(new VariableInfo(BuiltIn.Variables.UrlAbsolutePath,							typeof(String),									"/Integration/WebServiceIntegration/Execute"));
			infos.Add(new VariableInfo(BuiltIn.Variables.UrlAbsoluteUri,							typeof(String),									"http://localhost/Integration/WebServiceIntegration/Execute"));
			infos.Add(new VariableInfo(BuiltIn.Variables.UrlPort,									typeof(Int32),									80));
			infos.Add(new VariableInfo(BuiltIn.Variables.UrlPathAndQuery,							typeof(String),									"/Integration/WebServiceIntegration/Execute"));
			infos.Add(new VariableInfo(BuiltIn.Variables.ClientAddress,								typeof(String),									"::1"));
			infos.Add(new VariableInfo(BuiltIn.Variables.ClientPort,								typeof(Int32),									63197));
			infos.Add(new VariableInfo(BuiltIn.Variables.HttpUserName,								typeof(String),									""));

			infos.Sort((info1, info2) => info1.VariableName.CompareTo(info2.VariableName));

			return infos;
		}

	#endregion GetBuiltInVariableInfoList

		#endregion Overrides

		#region Public

	#region GetUrlPathPrefix

		public static String GetUrlPathPrefix(String path)
		{
			return String.Format("/Integration/{0}/Execute/", path.RemoveWhitespace().Trim('/'));
		}

	#endregion GetUrlPathPrefix

		#endregion Public

	#region Private Methods

	#region GetHttpListenerUrlPrefix

		/// <summary>
		/// Gets the HTTP listener URL prefix.
		/// </summary>
		/// <param name="port">The port.</param>
		/// <param name="path">The path.</param>
		/// <returns></returns>
		private String GetHttpListenerUrlPrefix(Int32 port, String path)
		{
			return String.Format("http://+:{0}{1}", port, GetUrlPathPrefix(path));
		}

	#endregion GetHttpListenerUrlPrefix

	#region RequestHandler

		/// <summary>
		/// Handles an incoming HTTP request.
		/// Note: This method is not intended to be called directly.
		/// </summary>
		/// <param name="result">The result.</param>
		private void RequestHandler(IAsyncResult result)
		{
			// Verify the we're not stopped or canceled
			if (!this.KeepRunning || this.CancelToken.IsCancellationRequested)
			{ 
				try { ((WebRequestIntegrationState)result.AsyncState).Listener.EndGetContext(result); } catch { } 
				return; 
			}

			WebRequestIntegrationState state	= (WebRequestIntegrationState)result.AsyncState;
			HandleRequest(state, () =>
			{
				HttpListenerContext context = state.Listener.EndGetContext(result);

				// Start a new handler (i.e. allow multiple sessions to coexist).
				StartNewRequestHandler(state);
				return context;
			});
		}

		/// <summary>
		/// Handles one request past the edition and run checks above: acceptRequest gets its context.
		/// </summary>
		internal void HandleRequest(WebRequestIntegrationState state, Func<HttpListenerContext> acceptRequest)
		{
			Boolean eventHasTriggered			= false;
			UpdateExecutingRequestCount(state, true);

			// A. Setup
			Boolean identityIsValid = true;

			try
			{
				// B. Process request
				HttpListenerContext httpListenerContext			= null;
				IntegrationActionResponse integrationActionResponse = null;
				WindowsImpersonationContext identity			= null;
				Impersonation impersonation						= null;
				VariableDictionary queryStringVariables			= null;

				try
				{
					// 1. Get & validate request
					httpListenerContext = acceptRequest();

					// Frame event in unique guid.
					MarkIntegrationEvent(Guid.NewGuid());

					// Validate user
					if (state.Properties.Authentication == WebRequestAuthenticationType.Basic)
					{
						HttpListenerBasicIdentity basicIdentity = (HttpListenerBasicIdentity)httpListenerContext.User.Identity;

						impersonation		= new Impersonation();
						identityIsValid		= (impersonation.LogonUser(null, basicIdentity.Name, basicIdentity.Password, LogonType.Interactive) == 0);
					}
					else if (state.Properties.Authentication == WebRequestAuthenticationType.Windows)
					{
						WindowsIdentity windowsIdentity = httpListenerContext.User.Identity as WindowsIdentity;

						if (String.Compare(windowsIdentity.Name, WindowsIdentity.GetCurrent().Name, true) != 0)
						{
							identity			= windowsIdentity.Impersonate();
						}
					}
						
					if (identityIsValid && IsValidHttpRequest(httpListenerContext.Request, GetUrlPathPrefix(state.ServiceName)))
					{
						// 1.1 Set response headers
						SetHttpResponseHeaders(httpListenerContext.Response, state.Properties.ResponseHeaders, state.ActionContext.Variables);

						// 1.2 Spawn subactions from action groups
						integrationActionResponse = RunActionGroup(state, httpListenerContext, out queryStringVariables);
					}
				}
				catch (Exception ex)
				{
					integrationActionResponse = new IntegrationActionResponse
					{
						Version					= "1.0",
					};

					// 1.1 Deal with errors
					if (this.CancelToken.IsCancellationRequested)
					{
						integrationActionResponse.ActionStatus = IntegrationActionStatus.Canceled;
						integrationActionResponse.WaitStatus   = WaitStatus.Canceled;
					}
					else
					{
						LogExceptions(state, ex);
						integrationActionResponse.ActionStatus = IntegrationActionStatus.Faulted;
						integrationActionResponse.WaitStatus   = WaitStatus.Faulted;
						integrationActionResponse.Messages.Add(new ActionMessage
						{
							Level        = ActionMessageLevel.Error,
							Text         = ex.FlattenMessage()
						});
					}
				}
				finally
				{
					// Clean up
					if (impersonation != null) { impersonation.Dispose(); }

					if (identity != null)
					{
						identity.Undo();
						identity.Dispose();
					}
				}

				// C. Complete processing request:
				if (httpListenerContext != null)
				{
					if (integrationActionResponse == null)
					{
						// Set the default response
						if (identityIsValid)
						{
							// Null response + valid identity = 404 (file or directory not found)
							httpListenerContext.Response.StatusCode = 404;
						}
						else
						{
							// Null response + invalid identity = 401 (unauthorized)
							httpListenerContext.Response.StatusCode = 401;
						}
					}
					else
					{
						// 3. Send back response
						try
						{
							if (state.Properties.SendResponseToClient)
							{
								// 2.1 Chosoe a response format
								if (String.IsNullOrEmpty(httpListenerContext.Response.ContentType))
								{
									httpListenerContext.Response.ContentType = state.Properties.ResponseFormat.ToUserString();
								}
								httpListenerContext.Response.ContentEncoding = Encoding.UTF8;

								// 2.2 Create and send back response
								String responseString =
									ToResponseString
									(
										integrationActionResponse,
										state.Properties.ResponseFormat,
										state.Properties.ResponseData,
										queryStringVariables,
										this._actionResponseAsActionSummaryMessage
									);

								using (Stream output = httpListenerContext.Response.OutputStream)
								using (StreamWriter writer = new StreamWriter(output, httpListenerContext.Response.ContentEncoding))
								{
									writer.Write(responseString);
								}
							}

							// 2.3 Set trigger status
							if (state.Properties.SendResponseToClient && state.Properties.ResponseWaitForCompletion)
							{
								if (integrationActionResponse.ActionStatus == IntegrationActionStatus.RanToCompletion)
								{
									eventHasTriggered			= true;
								}
							}
							else
							{
								if (integrationActionResponse.ActionStatus != IntegrationActionStatus.Faulted)
								{
									eventHasTriggered			= true;
								}
							}
						}
						catch (Exception ex)
						{
							LogExceptions(state, ex);
							httpListenerContext.Response.StatusCode = 500;

							eventHasTriggered		= false;
						}
					}

					httpListenerContext.Response.Close();
				}

			}
			catch (Exception) { }
			finally
			{
				this.IncreaseTriggerCount(eventHasTriggered);
				UpdateExecutingRequestCount(state, false);
			}
		}

	#endregion RequestHandler

		private void UpdateExecutingRequestCount(WebRequestIntegrationState state, Boolean inc)
		{
			Boolean lockTaken = false;
			try
			{
				Monitor.Enter(state.LockObj, ref lockTaken);

				if (inc) { state.ExecutingRequestCount++; }
				else     { state.ExecutingRequestCount--;  }

				this.PerformanceCounters.SetValue(ActionSDKPerformanceCounters.ExecutingWebRequests, state.ExecutingRequestCount);
			}
			finally
			{
				if (lockTaken) { Monitor.Exit(state.LockObj); }
			}
		}

		private void StartNewRequestHandler(WebRequestIntegrationState state)
		{
			if (this.KeepRunning && !this.CancelToken.IsCancellationRequested && state.Listener.IsListening)
			{
				state.Listener.BeginGetContext(this.RequestHandler, state);
			}
		}

		private static Boolean IsValidHttpRequest(HttpListenerRequest listenerRequest, String urlPathPrefix)
		{
			// 1. Validate the http method
			if (listenerRequest.HttpMethod.ToUpper() != "GET" && listenerRequest.HttpMethod.ToUpper() != "POST")
			{
				return false;
			}

			// 2. Validate the url path
			String rawUrl				= listenerRequest.RawUrl.TrimEnd('/');
			urlPathPrefix				= urlPathPrefix.TrimEnd('/');

			if (!rawUrl.StartsWith(urlPathPrefix))
			{
				return false;
			}

			if (rawUrl.Length > urlPathPrefix.Length)
			{
				// Ensure the next character is the query string separator, optionally preceded by a slash
				return rawUrl[urlPathPrefix.Length] == '?' || rawUrl.Substring(urlPathPrefix.Length).StartsWith("/?");
			}

			return rawUrl == urlPathPrefix;
		}

	#region RunActionGroup

		private IntegrationActionResponse RunActionGroup(WebRequestIntegrationState state, HttpListenerContext httpListenerContext, out VariableDictionary contextVariableDictionary)
		{
			contextVariableDictionary	= null;

			var response				= new IntegrationActionResponse { Version = "1.0", };
			response.WaitStatus = WaitStatus.None;

			// 1. Get a clone, to work around ConcurrencyCollection issue.
			var actionGroup				= CloneActionGroup(state, this.Actions);

			// 1.1 Get context variables
			var queryStringVariables	= GetVariablesFromHttpRequest(httpListenerContext, state.Properties.ContentData);

			try
			{
				// 2. Get a variable context
				var actionContext		= GetClonedActionContext(state);

				// 3. Configure context variables
				SetContextVariables(actionContext, httpListenerContext, queryStringVariables);
				contextVariableDictionary = actionContext.Variables;

				// 4. Run the action group
				WriteEventMessage(actionContext, Resources.Msg_IntegrationEvent, this.DisplayName);

				actionGroup.Run(response, actionContext, false);

				if (state.Properties.SendResponseToClient)
				{
					// 5. Set the response
					if (state.Properties.ResponseWaitForCompletion)
					{
						// Wait for the sub group to complete and update the response properties from the sub group.
						response.WaitStatus = actionGroup.Wait();
						response = actionGroup.GetResponse(response) as IntegrationActionResponse;
					}
					else
					{
						// Set the response properties from the sub group but don't wait for completion.
						response = actionGroup.GetResponse(response) as IntegrationActionResponse;

						// Create a copy of the response (detached from action group, not dependent on it), see GetResponse remarks
						response = ActionResponse.FromXML<IntegrationActionResponse>(response.ToXml());
					}

					RunResponseAction(state, response, httpListenerContext, queryStringVariables);
				}
			}
			catch (InvalidIntegrationActionException ex)
			{
				if (!this.CancelToken.IsCancellationRequested)
				{
					LogExceptions(state, ex);
					response.LastErrorMessage = ex.Message;
				}

				response.WaitStatus = WaitStatus.Faulted;
				response = actionGroup.GetResponse(response) as IntegrationActionResponse;
				response.ActionStatus = IntegrationActionStatus.Faulted;
			}
			finally
			{
				// 6. Cleanup
				if (String.IsNullOrEmpty(response.LastErrorMessage))
				{
					response.LastErrorMessage = actionGroup.LastErrorMessage;
				}

				actionGroup.MessageCollection.Clear();
				actionGroup.Actions.ForEach
				(
					item =>
					{
						item.MessageCollection.Clear();
					}
				);
			}

			return response;
		}

	#endregion RunActionGroup

	#region ToResponseString
		
		/// <summary>
		/// Creates a response string from an IntegrationActionResponse.
		/// </summary>
		/// <param name="actionResponse">The action response.</param>
		/// <param name="responseFormat">The response format.</param>
		/// <param name="responseData">The response data.</param>
		/// <param name="afterRunContextVariables">The action context that contains queryStringVariables.</param>
		/// <param name="writeIntegrationActionResponseAsMessage">Command argument indicating whether we need to write IntegrationActionResponse as ActionMessage in the action summary.</param>
		/// <returns>A string of data to be responds to the web request.</returns>
		private static String ToResponseString(IntegrationActionResponse actionResponse, ResponseFormat responseFormat, DataTarget responseData, VariableDictionary afterRunContextVariables, Boolean writeIntegrationActionResponseAsMessage)
		{
			if (responseData == null)
			{
				return String.Empty;
			}

			//If value is %__internal_ActionSummaryVariable_{271E0413-7AD2-4B56-BB47-701D8702C5E8}__% which is only assigned by RunReturningActionResponse then return the web request integration response in xml/json format.
			if ((String)responseData.Value == "%__internal_ActionSummaryVariable_{271E0413-7AD2-4B56-BB47-701D8702C5E8}__%")
			{
				var actionSummary			= new WebRequestIntegrationResponseActionSummary();
				actionSummary.Version		= actionResponse.Version;
				actionSummary.Status		= actionResponse.ActionStatus.ToString();
				actionSummary.WaitStatus	= actionResponse.WaitStatus.ToString();
				actionSummary.Validated		= actionResponse.Validated;

				actionSummary.Messages		= new List<ActionMessage>();
				actionResponse.ForEachActionResponseRecursively(response => { actionSummary.Messages.AddRange(response.Messages); });

				// Get last error message into the action summary
				if (actionSummary.Messages.Count == 0 && !string.IsNullOrWhiteSpace(actionResponse.LastErrorMessage))
				{
					actionSummary.Messages.Add(new ActionMessage() { Text = actionResponse.LastErrorMessage, Level = ActionMessageLevel.Error });
				}

				//If writeIntegrationactionResponseAsMessageis true then ActionSummary's messages contain an ActionMessage for the IntegrationActionResponse object.
				if (writeIntegrationActionResponseAsMessage)
				{
					actionSummary.Messages.Add(new ActionMessage() { Text = responseFormat == ResponseFormat.Json ? actionResponse.ToJson() : actionResponse.ToXml(), Level = ActionMessageLevel.Trace });
				}

				return responseFormat == ResponseFormat.Json ? actionSummary.ToJson() : Serializer.ToString(actionSummary);
			}

			//return the result of ToStringValue which is the value of QueryStringVariables.
			return responseData.ToStringValue(afterRunContextVariables);
		}
	
	#endregion ToResponseString

	#region SetContextVariables

		/// <summary>
		/// Sets the context variables.
		/// </summary>
		/// <param name="actionContext">The action context.</param>
		/// <param name="context">The listener context.</param>
		/// <param name="queryStringVariables">The query string variables.</param>
		private void SetContextVariables(ActionContext actionContext, HttpListenerContext context, VariableDictionary queryStringVariables)
		{
			// Add extra variables
			actionContext.Variables[BuiltIn.Variables.EventDate] = DateTime.Now.ToString("M/d/yyyy");
			actionContext.Variables[BuiltIn.Variables.EventTime] = DateTime.Now.ToString("H:mm:ss");

			// Take out some udef administrator info... 
			HttpListenerRequest request = context.Request;
			if (!String.IsNullOrWhiteSpace(request.UserAgent))
			{
				actionContext.Variables[BuiltIn.Variables.UserAgent]		= request.UserAgent;
			}
			if (!String.IsNullOrWhiteSpace(request.UserHostAddress))
			{
				actionContext.Variables[BuiltIn.Variables.UserHostAddress]  = request.UserHostAddress;
			}
			if (!String.IsNullOrWhiteSpace(request.UserHostName))
			{
				actionContext.Variables[BuiltIn.Variables.UserHostName]		= request.UserHostName;
			}
			if (!String.IsNullOrWhiteSpace(request.ContentType))
			{
				actionContext.Variables[BuiltIn.Variables.BodyContentType]  = request.ContentType;
			}
			if (!String.IsNullOrWhiteSpace(request.HttpMethod))
			{
				actionContext.Variables[BuiltIn.Variables.HttpMethod] = request.HttpMethod;
			}

			// Add the URL
			Uri url = request.Url;
			if (url != null)
			{
				actionContext.Variables[BuiltIn.Variables.Url] = url.ToString();
				if (!String.IsNullOrWhiteSpace(url.Host))
				{
					actionContext.Variables[BuiltIn.Variables.UrlHost] = url.Host;
				}
				if (!String.IsNullOrWhiteSpace(url.AbsolutePath))
				{
					actionContext.Variables[BuiltIn.Variables.UrlAbsolutePath] = url.AbsolutePath;
				}
				if (!String.IsNullOrWhiteSpace(url.AbsoluteUri))
				{
					actionContext.Variables[BuiltIn.Variables.UrlAbsoluteUri] = url.AbsoluteUri;
				}
				actionContext.Variables[BuiltIn.Variables.UrlPort] = url.Port;
				if (!String.IsNullOrWhiteSpace(url.PathAndQuery))
				{
					actionContext.Variables[BuiltIn.Variables.UrlPathAndQuery] = url.PathAndQuery;
				}
			}

			// Add the remoteEndPoint
			IPEndPoint remoteEndPoint = request.RemoteEndPoint;
			if (remoteEndPoint != null && remoteEndPoint.Address != null)
			{
				actionContext.Variables[BuiltIn.Variables.ClientAddress] = remoteEndPoint.Address.ToString();
				actionContext.Variables[BuiltIn.Variables.ClientPort] = remoteEndPoint.Port;
			}

			// Add the Http user name
			if (context.User != null && context.User.Identity != null && !String.IsNullOrWhiteSpace(context.User.Identity.Name))
			{
				actionContext.Variables[BuiltIn.Variables.HttpUserName] = context.User.Identity.Name;
			}

			// Join the context variables with the query string variables
			actionContext.Variables.MergeFrom(queryStringVariables);
		}
	
	#endregion SetContextVariables
		
	#region GetVariablesFromHttpRequest

		/// <summary>
		/// Gets the variables from query string or the content payload.
		/// </summary>
		/// <param name="httpListenerContext">The listener context.</param>
		/// <param name="contentData">The Request Content Data.</param>
		/// <returns></returns>
		private static VariableDictionary GetVariablesFromHttpRequest(HttpListenerContext httpListenerContext, ContentData contentData)
		{
			// GET : get data from query string
			if (httpListenerContext.Request.HttpMethod.ToUpper() == "GET")
			{
				var variables				= new VariableDictionary();
				NameValueCollection query	= HttpUtility.ParseQueryString(httpListenerContext.Request.Url.Query);
				variables[BuiltIn.Variables.InitialEventData] = httpListenerContext.Request.Url.Query;
				variables[BuiltIn.Variables.EventData]        = httpListenerContext.Request.Url.Query;
				foreach (String key in query)
				{
					String[] values = query.GetValues(key);
					for (Int32 iValue = 0; iValue < values.Length; iValue++)
					{
						variables[key] = values[iValue];
					}
				}
				return variables;
			}

			// POST : get data from request body
			using (Stream stream						= httpListenerContext.Request.InputStream)
			using (StreamReader streamReader			= new StreamReader(stream, httpListenerContext.Request.ContentEncoding))
			{
				var requestBody = streamReader.ReadToEnd();
				
				var variables = new VariableDictionary();
				variables[BuiltIn.Variables.InitialEventData] = requestBody;
				variables[BuiltIn.Variables.EventData]        = requestBody;
				
				try
				{
					contentData.SaveToVariables(requestBody, variables, BuiltIn.Variables.EventData);
				}
				catch (Exception ex)
				{
					String requestBodySaved;
					if (requestBody.Length > 30)
					{
						requestBodySaved = requestBody.Substring(0, 30) + "...";
					}
					else
					{
						requestBodySaved = requestBody;
					}

					throw new Exception(String.Format(Resources.Msg_WebRequestIntegration_PostDataNotInCorrectFormat, requestBodySaved, contentData.ContentDataType.ToUserString(), ex.FlattenMessage()));
				}
				return variables;
			}
		}

	#endregion GetVariablesFromHttpRequest

	#region RunResponseAction

		/// <summary>
		/// Runs the response action.
		/// </summary>
		/// <param name="state">The state.</param>
		/// <param name="integrationActionResponse">The integration action response.</param>
		/// <param name="context">The context.</param>
		/// <param name="queryStringVariables">The query string variables.</param>
		private void RunResponseAction(WebRequestIntegrationState state, IntegrationActionResponse integrationActionResponse, HttpListenerContext context, VariableDictionary queryStringVariables)
		{
			if (this.ResponseAction == null)
			{
				return;
			}

			// 1. Create a context for this request                    
			var actionContext			= GetClonedActionContext(state);
			SetContextVariables(actionContext, context, queryStringVariables);
			actionContext.Variables["Response"] = integrationActionResponse;

			// 2. Clone the action group
			var groupProcess			= CloneActionGroup(state, this.ResponseAction);

			var groupResponse			= (ActionGroupResponse)null;

			try
			{
				// 3. Run the action group.
				groupProcess.RunSynchronously(this.CancelToken, actionContext, false);
				groupProcess.Wait();

				if (groupProcess.Status == IntegrationActionStatus.Faulted)
				{
					integrationActionResponse.ActionStatus		= IntegrationActionStatus.Faulted;
					integrationActionResponse.WaitStatus		= WaitStatus.Faulted;
				}

				if (groupProcess.Status == IntegrationActionStatus.Canceled)
				{
					integrationActionResponse.ActionStatus		= IntegrationActionStatus.Canceled;
					integrationActionResponse.WaitStatus		= WaitStatus.Canceled;
				}
			}
			catch (Exception ex)
			{
				if (this.CancelToken.IsCancellationRequested)
				{
					integrationActionResponse.ActionStatus		= IntegrationActionStatus.Canceled;
					integrationActionResponse.WaitStatus		= WaitStatus.Canceled;
				}
				else
				{
					LogExceptions(state, ex);

					integrationActionResponse.ActionStatus		= IntegrationActionStatus.Faulted;
					integrationActionResponse.WaitStatus		= WaitStatus.Faulted;
				}
			}
			finally
			{
				// 4. Update integration response with the results (messages, etc) from group
				if (groupResponse == null)
				{
					groupResponse = groupProcess.GetResponse(null) as ActionGroupResponse;
				}
				if (groupResponse != null)
				{
					if (groupResponse.Messages.Count > 0)
					{
						integrationActionResponse.Messages.AddRange(groupResponse.Messages);
					}

					foreach (ActionResponse actionResponse in groupResponse.ActionResponses)
					{
						integrationActionResponse.Messages.AddRange(actionResponse.Messages);
					}
				}
			}
		}

	#endregion RunResponseAction

	#region Helpers

		/// <summary>
		/// Clones the action group.
		/// </summary>
		/// <param name="state">The state.</param>
		/// <param name="srcActions">The src actions.</param>
		/// <returns></returns>
		private ActionGroup CloneActionGroup(WebRequestIntegrationState state, ActionGroup srcActions)
		{
			// Note: There's a bug in framework's ConcurrentCollection#Clone()... so just clone it for now.
			lock (state.LockObj)
			{
				var actions						= (ActionGroup)srcActions.Clone();

				// Set the new actions MessagingEnable to true,since in Action's Run(...) method there's only run actions when MessagingEnabled equals to true.
				actions.MessagingEnabled		= true;
				actions.MinimumMessageLevel		= ActionMessageLevel.Info;
				actions.ParentGUID				= this.GUID;
				actions.Parent					= this;
				actions.SourceReplica			= srcActions;

				actions.ForEach
				(
					action =>
					{
						action.CancelToken				= this.CancelToken;
						action.MessagingEnabled			= true;
						action.MinimumMessageLevel		= ActionMessageLevel.Info;
						action.SourceReplica			= srcActions.Find(action.GUID);
					}
				);

				return actions;
			}
		}

		private ActionContext GetClonedActionContext(WebRequestIntegrationState state)
		{
			lock (state.LockObj)
			{
				var clonedContext			= new ActionContext();
				clonedContext.MergeFrom(state.ActionContext);
				return clonedContext;
			}
		}
		private void LogExceptions(WebRequestIntegrationState state, Exception exception)
		{
			lock (state.LockObj)
			{
				base.LogExceptions(null, exception);
			}
		}

		private void ValidateUrlPath(String path, String displayName)
		{
			if (String.IsNullOrWhiteSpace(path))
			{
				throw new InvalidIntegrationActionException(Resources.Msg_WebRequestIntegration_InvalidUrlPath, displayName, path);
			}

			String url = String.Format("http://localhost{0}", GetUrlPathPrefix(path)); // Use arbitrary host/port name

			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				throw new InvalidIntegrationActionException(Resources.Msg_WebRequestIntegration_InvalidUrlPath, displayName, path);
			}
		}
		private void ValidateUrl
		(
			Int32		port,
			String		path,
			String		displayName
		)
		{
			HttpListener tempHttpListener = null;
			
			try
			{ 
				tempHttpListener = new HttpListener();
				tempHttpListener.Prefixes.Add(GetHttpListenerUrlPrefix(port, path));
				
				tempHttpListener.Start();
				tempHttpListener.Stop();
			}
			catch (Exception ex)
			{
				ThrowHttpListenerListenFailed(displayName, port, path, ex);
			}
			finally
			{
				if (tempHttpListener != null) { tempHttpListener.Abort(); }
			}
		}

		private static String GetFullyQuantifiedDomainName()
		{
			try
			{
				String domainName			= IPGlobalProperties.GetIPGlobalProperties().DomainName;
				String fullyQuantifiedName	= Dns.GetHostName();
				// For some reason Dns.GetHostName can be inconsistent across reboots
				if (!fullyQuantifiedName.Contains(domainName))
				{
					fullyQuantifiedName += "." + domainName;
				}
				return fullyQuantifiedName;
			}
			catch
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// Sets the HTTP response headers.
		/// </summary>
		/// <param name="httpListenerResponse">The LISTENER response.</param>
		/// <param name="headers">The headers.</param>
		/// <param name="variables">The variables.</param>
		/// <exception cref="InvalidIntegrationActionException">
		/// The header [{0}] specified [{1}] does not comply with HTTP protocol and cannot be added.\nError: {2}
		/// </exception>
		internal static void SetHttpResponseHeaders(HttpListenerResponse httpListenerResponse, Dictionary<String, String> headers, VariableDictionary variables)
		{
			if (headers != null)
			{
				String headerValue;

				foreach (String headerName in headers.Keys)
				{
					headerValue = headers[headerName];
					try
					{
						httpListenerResponse.Headers.Add(variables.SubstituteTwice(headerName), variables.SubstituteTwice(headerValue));
					}
					catch (Exception ex)
					{
						throw new InvalidIntegrationActionException(Resources.Msg_SendWebRequestAction_InvalidHttpHeader, headerValue, headerName, ex.Message);
					}
				}
			}
		}

	#endregion Helpers

	#region ThrowHttpListenerListenFailed

		private void ThrowHttpListenerListenFailed(String displayName, Int32 port, String path, Exception ex)
		{
			String urlPrefix = GetHttpListenerUrlPrefix(port, path);
			
			if (WindowsIdentity.GetCurrent().IsSystem)
			{
				throw new InvalidIntegrationActionException
				(
					Resources.Msg_WebRequestIntegration_UrlListenFailed_SystemAccount,
					displayName, urlPrefix, ex.Message
				);
			}

			String urlAddACommand = String.Format("netsh http add urlacl url=http://+:{0}/Integration user={1}", port, WindowsIdentity.GetCurrent().Name);

			throw new InvalidIntegrationActionException
			(
				Resources.Msg_WebRequestIntegration_UrlListenFailed,
				displayName, urlPrefix, urlAddACommand, ex.Message
			);
		}

	#endregion ThrowHttpListenerListenFailed
	
	#region ActionSummaryVariable

		internal void RunReturningActionResponse()
		{
			try
			{
				//Assign value to ResponseData.Value to indicate this is for RunReturningActionResponse so that ToResponseString will know and return as required.
				ResponseData.Value = (SerializableString)"%__internal_ActionSummaryVariable_{271E0413-7AD2-4B56-BB47-701D8702C5E8}__%";

				//Set _actionResponseAsActionSummaryMessage to true so that ToResponseString knows whether to write IntegrationActionResponse as ActionMessage.
				_actionResponseAsActionSummaryMessage = true;

				Run(true);
			}
			catch { }
		}

	#endregion ActionSummaryVariable
		
	#endregion Private Methods

		#endregion Methods
	}
}
