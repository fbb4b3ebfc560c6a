using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Actions;
using Seagull.Framework.Serialization;
using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations
{
	/// <summary>
	/// Actions group - a collection of actions that executed together
	/// </summary>
	[Serializable]
	[XmlRoot("ActionGroup")]
	public class ActionGroup : IntegrationAction, IXmlSerializable
	{
		/// <summary>
		/// These element names must match between WriteXml and ReadXml, and derived XML written
		/// through WriteMore must not use them.
		/// </summary>
		private const string TagActions = "Actions";
		private const string TagVariables = "Variables";
		private const string TagDescription = "Description";
		private const string TagCredentials = "Credentials";


		/// <summary>
		/// Default constructor
		/// </summary>
		public ActionGroup()
		{
			InitializeProperties_ActionGroup();
		}

		/// <summary>
		/// This code is a separate method so that we can call a virtual method from the class constructor. 
		/// Otherwise, the constructor will reset the properties set by a derived class.
		///
		/// We have the constructor also call this method, so you only have to have the initialization in 
		/// one place.
		/// </summary>
		public void InitializeProperties_ActionGroup()
		{
			RunMethod = ActionGroupRunMethod.Sequential;
			LoopIterations = 1;
			Actions = new List<IntegrationAction>();
		}


		/// <summary>
		/// Controls how the actions are executed, either in parallel or sequential (serial)
		/// </summary>
		[XmlAttribute]
		[DefaultValue(ActionGroupRunMethod.Sequential)]
		public ActionGroupRunMethod RunMethod { get; set; }


		/// <summary>
		/// The number of times to loop through the actions in this action group.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(1)]
		public int LoopIterations { get; set; }


		/// <summary>
		/// The inner actions.
		/// </summary>
		[XmlArray(TagActions)]
		public List<IntegrationAction> Actions { get; set; }


		/// <summary>
		/// How many inner actions are defined in this ActionGroup ?
		/// </summary>
		[XmlIgnore]
		public int Count
		{
			get { return Actions.Count; }
		}



		#region IXmlSerializable

		// Nothing special is needed for actions assigned to [XmlElement, XmlArray, XmlItem] tagged properties, 
		// because elements must be of the same type or of a type derived from the element's type. 
		// Only actions track the elements type.

		
		/// <summary>
		/// This method is reserved and should not be used.
		/// </summary>
		/// <returns>nothing</returns>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Method is called when the object is being serialized.
		/// </summary>
		/// <param name="writer"></param>
		public void WriteXml(XmlWriter writer)
		{
			// Optional attributes are written only when they differ from the defaults that ReadXml
			// uses, so writing and reading back gives the same values.
			if (!string.IsNullOrEmpty(Name))
			{
				writer.WriteAttributeString("Name", Name);
			}
			// An empty GUID is left out, and ReadXml then makes a new one, so an unsaved ID
			// changes on each load.
			if (GUID != Guid.Empty)
			{
				writer.WriteAttributeString("ID", GUID.ToString());
			}

			// Always written, even when it is the default, because ReadXml parses it with
			// Enum.Parse.
			writer.WriteAttributeString("RunMethod", RunMethod.ToString());

			if (LoopIterations > 1)
			{
				writer.WriteAttributeString("LoopIterations", LoopIterations.ToString());
			}

			if (!MessagingEnabled)
			{
				writer.WriteAttributeString("MessagingEnabled", "false");
			}

			if (MinimumMessageLevel != ActionMessageLevel.Error )
			{
				writer.WriteAttributeString("MinimumMessageLevel", MinimumMessageLevel.ToString());
			}

			if (RunType != ActionRunType.Always)
			{
				writer.WriteAttributeString("RunType", RunType.ToString());
			}

			if (IgnoreErrors)
			{
				writer.WriteAttributeString("IgnoreErrors", "true");
			}

			if (ReturnVariablesInResponse)
			{
				writer.WriteAttributeString("ReturnVariablesInResponse", "true");
			}

			if (ShowStackTraceOnError)
			{
				writer.WriteAttributeString("ShowStackTraceOnError", "true");
			}

			// -1 is the default and means no time limit.
			if (Timeout != -1)
			{
				writer.WriteAttributeString("Timeout", Timeout.ToString());
			}

			// Derived attributes must be written here, before the first child element, because
			// XmlWriter cannot add attributes after content.
			OnSerializeWriteDerivedXmlAttributes(writer);

			// Action credentials
			if (ActionCredentialsExtension.IsValid(Credentials))
			{
				Serializer.WriteObject(writer, Credentials, TagCredentials);
			}

			// Description
			if (!string.IsNullOrEmpty(Description))
				writer.WriteElementString(TagDescription, Description);

			// Actions
			if (Actions.Count > 0)
			{
				writer.WriteStartElement(TagActions);
				foreach (var obj in Actions)
				{
					// Each action is written under its own type's element name; ReadXml relies on
					// that name to find the type again.
					Serializer.WriteObject(writer, obj);
				}
				writer.WriteEndElement();
			}

			// Action Variables
			if (Private_VariableDictionary.Dictionary.Count > 0)
			{
				Serializer.WriteObject(writer, Private_VariableDictionary, TagVariables);
			}

			// Derived elements come last; on reading, unknown elements go to ReadMore.
			WriteMore(writer);
		}

		/// <summary>
		/// Method is called when the object is being deserialized.
		/// </summary>
		/// <param name="reader"></param>
		public void ReadXml(XmlReader reader)
		{
			reader.MoveToContent();

			// A missing Name attribute becomes an empty string, never null.
			Name = reader.GetAttribute("Name"); // Name is stored as an attribute, but could be here as a node.
			if (Name == null)
			{
				Name = string.Empty;
			}
			GUID = ReadGuidAttribute(reader, "ID", Guid.NewGuid());
			string runMethod = reader.GetAttribute("RunMethod");
			if (string.IsNullOrEmpty(runMethod))
			{
				RunMethod = ActionGroupRunMethod.Sequential;
			}
			else
			{
				// An unknown RunMethod value throws here, unlike RunType, which falls back to
				// Always.
				RunMethod = (ActionGroupRunMethod)Enum.Parse(typeof(ActionGroupRunMethod), runMethod);
			}
			LoopIterations = ReadIntegerAttribute(reader, "LoopIterations", 1);
			MessagingEnabled = ReadBooleanAttribute(reader, "MessagingEnabled", true);
			try
			{
                string runType = reader.GetAttribute("RunType");
				if (runType == null)
				{
					RunType = ActionRunType.Always;
				}
				else
				{
                    RunType = (ActionRunType)Enum.Parse(typeof(ActionRunType), runType);
				}
			}
			catch
			{
				RunType = ActionRunType.Always;
			}
			IgnoreErrors = ReadBooleanAttribute(reader, "IgnoreErrors", false);
            ReturnVariablesInResponse = ReadBooleanAttribute(reader, "ReturnVariablesInResponse", false);
			ShowStackTraceOnError = ReadBooleanAttribute(reader, "ShowStackTraceOnError", false);
			// The action will take forever to run by default.
            Timeout = ReadIntegerAttribute(reader, "Timeout", -1);
            string minimumMessageLevel = reader.GetAttribute("MinimumMessageLevel");
			if (string.IsNullOrEmpty(minimumMessageLevel))
			{
				MinimumMessageLevel = ActionMessageLevel.Error;
			}
			else
			{
				// An unknown MinimumMessageLevel value also throws.
				MinimumMessageLevel = (ActionMessageLevel)Enum.Parse(typeof(ActionMessageLevel), minimumMessageLevel);
			}

			// Must be called while the reader is still on the start element, because the
			// attributes are gone after reader.Read.
			OnSerializeReadDerivedXmlAttributes(reader);

			// A self-closing element has no children; reading past it leaves the reader on the
			// next sibling as the caller expects.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			bool bDone = false;
			reader.Read();
			while (!reader.EOF)
			{
				switch (reader.Name)
				{
					case (TagActions):
						reader.Read();
						while (!reader.EOF)
						{
							if (reader.IsStartElement())
							{
								string actionName = reader.Name;
								// Derive the name of the type of the action from the outer XML tag name.
								string assemblyName = typeof(ActionGroup).Assembly.GetName().Name;
								// Type lookup order: the assembly root namespace, then Actions,
								// Integrations and Triggers, then types known to the serializer;
								// the first match wins.
								Type t = Type.GetType(assemblyName + "." + actionName);
								if (t == null)
								{
									t = Type.GetType(assemblyName + ".Actions." + actionName);
								}
								if (t == null)
								{
									t = Type.GetType(assemblyName + ".Integrations." + actionName);
								}
								if (t == null)
								{
									t = Type.GetType(assemblyName + ".Triggers." + actionName);
								}
								if (t == null)
								{
									// Is the action builtin?
									t = Serializer.FindType(actionName);
								}
								if (t != null)
								{
									AddDeserializedAction(t, reader);
								}
								else
								{
									// An unknown action tag stops the whole load with an error
									// message that includes its XML.
									string xml = reader.ReadOuterXml();
									string msg = string.Format(Resources.Msg_ActionTypeNotFound, actionName, xml);
									throw new InvalidOperationException(msg);
								}
							}
							else
							{
								// The end tag of Actions is consumed so the outer loop resumes on
								// the next sibling.
								reader.ReadEndElement();
								break;
							}
						}
						break;
					case (TagVariables):
						Private_VariableDictionary = Serializer.ReadObjectRoot<VariableDictionary>(reader, TagVariables);
						break;
					case (TagDescription):
						Description = reader.ReadElementContentAsString();
						break;
					case (TagCredentials):
						Credentials = Serializer.ReadObjectRoot<ActionCredentials>(reader, TagCredentials);
						break;
					default:
						{
							// An element that no case or ReadMore accepts ends the loop, so any
							// later sibling elements are not read.
							bDone = !ReadMore(reader);
							reader.Read();
						}
						break;
				}
				if (bDone)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Derived classes that serialize custom XmlAttributes should use this method when deserialization to set the variables from the XML.
		/// </summary>
		/// <param name="reader"></param>
		protected virtual void OnSerializeReadDerivedXmlAttributes(XmlReader reader)
		{
		}

		/// <summary>
		/// Derived classes that serialize custom XmlAttributes should use this method when serializing to write the XmlAttributes.
		/// </summary>
		/// <param name="writer"></param>
		protected virtual void OnSerializeWriteDerivedXmlAttributes(XmlWriter writer)
		{
		}

		/// <summary>
		/// Derived classes that serialize custom XmlNodes should override this method.
		/// </summary>
		/// <param name="reader"></param>
		/// <returns>True if more XML should be read.</returns>
		protected virtual bool ReadMore(XmlReader reader)
		{
			return false;
		}

		/// <summary>
		/// Derived classes can use this method to add more XML nodes.
		/// </summary>
		/// <param name="writer"></param>
		protected virtual void WriteMore(XmlWriter writer)
		{
		}



		/// <summary>
		/// Turns off normalization and keeps all whitespace while the action's XML is read, so its
		/// text is copied exactly; the old settings are put back in the finally block even on
		/// failure.
		/// </summary>
		private void AddDeserializedAction(Type type, XmlReader reader)
		{
			Boolean Normalization = false;
			WhitespaceHandling NewlineHandling = WhitespaceHandling.All;

			XmlTextReader r = reader as XmlTextReader;
			if (r != null)
			{
				Normalization = r.Normalization;
				NewlineHandling = r.WhitespaceHandling;

				r.Normalization = false;
				r.WhitespaceHandling = WhitespaceHandling.All;
			}
			try
			{
				// Action is a child of the passed in reader. OuterXml will not work because it grabs the newline before and will not read the correct XmlName value. ReadInnerXml will not work either
				string xml = reader.ReadOuterXml();

				// We want to create an action of the given type that will deserialize itself from XML
				var m = typeof(IntegrationAction).GetMethod("FromXML");
				var gm = m.MakeGenericMethod(new Type[] { type });
				object[] objs = { xml };
				// FromXML is called through reflection so each action loads as its own concrete
				// type.
				object obj = gm.Invoke(null, objs);

				IntegrationAction action = obj as IntegrationAction;
				// A result that is not an IntegrationAction is dropped without an error.
				if (action != null)
				{
					Actions.Add(action);
				}
			}
			finally
			{
				if (r != null)
				{
					r.Normalization = Normalization;
					r.WhitespaceHandling = NewlineHandling;
				}
			}
		}

		/// <summary>
		/// Missing or unparsable values give the default; the same holds for the integer and GUID
		/// readers below.
		/// </summary>
		private bool ReadBooleanAttribute(XmlReader reader, string name, bool defaultValue)
		{
			bool val = defaultValue;
			string strValue = reader.GetAttribute(name);
			if (strValue != null)
			{
				try
				{
					val = Boolean.Parse(strValue);
				}
				catch
				{
					val = defaultValue;
				}
			}
			return val;
		}

		private int ReadIntegerAttribute(XmlReader reader, string name, int defaultValue)
		{
			int val = defaultValue;
			string strValue = reader.GetAttribute(name);
			if (strValue != null)
			{
				try
				{
					val = Int32.Parse(strValue);
				}
				catch
				{
					val = defaultValue;
				}
			}
			return val;
		}

		private Guid ReadGuidAttribute(XmlReader reader, string name, Guid defaultValue)
		{
			Guid val = defaultValue;
			string strValue = reader.GetAttribute(name);
			if (strValue != null)
			{
				try
				{
					val = Guid.Parse(strValue);
				}
				catch
				{
					val = defaultValue;
				}
			}
			return val;
		}

		#endregion
	}
}
