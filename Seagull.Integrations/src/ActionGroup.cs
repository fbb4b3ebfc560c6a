namespace Seagull.Integrations
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	
	using Seagull.Framework.Collections;
	using Seagull.Framework.Serialization;
	using Seagull.Integrations.Properties;

	/// <summary>
	/// Provides a class to manage and execute a set of Integration Actions.
	/// </summary>
	[Serializable]
	[XmlRoot("ActionGroup")]
	public class ActionGroup : IntegrationAction, IXmlSerializable, IEnumerable<IntegrationAction>
	{
		private const string TagActions = "Actions";
		private const string TagVariables = "Variables";
		private const string TagDescription = "Description";
		private const string TagCredentials = "Credentials";

		private object _validateLockObject = new object();
		private DynamicConcurrentDictionary _integrationlogFieldsDictionary = new VariableDictionary();

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionGroup"/> class.
		/// </summary>
		public ActionGroup()
		{
			this.InitializeProperties_ActionGroup();
		}

		/// <summary>
		/// This will initialize this classes properties to their default values.
		/// </summary>
		public void InitializeProperties_ActionGroup()
		{
			this.RunMethod = ActionGroupRunMethod.Sequential;
			this.LoopIterations = 1;
			this.Actions = new List<IntegrationAction>();
		}

		/// <summary>
		/// Gets or sets a value indicating the method in which the Integration Actions in the group are run (in <see cref="System.Threading.Tasks.Task"/>s).
		/// </summary>
		/// <seealso cref="System.Threading.Tasks.Task"/>
		/// <seealso cref="ActionGroupRunMethod"/>
		[DefaultValue(ActionGroupRunMethod.Sequential)]
		[XmlAttribute]
		public ActionGroupRunMethod RunMethod
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value representing the number of times to run this action group.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(1)]
		public int LoopIterations
		{
			get;
			set;
		}
		
		/// <summary>
		/// Gets or sets the list of Integration Actions.
		/// </summary>
		[XmlArray(TagActions)]
		public List<IntegrationAction> Actions
		{
			get;
			set;
		}
		
		/// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>The count.</value>
		[XmlIgnore]
		public int Count
		{
			get
			{
				return this.Actions.Count;
			}
		}

		/// <summary>
		/// This method is reserved and should not be used. When implementing the <see cref="System.Xml.Serialization.IXmlSerializable"/> interface, 
		/// you should return <b>null</b> from this method, and instead, if specifying a custom schema is required, apply the 
		/// <see cref="System.Xml.Serialization.XmlSchemaProviderAttribute"/> to the class.
		/// </summary>
		/// <returns>An <see cref="System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object 
		/// that is produced by the <see cref="System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> 
		/// method and consumed by the <see cref="System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.</returns>
		/// <exception cref="T:System.Xml.Schema.XmlSchemaException">A schema cannot be inferred from the annotations on the type.</exception>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Converts an object into its XML representation.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> stream to which the object is serialized.</param>
		public void WriteXml(XmlWriter writer)
		{
			// Attributes that hold their default value are left out, and ReadXml restores those
			// same defaults. Both methods must change together.
			if (!string.IsNullOrEmpty(this.Name))
			{
				writer.WriteAttributeString("Name", this.Name);
			}
			if (this.GUID != Guid.Empty)
			{
				writer.WriteAttributeString("ID", this.GUID.ToString());
			}
			writer.WriteAttributeString("RunMethod", this.RunMethod.ToString());
			if (this.LoopIterations > 1)
			{
				writer.WriteAttributeString("LoopIterations", this.LoopIterations.ToString());
			}
			if (!this.MessagingEnabled)
			{
				writer.WriteAttributeString("MessagingEnabled", "false");
			}
			if (this.MinimumMessageLevel != ActionMessageLevel.Error)
			{
				writer.WriteAttributeString("MinimumMessageLevel", this.MinimumMessageLevel.ToString());
			}
			if (this.RunType != ActionRunType.Always)
			{
				writer.WriteAttributeString("RunType", this.RunType.ToString());
			}
			if (this.IgnoreErrors)
			{
				writer.WriteAttributeString("IgnoreErrors", "true");
			}
			if (this.ReturnVariablesInResponse)
			{
				writer.WriteAttributeString("ReturnVariablesInResponse", "true");
			}
			if (this.ShowStackTraceOnError)
			{
				writer.WriteAttributeString("ShowStackTraceOnError", "true");
			}
			if (this.Timeout != -1)
			{
				writer.WriteAttributeString("Timeout", this.Timeout.ToString());
			}
			
			// Derived attributes must be written before the first child element, because no
			// attribute can be written after an element has started.
			this.OnSerializeWriteDerivedXmlAttributes(writer);
			
			if (ActionCredentialsExtension.IsValid(this.Credentials))
			{
				Seagull.Framework.Serialization.Serializer.WriteObject(writer, this.Credentials, TagCredentials);
			}
			
			if (!string.IsNullOrEmpty(this.Description))
			{
				writer.WriteElementString(TagDescription, this.Description);
			}

			if (this.Actions.Count > 0)
			{
				writer.WriteStartElement(TagActions);
				foreach (IntegrationAction action in this.Actions)
				{
					Seagull.Framework.Serialization.Serializer.WriteObject(writer, action);
				}
				writer.WriteEndElement();
			}
			// Variables are written only when there is at least one.
			if (this.Private_VariableDictionary.Dictionary.Count > 0)
			{
				Seagull.Framework.Serialization.Serializer.WriteObject(writer, this.Private_VariableDictionary, TagVariables);
			}
			this.WriteMore(writer);
		}

		/// <summary>
		/// Reads the XML into the class.
		/// </summary>
		/// <param name="reader">The <see cref="XmlReader"/> stream from which the object is deserialized.</param>
		public void ReadXml(XmlReader reader)
		{
			reader.MoveToContent();

			this.Name = reader.GetAttribute("Name");
			if (this.Name == null)
			{
				this.Name = string.Empty;
			}

			// A missing or unreadable ID gets a fresh Guid, so a loaded group always has a
			// non-empty GUID.
			this.GUID = this.ReadGuidAttribute(reader, "ID", Guid.NewGuid());
			var text = reader.GetAttribute("RunMethod");
			if (string.IsNullOrEmpty(text))
			{
				this.RunMethod = ActionGroupRunMethod.Sequential;
			}
			else
			{
				// An unknown RunMethod or MinimumMessageLevel value makes Enum.Parse throw, while
				// an unknown RunType falls back to Always.
				this.RunMethod = (ActionGroupRunMethod)Enum.Parse(typeof(ActionGroupRunMethod), text);
			}
			// The attribute helpers return the default when the attribute is missing or cannot be
			// parsed, so bad values never throw.
			this.LoopIterations = this.ReadIntegerAttribute(reader, "LoopIterations", 1);
			this.MessagingEnabled = this.ReadBooleanAttribute(reader, "MessagingEnabled", true);
			try
			{
				var str = reader.GetAttribute("RunType");
				if (str == null)
				{
					this.RunType = ActionRunType.Always;
				}
				else
				{
					this.RunType = (ActionRunType)Enum.Parse(typeof(ActionRunType), str);
				}
			}
			catch
			{
				this.RunType = ActionRunType.Always;
			}
			this.IgnoreErrors = this.ReadBooleanAttribute(reader, "IgnoreErrors", false);
			this.ReturnVariablesInResponse = this.ReadBooleanAttribute(reader, "ReturnVariablesInResponse", false);
			this.ShowStackTraceOnError = this.ReadBooleanAttribute(reader, "ShowStackTraceOnError", false);
			this.Timeout = this.ReadIntegerAttribute(reader, "Timeout", -1);
			var str2 = reader.GetAttribute("MinimumMessageLevel");
			if (string.IsNullOrEmpty(str2))
			{
				this.MinimumMessageLevel = ActionMessageLevel.Error;
			}
			else
			{
				this.MinimumMessageLevel = (ActionMessageLevel)Enum.Parse(typeof(ActionMessageLevel), str2);
			}
			
			this.OnSerializeReadDerivedXmlAttributes(reader);

			// For an empty element, Read moves past it so that the caller's reader is left after
			// this object.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			var flag = false;
			reader.Read();
			while (!reader.EOF)
			{
				string str3;
				string str4;
				Type nodeType;
				string str6;
				string str7;
				
				switch (reader.Name)
				{
					// Each child element name is looked up as a type, first in this assembly's
					// namespaces and then through the serializer. An unknown name throws with the
					// element's XML in the message.
					case TagActions:
						reader.Read();
						while (reader.EOF == false)
						{
							if (reader.IsStartElement())
							{
								str3 = reader.Name;
								str4 = typeof(ActionGroup).Assembly.GetName().Name;
								nodeType = Type.GetType(str4 + "." + str3);
								if (nodeType == null)
								{
									nodeType = Type.GetType(str4 + ".Actions." + str3);
								}
								if (nodeType == null)
								{
									nodeType = Type.GetType(str4 + ".Integrations." + str3);
								}
								if (nodeType == null)
								{
									nodeType = Type.GetType(str4 + ".Triggers." + str3);
								}
								if (nodeType == null)
								{
									nodeType = Seagull.Framework.Serialization.Serializer.FindType(str3);
								}
								if (nodeType == null)
								{
									str6 = reader.ReadOuterXml();
									str7 = string.Format(Resources.Msg_ActionTypeNotFound, str3, str6);
									throw new InvalidOperationException(str7);
								}
								// AddDeserializedAction consumes the whole child element, so the
								// reader is already at the next sibling when the loop continues.
								this.AddDeserializedAction(nodeType, reader);
							}
							else
							{
								// The first non-start node is taken to be the closing Actions tag;
								// it is consumed here and the loop ends.
								reader.ReadEndElement();
								break;
							}
						}
						break;
					
					case TagVariables:
						this.Private_VariableDictionary = Seagull.Framework.Serialization.Serializer.ReadObjectRoot<VariableDictionary>(reader, TagVariables);
						break;
					
					case TagDescription:
						this.Description = reader.ReadElementContentAsString();
						break;
					
					case TagCredentials:
						this.Credentials = Seagull.Framework.Serialization.Serializer.ReadObjectRoot<ActionCredentials>(reader, TagCredentials);
						break;
					
					default:
						// Any unknown element goes to ReadMore. The base returns false, which ends
						// reading, so a derived class must return true to keep reading past
						// elements it handles.
						flag = !this.ReadMore(reader);
						reader.Read();
						break;
				}

				if (flag)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Called by <see cref="ActionGroup.ReadXml"/> to read additional attributes, which will be implemented in derived objects.
		/// </summary>
		/// <param name="reader"></param>
		protected virtual void OnSerializeReadDerivedXmlAttributes(XmlReader reader)
		{
			//NOTE: Nothing here to do, will be implemented in derived objects
		}

		/// <summary>
		/// Called by <see cref="ActionGroup.WriteXml"/> to write attributes, which will be implemented in derived objects.
		/// </summary>
		/// <param name="writer"></param>
		protected virtual void OnSerializeWriteDerivedXmlAttributes(XmlWriter writer)
		{
			//NOTE: Nothing here to do, will be implemented in derived objects
		}
		
		/// <summary>
		/// Reads more.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns><c>true</c> to continue reading; otherwise <c>false</c> to discontinue.</returns>
		protected virtual bool ReadMore(XmlReader reader)
		{
			return false;
		}

		/// <summary>
		/// Writes more.
		/// </summary>
		/// <param name="writer">The writer.</param>
		protected virtual void WriteMore(XmlWriter writer)
		{
		}

		private void AddDeserializedAction(Type type, XmlReader reader)
		{
			bool normalization = false;
			var whitespaceHandling = WhitespaceHandling.All;

			// Normalization is turned off and all whitespace is kept while the child's outer XML
			// is read, so the text is passed to FromXML as written. The finally block then
			// restores the reader's own settings.
			var textReader = reader as XmlTextReader;
			if (textReader != null)
			{
				normalization = textReader.Normalization;
				whitespaceHandling = textReader.WhitespaceHandling;
				textReader.Normalization = false;
				textReader.WhitespaceHandling = WhitespaceHandling.All;
			}
			try
			{
				var xml = reader.ReadOuterXml();
				// FromXML is called through reflection because the child type is known only at run
				// time. If it returns something other than an IntegrationAction, the child is
				// dropped without an error.
				var method = typeof(IntegrationAction).GetMethod("FromXML");
				var genericMethod = method.MakeGenericMethod(new[] { type });
				var parameters = new object[] { xml };
				var result = genericMethod.Invoke(null, parameters);
				var action = result as IntegrationAction;
				if (action != null)
				{
					this.Add(action);
				}
			}
			finally
			{
				if (textReader != null)
				{
					textReader.Normalization = normalization;
					textReader.WhitespaceHandling = whitespaceHandling;
				}
			}
		}

		private bool ReadBooleanAttribute(XmlReader reader, string name, bool defaultValue)
		{
			var flag = defaultValue;
			var attribute = reader.GetAttribute(name);
			if (attribute != null)
			{
				try
				{
					flag = bool.Parse(attribute);
				}
				catch (Exception)
				{
					flag = defaultValue;
				}
			}
			return flag;
		}

		private int ReadIntegerAttribute(XmlReader reader, string name, int defaultValue)
		{
			var num = defaultValue;
			var attribute = reader.GetAttribute(name);
			if (attribute != null)
			{
				try
				{
					num = int.Parse(attribute);
				}
				catch (Exception)
				{
					num = defaultValue;
				}
			}
			return num;
		}

		private Guid ReadGuidAttribute(XmlReader reader, string name, Guid defaultValue)
		{
			var empty = defaultValue;
			var attribute = reader.GetAttribute(name);
			if (attribute != null)
			{
				try
				{
					empty = Guid.Parse(attribute);
				}
				catch (Exception)
				{
					empty = defaultValue;
				}
			}
			return empty;
		}

		/// <summary>
		/// Gets the <see cref="IntegrationAction"/> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to get.</param>
		/// <returns>The <see cref="IntegrationAction"/> at the specified index.</returns>
		[XmlIgnore]
		public IntegrationAction this[int index]
		{
			get { return Actions[index]; }
		}

		/// <summary>
		/// Gets the <see cref="IntegrationAction"/> with the specified action name.
		/// </summary>
		/// <param name="actionName">Name of the action.</param>
		/// <returns>The <see cref="IntegrationAction"/> in this group with the specified name; <c>null</c> if 
		/// an action in this group with that name was not found.</returns>
		[XmlIgnore]
		public IntegrationAction this[string actionName]
		{
			get
			{
				foreach (var action in this.Actions)
				{
					if (action.Name == actionName)
					{
						return action;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the response, which is the level of information we capture about the running of our Integration Actions.
		/// </summary>
		[XmlIgnore]
		public override ActionResponse Response
		{
			get
			{
				return this.GetResponse(null);
			}
		}

		/// <summary>
		/// Gets log field dictionary.
		/// </summary>
		[XmlIgnore]
		public dynamic IntegrationLogFields { get { return _integrationlogFieldsDictionary; } }

		/// <summary>
		/// Gets or sets the log fields dictionary.
		/// </summary>
		/// <value>The log fields dictionary.</value>
		[XmlIgnore]
		public DynamicConcurrentDictionary IntegrationLogFieldsDictionary
		{
			get { return _integrationlogFieldsDictionary; }
			set { _integrationlogFieldsDictionary = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this action is enabled and should be run.
		/// </summary>
		[XmlIgnore]
		public bool Enabled
		{
			// Any RunType other than Never counts as enabled; setting true always stores Always.
			get { return this.RunType != ActionRunType.Never; }
			set { this.RunType = (value ? ActionRunType.Always : ActionRunType.Never); }
		}
		
		/// <summary>
		/// If True, we ran successfully, otherwise there were errors or we were canceled.
		/// </summary>
		[XmlIgnore]
		public bool RunSuccessfully
		{
			get
			{
				// NOTE: If there were no errors, then we ran and exited normally
				// -- OR --
				// NOTE: If the status is RanToCompletion, we ran normally, even if one or more 
				// of the children where canceled, because those canceled children could have 
				// been canceled by design.
				return ((this.Count == 0 && this.Status != IntegrationActionStatus.Canceled) || 
						(this.Status == IntegrationActionStatus.RanToCompletion));
			}
		}
		
		/// <summary>
		/// Adds an action to the group and sets the action's <see cref="IntegrationAction.ParentGUID"/>.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <exception cref="ArgumentNullException">If <paramref name="action"/> is null.</exception>
		public void Add(IntegrationAction action)
		{
			var position = -1; //Add to the end.
			this.Add(action, position);
		}

		/// <summary>
		/// Adds an action to the group at the specified position and sets the action's <see cref="IntegrationAction.ParentGUID"/>.
		/// </summary>
		/// <param name="action">Action to add.</param>
		/// <param name="position">Position in the list at which to add the action. If negative or greater 
		/// than the number of actions, add the action to the end.</param>
		/// <exception cref="ArgumentNullException">If <paramref name="action"/> is null.</exception>
		public void Add(IntegrationAction action, int position)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			// Each child is tied to this group by GUID and reference, and it inherits every
			// current log field.
			action.ParentGUID = this.GUID;
			action.Parent = this;

			foreach (var kvp in this.IntegrationLogFieldsDictionary.Dictionary)
			{
				action.SetLogField(kvp.Key, kvp.Value as Func<string>);
			}
			// The flag is only passed down when it is true; a child's own true setting is never
			// cleared.
			if (this.ReturnVariablesInResponse)
			{
				action.ReturnVariablesInResponse = this.ReturnVariablesInResponse;
			}
			// The position must be from 0 to Count inclusive. For example, with 3 actions,
			// position 3 appends, while 5 or -1 also append at the end.
			if (position >= 0 && position <= this.Actions.Count )
			{
				this.Actions.Insert(position, action);
			}
			else
			{
				this.Actions.Add(action);
			}
		}

		/// <summary>
		/// Replaces the specified new action.
		/// </summary>
		/// <param name="newAction">The new action.</param>
		/// <returns><c>true</c> if an action with the same GUID was found to be replaced; otherwise <c>false</c>.</returns>
		public bool Replace(IntegrationAction newAction)
		{
			// Matching is by GUID; only the first match is replaced. The new action's parent is
			// not set here.
			var replaced = false;
			var index = this.Actions.FindIndex(action => action.GUID == newAction.GUID);
			if (index >= 0)
			{
				this.Actions[index] = newAction;
				replaced = true;
			}
			return replaced;
		}

		/// <summary>
		/// Find the specified <see cref="IntegrationAction"/> within the Group. 
		/// If the <see cref="IntegrationAction"/> is within some nested group, it will be found.
		/// </summary>
		/// <param name="actionGUID">The action GUID.</param>
		/// <returns>The <see cref="IntegrationAction"/> if found, <c>null</c> if not.</returns>
		public override IntegrationAction Find(Guid actionGUID)
		{
			// Children are searched depth first before this group itself is checked.
			foreach (var action in this.Actions)
			{
				var result = action.Find(actionGUID);
				if (result != null)
				{
					return result;
				}
			}
			
			return base.Find(actionGUID);
		}
		
		/// <summary>
		/// Sets a dynamic log field that can be set at any given time and will be included along with the metrics 
		/// for the IntegrationLog.
		/// </summary>
		/// <remarks>On each action processed, the <see cref="System.Func{TResult}"/> will be invoked to 
		/// provide the value to be logged in the Integration Log.</remarks>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="value">The <see cref="System.Func{TResult}"/> whose value will be evaluated on each action.</param>
		public override void SetLogField(string fieldName, Func<string> value)
		{
			// The field is stored on the group so that later Add calls pass it to new children,
			// and it is also pushed to the children that already exist.
			base.LogFieldsDictionary[fieldName] = value;
			this.IntegrationLogFieldsDictionary[fieldName] = value;
			//NOTE: Set all the actions within this group
			foreach (var action in this)
			{
				action.SetLogField(fieldName, value);
			}
		}

		/// <summary>
		/// Removes all the actions in the <see cref="ActionGroup.Actions"/>.
		/// </summary>
		public void Clear()
		{
			this.Actions.Clear();
		}

		/// <summary>
		/// Runs the action group. The action messages will be output to the <b>Trace</b>.
		/// </summary>
		/// <param name="validate">If <c>true</c>, the actions are validated; otherwise no validation is performed.</param>
		/// <exception cref="AggregateException">At least one of the TPL tasks failed to run correctly.
		/// The <see cref="T:System.AggregateException"/> contains more information about the individual errors.
		/// </exception>
		/// <exception cref="InvalidIntegrationActionException">One of the required properties in an Integration 
		/// Actions has null or empty value or a value not in the expected range.</exception>
		/// <exception cref="ArgumentNullException"><see cref="IntegrationRepositoryContext"/> is <b>null</b> or is 
		/// invalid, such as those cases when there is no <see cref="ActionCredentials"/> sent and they are required 
		/// to run the Integration Action.</exception>
		public override void Run(bool validate = true)
		{
			base.Run(validate);
		}

		/// <summary>
		/// Runs the action group with a new <see cref="ActionGroupResponse"/>.
		/// </summary>
		/// <param name="actionContext">The context in which this action should run.</param>
		/// <param name="validate">If <c>true</c>, the actions are validated; otherwise no validation is performed.</param>
        public override void Run(ActionContext actionContext, bool validate = true)
        {
			this.Run(new ActionGroupResponse(), validate);
		}

		internal override void Run(CancellationToken cancelToken, ActionContext actionContext, bool validate = true)
		{
			actionContext.Response = this.UpdateActionContextResponse(this, this.Variables, new ActionGroupResponse());
			base.Run(cancelToken, actionContext, validate);
        }

		/// <summary>
		/// Runs the action group. The action messages will be output to <b>response</b>.
		/// </summary>
		/// <param name="response">The response in which log messages are output.</param>
		/// <param name="validate">If <c>true</c>, the actions are validated; otherwise no validation is performed.</param>
		/// <exception cref="AggregateException">At least one of the TPL tasks failed to run correctly.
		/// The <see cref="T:System.AggregateException"/> contains more information about the individual errors.
		/// </exception>
		/// <exception cref="InvalidIntegrationActionException">One of the required properties in an Integration 
		/// Actions has null or empty value or a value not in the expected range.</exception>
		/// <exception cref="ArgumentNullException"><see cref="IntegrationRepositoryContext"/> is <b>null</b> or is 
		/// invalid, such as those cases when there is no <see cref="ActionCredentials"/> sent and they are required 
		/// to run the Integration Action.</exception>
		/// <exception cref="AggregateException">At least one of the Tasks failed to run correctly.</exception>
		public void Run(IActionResponse response, bool validate = true)
		{
            // A cancel left over from an earlier run is cleared first, so that a new run does not
            // stop at once.
            if (this.CancelToken.IsCancellationRequested)
            {
                this.ResetCancel();
            }

            ActionContext groupActionContext = new ActionContext()
            {
                Response = this.UpdateActionContextResponse(this, this.Variables, response),					
            };
			base.Run(this.CancelToken, groupActionContext, validate);
		}

		/// <summary>
		/// Runs the action group. The action messages will be output to <b>response</b>.
		/// </summary>
		/// <param name="response">The response in which log messages are output.</param>
		/// <param name="groupActionContext">The group action context.</param>
		/// <param name="validate">If <c>true</c>, the actions are validated; otherwise no validation is performed.</param>
		/// <exception cref="AggregateException">At least one of the TPL tasks failed to run correctly.
		/// The <see cref="T:System.AggregateException"/> contains more information about the individual errors.
		/// </exception>
		/// <exception cref="InvalidIntegrationActionException">One of the required properties in an Integration 
		/// Actions has null or empty value or a value not in the expected range.</exception>
		/// <exception cref="ArgumentNullException"><see cref="IntegrationRepositoryContext"/> is <b>null</b> or is 
		/// invalid, such as those cases when there is no <see cref="ActionCredentials"/> sent and they are required 
		/// to run the Integration Action.</exception>
		/// <exception cref="AggregateException">At least one of the Tasks failed to run correctly.</exception>
		public void Run(IActionResponse response, ActionContext groupActionContext, bool validate = true)
		{
			if (groupActionContext == null)
			{
				groupActionContext = new ActionContext();
			}
			groupActionContext.Response = this.UpdateActionContextResponse(this, this.Variables, response);
			base.Run(this.CancelToken, groupActionContext, validate);
		}

		/// <summary>
		/// Runs the action group synchronously. The action messages will be output to the <b>Trace</b>.
		/// </summary>
		/// <param name="validate">If <c>true</c>, the actions are validated; otherwise no validation is performed.</param>
		/// <exception cref="AggregateException">At least one of the TPL tasks failed to run correctly.
		/// The <see cref="T:System.AggregateException"/> contains more information about the individual errors.
		/// </exception>
		/// <exception cref="InvalidIntegrationActionException">One of the required properties in an Integration 
		/// Actions has null or empty value or a value not in the expected range.</exception>
		/// <exception cref="ArgumentNullException"><see cref="IntegrationRepositoryContext"/> is <b>null</b> or is 
		/// invalid, such as those cases when there is no <see cref="ActionCredentials"/> sent and they are required 
		/// to run the Integration Action.</exception>
		/// <exception cref="AggregateException">At least one of the Tasks failed to run correctly.</exception>
		public override void RunSynchronously(bool validate = true)
		{
			// NOTE: Since this is called synchronously, we can't expect the caller to reset cancellation
			// so we do it here so that the user doesn't have to worry about repeating their runs after calling cancel on a previous run
			if (this.CancelToken.IsCancellationRequested)
            {
                this.ResetCancel();
            }

            ActionContext actionContext = new ActionContext()
            {
                Response = new ActionGroupResponse()
            };
			actionContext.Response = this.UpdateActionContextResponse(this, this.Variables, actionContext.Response);
			this.RunSynchronously(this.CancelToken, actionContext, validate);
		}

		internal void RunSynchronously(ActionContext actionContext, bool validate = true)
		{
			// NOTE: Since this is called synchronously, we can't expect the caller to reset cancellation
			// so we do it here so that we don't have to worry about repeating test case runs after calling cancel on a previous run
			if (this.CancelToken.IsCancellationRequested)
			{
				this.ResetCancel();
			}

			this.RunSynchronously(this.CancelToken, actionContext, validate);
		}

		internal override void RunSynchronously(CancellationToken cancelToken, ActionContext actionContext, bool validate = true)
		{
			actionContext.Response = new ActionGroupResponse();
			actionContext.Response = this.UpdateActionContextResponse(this, this.Variables, actionContext.Response);
 			base.RunSynchronously(cancelToken, actionContext, validate);
		}

		/// <summary>
		/// Playbacks the specified action state.
		/// </summary>
		/// <param name="actionState">The state of the action.</param>
		public override void Playback(IntegrationActionState actionState)
		{
			var actionContext = ActionContext.FromActionState(actionState);

			// Playback skips validation and runs from the context rebuilt from the saved state.
			var validate = false;
			this.Run(new ActionGroupResponse(), actionContext, validate);
		}

		/// <summary>
		/// Playbacks the specified action state.
		/// </summary>
		/// <param name="actionState">The state of the action.</param>
		public override void PlaybackSynchronously(IntegrationActionState actionState)
		{
			var actionContext = ActionContext.FromActionState(actionState);

			var validate = false;
			this.RunSynchronously(this.CancelToken, actionContext, validate);
		}

		/// <summary>
		/// Gets variables retrieved only from ActionContext, what is set into Dictionary not
		/// </summary>
		/// <returns></returns>
		public List<VariableInfo> GetAllActionsOutputVariableInfoList()
		{
			var variableInfoList = new List<VariableInfo>();

			// A disabled group or child adds no variables; nested groups are walked recursively.
			if (this.Enabled == false)
			{
				return variableInfoList;
			}

			foreach (var action in this.Actions)
			{
				if (action.Enabled == false)
				{
					continue;
				}
				if (action is ActionGroup)
				{
					UnionVariableList((action as ActionGroup).GetAllActionsOutputVariableInfoList(), variableInfoList);
				}
				else
				{
					UnionVariableList(action.GetOutputVariableInfoList(false), variableInfoList);
				}
			}
			return variableInfoList;
		}

		/// <summary>
		/// Called when the action group is run to run the Integration Actions.
		/// </summary>
		/// <param name="actionGroupContext">The context in which this action should run.</param>
		/// <param name="actionCopy">A copy of this action group. This is used instead of the action group itself to avoid 
		/// the multi-threaded issues that could occur.</param>
		/// <exception cref="AggregateException">At least one of the TPL tasks failed to run correctly.
		/// The <see cref="T:System.AggregateException"/> contains more information about the individual errors.
		/// </exception>
		/// <exception cref="InvalidIntegrationActionException">One of the required properties in an Integration 
		/// Actions has null or empty value or a value not in the expected range.</exception>
		/// <exception cref="ArgumentNullException"><see cref="IntegrationRepositoryContext"/> is <b>null</b> or is 
		/// invalid, such as those cases when there is no <see cref="ActionCredentials"/> sent and they are required 
		/// to run the Integration Action.</exception>
		/// <exception cref="AggregateException">At least one of the Tasks failed to run correctly.</exception>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "response", Justification = "This object will be disposed of along with base.AsyncState.")]
		protected override ActionContext OnRun(ActionContext actionGroupContext, IntegrationAction actionCopy)
		{
			// The work is done on the copy passed in, not on this instance. A copy that is not an
			// ActionGroup only logs an error and returns the context unchanged.
			var actionGroup = actionCopy as ActionGroup;
			if (actionGroup == null)
			{
				WriteMessage(actionGroupContext, ActionMessageLevel.Error, Resources.Msg_ActionGroupCriticalError);
				return actionGroupContext;
			}

			// An empty group or a loop count of zero or less is reported as an error message
			// rather than thrown, and the context is returned as it is.
			if (actionGroup.Count == 0)
			{
				WriteMessage(actionGroupContext, ActionMessageLevel.Error, Resources.Msg_ActionListEmpty);
				return actionGroupContext;
			}
			if (actionGroup.LoopIterations <= 0)
			{
				WriteMessage(actionGroupContext, ActionMessageLevel.Error, Resources.Msg_ActionGroupIterationLoopError, actionGroup.LoopIterations);
				return actionGroupContext;
			}
			var actionGroupResponse = actionGroupContext.Response as ActionGroupResponse;
			if (actionGroupResponse == null)
			{
				// NOTE: This should be the case where someone has called Run() directly
				// so there is no action context or response present - just create one here
				actionGroupResponse = new ActionGroupResponse();
			}

			try
			{
				// Credentials are attached once for all iterations, and the finally block always
				// detaches them, even when a step throws or the run is canceled.
				var credentialsAttached = this.AttachCredentials(false);
				if (credentialsAttached)
				{
					// When credentials are attached, the account is logged at Info level;
					// otherwise it is logged only at Trace level.
					WriteMessage(actionGroupContext, ActionMessageLevel.Info, Resources.Msg_ActionGroupRunUsingAccount, System.Security.Principal.WindowsIdentity.GetCurrent().Name);
				}
				else
				{
					WriteMessage(actionGroupContext, ActionMessageLevel.Trace, Resources.Msg_ActionRunUsingAccount, System.Security.Principal.WindowsIdentity.GetCurrent().Name);
				}

				// Iterations are numbered from 1. For example, LoopIterations = 3 runs the whole
				// step list three times, with LoopIteration set to 1, 2 and then 3.
				for (var iteration = 1; iteration <= actionGroup.LoopIterations; iteration++)
				{
					// The current iteration is set before the tasks are created, because
					// CreateTplTasks clones this context and each child then sees the number of
					// its own pass.
					actionGroupContext.Variables.LoopIteration = iteration;
					switch (actionGroup.RunMethod)
					{
						case ActionGroupRunMethod.Parallel:
							var parallelTasks = this.CreateTplTasks(this, base.CancelToken, actionGroupContext);
							foreach (var task in parallelTasks)
							{
								task.Start();
							}

							// WaitAll also watches the group's cancel token, so a cancel ends the
							// wait early with an OperationCanceledException instead of waiting for
							// every child task to finish.
							Task.WaitAll(parallelTasks.ToArray(), base.CancelToken);
							// The results are merged against one snapshot taken before any merge,
							// so each task's changes are measured from the same starting point and
							// the order in which the tasks are merged does not change that
							// baseline.
							var clonedActionContext = actionGroupContext.Clone();
							foreach (var task in parallelTasks)
							{
								// Only tasks that ran to completion have a Result to read; faulted
								// or canceled children add nothing to the group context.
								if (task.Status == TaskStatus.RanToCompletion)
								{
									actionGroupContext.MergeFrom(task.Result, clonedActionContext);
								}
							}
							break;
						case ActionGroupRunMethod.Sequential:
							var sequentialTasks = this.CreateTplTasks(this, this.CancelToken, actionGroupContext);
							foreach (var task in sequentialTasks)
							{
								if (task.AsyncState != null)
								{
									var taskActionContext = task.AsyncState as ActionContext;
									if (taskActionContext != null)
									{
										// Each task's context was cloned before the loop, so it
										// must first take in what earlier steps added to the group
										// context; without this merge a sequential step would not
										// see the variables set by the step before it.
										taskActionContext.MergeFrom(actionGroupContext);
									}
								}
								// The task runs on the calling thread, so the steps finish one at
								// a time and in list order.
								task.RunSynchronously();
								if (task.Status == TaskStatus.Canceled)
								{
									// A canceled step stops the whole sequence here instead of
									// going on to the next step.
									this.ThrowIfCanceled();
								}
								// Wait rethrows a faulted task's exception as an
								// AggregateException, so a failing step ends the loop before its
								// result is merged.
								task.Wait();

								if (task.Status == TaskStatus.RanToCompletion)
								{
									actionGroupContext.MergeFrom(task.Result);
								}
							}
							break;
						default:
							WriteMessage(actionGroupContext, ActionMessageLevel.Trace, "Unknown RunMethod {0} used in ActionGroup.", this.RunMethod.ToString());
							break;
					}
					// This is only updated after a pass ends, so if a pass throws, the response
					// keeps the number of the last pass that completed.
					actionGroupResponse.LoopIterationsCompleted = iteration;
				}
				return actionGroupContext;
			}
			catch
			{
				throw;
			}
			finally
			{
				this.DetachCredentials(false);
			}
		}

		/// <summary>
		/// Called automatically when an exception has occurred in <see cref="ActionGroup.OnRun"/>.
		/// </summary>
		/// <param name="exception">The exception that occurred.</param>
		/// <param name="actionContext">Current state of this integration action that is stored in the action context. Partially completed tasks are not recreated.</param>
		protected override void OnRunException(Exception exception, ActionContext actionContext)
		{
			//NOTE: Nothing here to do
		}

		/// <summary>
		/// Handles the <seealso cref="OperationCanceledException"/> that occurs when a cancel was detected while running this action group.
		/// </summary>
		/// <param name="actionContext">Current state of this integration action that is stored in the action context. Partially completed tasks restart where they were.</param>
		protected override void OnRunCanceled(ActionContext actionContext)
		{
			//NOTE: Nothing here to do
		}
		
		/// <summary>
		/// Resets the cancel state of this object.
		/// </summary>
		protected internal override void ResetCancel()
		{
			// Canceling is reset on the group first and then on every child, so that a rerun
			// starts with nothing canceled.
			base.ResetCancel();
			foreach (var action in this.Actions)
			{
				action.ResetCancel();
			}
		}

		/// <summary>
		/// Resets the last error message.
		/// </summary>
		public override void ResetLastErrorMessage()
		{
			// Children are reset before the group itself.
			foreach (var action in this.Actions)
			{
				action.ResetLastErrorMessage();
			}

			base.ResetLastErrorMessage();
		}

		/// <summary>
		/// Validates this instance.
		/// </summary>
		/// <exception cref="InvalidIntegrationActionException">One of the required properties in an Integration 
		/// Actions has null or empty value or a value not in the expected range.</exception>
		protected internal override void Validate()
		{
			// A disabled group is never validated, and its flags are left as they were.
			if (!this.Enabled)
			{
				return;
			}
			// The lock keeps two validations of the same group from running at once, because both
			// would attach and detach the same credentials and set the same flags.
			lock (_validateLockObject)
			{
				try
				{
					this.AttachCredentials(false);
		
					IntegrationAction firstInvalidAction = null;
					// Every child is validated, even after one fails, so that each child records
					// its own error message. Only the first failure is reported.
					foreach (var action in this.Actions)
					{
						try
						{
							action.Validate();
						}
						catch
						{
							if (firstInvalidAction == null)
							{
								firstInvalidAction = action;
							}
						}
					}
					if (firstInvalidAction != null)
					{
						throw new InvalidIntegrationActionException(Resources.Msg_ValidationFailed, firstInvalidAction.DisplayName, firstInvalidAction.LastErrorMessage);
					}
					
					ValidationPassed = true;
				}
				catch (Exception e)
				{
					ValidationPassed = false;
					// Validation errors pass through unchanged; any other exception is logged and
					// wrapped, so callers see only InvalidIntegrationActionException.
					if (e is InvalidIntegrationActionException)
					{
						throw;
					}
					this.LogExceptions(null, e);
					throw new InvalidIntegrationActionException(e.Message);
				}
				finally
				{
					this.DetachCredentials(false);
					// This is set in finally, so it marks that validation ran whether it passed or
					// failed.
					IsValidationPassedFlagSet = true;
				}
			}
		}

		/// <summary>
		/// Creates the performance counters for all the child actions.
		/// </summary>
		/// <param name="parentPath">The <see cref="PerformanceCounters"/> path of the parent.</param>
		/// <param name="log">The optional <see cref="StringBuilder"/> to write counter information to.</param>
		protected internal override void CreatePerformanceCounters(string parentPath, StringBuilder log = null)
		{
			if (log != null) log.Append("------ ActionGroup Begin: Name = " + this.Name + "\n");
			// Children get counters under a path made of the parent path and this group's GUID.
			// For example, "root" and a GUID g give "root/g".
			var path = parentPath + "/" + this.GUID.ToString();
			foreach (var action in this)
			{
				action.CreatePerformanceCounters(path, log);
			}
			base.CreatePerformanceCounters(parentPath, log);
			if (log != null) log.Append("------ ActionGroup End: Name = " + this.Name + "\n");
		}

		/// <summary>
		/// Gets the performance counter names contained by this action group.
		/// </summary>
		/// <returns>A <see cref="List{String}"/> containing the counter names.</returns>
		protected internal override List<string> GetPerformanceCounterNames()
		{
			return base.GetPerformanceCounterNames();
		}

		/// <summary>
		/// Clears the <see cref="PerformanceCounters"/> of the children of this object.
		/// </summary>
		protected internal override void RemovePerformanceCounters()
		{
			foreach (var action in this)
			{
				action.PerformanceCounters.Clear();
			}
		}

		/// <summary>
		/// Resets the <see cref="PerformanceCounters"/> for this object and its children to 0.
		/// </summary>
		public override void ResetPerformanceCounters()
		{
			foreach (var action in this)
			{
				action.ResetPerformanceCounters();
			}
			base.ResetPerformanceCounters();
		}

		internal override void OnClonePrivateFields(IntegrationAction sourceAction)
		{
			// The source may be a group or an Integration's Actions. Children are matched by
			// index, so the source must hold at least as many actions as this group.
			ActionGroup actions = null;
			if (sourceAction is ActionGroup)
			{
				actions = sourceAction as ActionGroup;
			}
			else if (sourceAction is Integration)
			{
				actions = (sourceAction as Integration).Actions;
			}
			
			base.OnClonePrivateFields(actions);
			
			if (actions != null)
			{
				for (var i = 0; i < actions.Count; i++)
				{
					this[i].OnClonePrivateFields(actions[i]);
				}
			}
		}

		/// <summary>
		/// Gets the response as an <see cref="ActionResponse"/>.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns>
		/// The action response.
		/// </returns>
		public ActionResponse GetResponse(IActionResponse response)
		{
			// Until a run has stored a Result, the response is built from the current state; after
			// that, the stored response is returned.
			var context = Result;
			if (context == null)
			{
				// NOTE: In this case the response is being updated from calls 
				// to "On" handlers before the group run was completed.
				var updatedResponse = response as ActionResponse;
				if (updatedResponse == null)
				{
					updatedResponse = this.UpdateActionContextResponse(this, this.Variables, response) as ActionResponse;
				}
				// Assumes the response that was passed in or built is an ActionResponse, because
				// the status is set on it without a further check.
				updatedResponse.ActionStatus = this.Status;
				return updatedResponse;
			}
			else
			{
				return context.Response as ActionResponse;
			}
		}

		/// <summary>
		/// Executes the specified <see cref="IntegrationAction"/>.
		/// </summary>
		/// <param name="actionContext">The context in which this action should run.</param>
		/// <param name="actionCopy">The action copy.</param>
		/// <returns>The <see cref="ActionContext"/> that was passed in.</returns>
		/// <exception cref="AggregateException">At least one of the TPL tasks failed to run correctly.
		/// The <see cref="T:System.AggregateException"/> contains more information about the individual errors.
		/// </exception>
		/// <exception cref="InvalidIntegrationActionException">One of the required properties in an Integration 
		/// Actions has null or empty value or a value not in the expected range.</exception>
		/// <exception cref="ArgumentNullException"><see cref="IntegrationRepositoryContext"/> is <b>null</b> or is 
		/// invalid, such as those cases when there is no <see cref="ActionCredentials"/> sent and they are required 
		/// to run the Integration Action.</exception>
		/// <exception cref="AggregateException">At least one of the Tasks failed to run correctly.</exception>
		protected internal override ActionContext RunAction(ActionContext actionContext, IntegrationAction actionCopy)
		{
			try
			{
				// When the condition is false, the group is skipped and the context is returned
				// without running any step.
				if (this.ConditionExpression != null && !this.RunCondition(actionContext))
				{
					return actionContext;
				}
				var result = this.OnRun(actionContext, actionCopy);
				this.OnRunEnded(actionContext);
				return result;
			}
			catch
			{
				throw;
			}
			finally
			{
				// The response is refreshed in finally, so it reflects the latest state whether
				// the run succeeded or threw.
				actionContext.Response = this.UpdateActionContextResponse(actionCopy, actionContext.Variables, actionContext.Response);
				// Only the group with no parent disposes the shared connections, so that nested
				// groups do not close connections their parent still uses.
				if (Parent == null)
				{
					// Close the connections only if we are the top-most parent group.
					actionContext.Connections.Dispose();
				}
			}
		}

		/// <summary>
		/// Updates the <see cref="ActionContext.Response"/> with the latest state of the Action Group.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="variables">Collection of variables.</param>
		/// <param name="response">A ActionResponse object that was passed in from the caller of the integration action, or this time, 
		/// in the case of this object being the top-most integration action group.</param>
		protected internal override IActionResponse UpdateActionContextResponse(IntegrationAction action, VariableDictionary variables, IActionResponse response)
		{
			// Any response that is not an ActionGroupResponse, including null, is replaced by a
			// new one. A caller must use the returned value, not the object it passed in.
			var actionGroupResponse = response as ActionGroupResponse;
			if (actionGroupResponse == null)
			{
				actionGroupResponse = new ActionGroupResponse();
			}
			
			actionGroupResponse.ID = action.GUID;
			actionGroupResponse.ID = action.GUID;
			actionGroupResponse.Name = action.Name;
			actionGroupResponse.Enabled = action.Enabled;
			actionGroupResponse.ErrorCountSinceStart = this.ErrorCountSinceStart;
			actionGroupResponse.WarningCountSinceStart = this.WarningCountSinceStart;
			actionGroupResponse.ActionStatus = this.Status;
			actionGroupResponse.Validated = this.ValidationPassed;
			actionGroupResponse.LastErrorMessage = this.LastErrorMessage;

			if (action is ActionGroup)
			{
				actionGroupResponse.RunMethod = (action as ActionGroup).RunMethod;
			}
			if (action.MessagingEnabled)
			{
				actionGroupResponse.Messages = this.MessageCollection.ToList();
			}
			// Variables are copied only when asked for and when there is at least one variable.
			if (action.ReturnVariablesInResponse && variables != null && variables.Count > 0)
			{
				actionGroupResponse.VariablesDictionary = variables;
			}
			
			// Child responses are cleared and rebuilt on each call, so repeated updates never
			// duplicate an entry.
			if (this.Actions.Count > 0)
			{
				actionGroupResponse.ActionResponses.Clear();
				foreach (var childAction in this.Actions)
				{
					actionGroupResponse.ActionResponses.Add(childAction.Response);
				}
			}

			return actionGroupResponse;
		}

		/// <summary>
		/// Executes an iterator function on each of the actions, then performs an operation on
		/// each of the actions.
		/// </summary>
		/// <param name="doOperation">The method to execute on each of the actions in the group.</param>
		public void ForEach(Action<IntegrationAction> doOperation)
		{
			var actionGroup = this;
			if (doOperation != null)
			{
				// The operation runs on the group itself before its children, and nested groups
				// are walked recursively.
				doOperation(actionGroup);
				if (this.Actions == null)
				{
					return;
				}
				foreach (var action in this.Actions)
				{
					if (action is ActionGroup)
					{
						(action as ActionGroup).ForEach(doOperation);
					}
					else
					{
						doOperation(action);
					}
				}
			}
		}

		/// <summary>
		/// Only direct children are searched, not nested groups.
		/// </summary>
		private IntegrationAction FindIntegrationAction(Guid id, List<IntegrationAction> actions)
		{
			foreach (var integrationAction in actions)
			{
				if (id == integrationAction.GUID)
				{
					return integrationAction;
				}
			}
			return null;
		}

		private List<Task<ActionContext>> CreateTplTasks(ActionGroup actionGroup, CancellationToken cancelToken, ActionContext groupActionContext)
		{
			var tasks = new List<Task<ActionContext>>();
			if (actionGroup.Count == 0)
			{
				WriteMessage(groupActionContext, ActionMessageLevel.Error, Resources.Msg_ActionListEmpty);
				return tasks;
			}
			foreach (var action in actionGroup)
			{
				//NOTE: Copy the action context to send to the tasks.
				var actionContext = groupActionContext.Clone();
				if (action is ActionGroup)
				{
					//NOTE: Send the child group's own response to it
					//to avoid passing the entire Integration object down the tree
					actionContext.Response = UpdateActionContextResponse(action, action.Variables, new ActionGroupResponse() { });
				}
				// Parallel children are attached to the parent task; sequential children are
				// created detached.
				var task = action.CreateNewTplTask(cancelToken, actionContext, RunMethod == ActionGroupRunMethod.Parallel ? TaskCreationOptions.AttachedToParent : TaskCreationOptions.None);
				tasks.Add(task); 
			}
			return tasks;
		}

		#region IEnumerable<IntegrationAction> Members

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<IntegrationAction> GetEnumerator()
		{
			return this.Actions.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
		/// </returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
