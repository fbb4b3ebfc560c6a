/*
 * Represents an integration file: a name, metadata and one root ActionGroup of actions, stored on
 * disk as XML. LoadDocument reads the text and hands it to FromXML, which deserializes it, resets
 * the metadata tag name and re-attaches log fields; SaveDocument writes the output of ToXML. The
 * constructor and FromXML both call InitializeObjectFields, so log entries from the actions carry
 * this file's GUID and name. Performance counters are created and removed per action, keyed by the
 * file GUID. The Checksum hashes a compact serialization in which encrypted values are hidden.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Seagull.Framework;
using Seagull.Framework.Encryption;
using Seagull.Framework.Logging;
using Seagull.Framework.Serialization;
using Seagull.Framework.Utility;
using Seagull.Repository;
using Seagull.Repository.FileTargets;
using Seagull.Integrations.Actions;
using Seagull.Integrations.Integrations;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations
{
   /// <summary>
   /// XmlSerializer uses IntegrationFile as the root element name, and it leaves out any property
   /// whose value equals its DefaultValue attribute.
   /// </summary>
   [Serializable]
   [XmlRoot("IntegrationFile")]
   public class IntegrationFile
   {
      #region Member Variables
      /// <summary>
      /// One static log is shared by all instances and is used only for the load and save messages.
      /// </summary>
      static private Log _log = new Log();
      #endregion



      #region Constructors

      /// <summary>
      /// The properties are initialized first because InitializeObjectFields dereferences Actions.
      /// XmlSerializer also runs this constructor, so a deserialized file briefly holds a fresh
      /// GUID until the ID attribute is read.
      /// </summary>
      public IntegrationFile()
         : base()
      {
         InitializeProperties_IntegrationFile();

         GUID = Guid.NewGuid();

         InitializeObjectFields();
      }

      #endregion



      #region Properties

      /// <summary>
      /// The checksum is recomputed on every read from ToXMLSpecial, so it has no declaration, no
      /// indentation and no encrypted values. It is always 32 uppercase hex characters.
      /// </summary>
      public string Checksum
      {
         get
         {
            return GetChecksum(ToXMLSpecial());
         }
      }

      #endregion



      #region Public Methods


      /// <summary>
      /// A missing file fails before any read. Every later failure is wrapped in
      /// IntegrationFileException with the file name. That includes an empty file, which makes
      /// FromXML throw ArgumentException. The success message is logged only after parsing has
      /// finished.
      /// </summary>
      public static IntegrationFile LoadDocument(string filename)
      {
         if (string.IsNullOrEmpty(filename) == true)
         {
            throw new ArgumentException("The argument filename must not be null or empty.");
         }

         if (File.Exists(filename) == false)
         {
            string message = string.Format(Resources.Msg_Configuration_FileDoesNotExist, filename);
            throw new IntegrationFileException(message);
         }

         try
         {
            using (StreamReader streamReader = new StreamReader(filename))
            {
               var xml = streamReader.ReadToEnd();
               var integrationFile = FromXML(xml);

               _log.Info(Resources.Msg_IntegrationFile_LoadFile, filename);

               return integrationFile;
            }
         }
         catch (Exception exception)
         {
            string message = string.Format(Resources.Msg_IntegrationFile_UnableToLoadFile, filename, exception.Message);
            throw new IntegrationFileException(message);
         }
      }

      /// <summary>
      /// StreamWriter creates or overwrites the file. The success message is logged only after the
      /// writer is disposed. A null or empty name throws ArgumentException outside the try block,
      /// so it is not wrapped.
      /// </summary>
      public void SaveDocument(string filename)
      {
         if (string.IsNullOrEmpty(filename) == true)
         {
            throw new ArgumentException("The argument filename must not be null or empty.");
         }

         try
         {
            using (StreamWriter streamWriter = new StreamWriter(filename))
            {
               streamWriter.Write(ToXML());
            }

            _log.Info(Resources.Msg_IntegrationFile_SaveFile, filename);
         }
         catch (Exception exception)
         {
            string message = string.Format(Resources.Msg_IntegrationFile_UnableToSaveFile, filename, exception.Message);
            throw new IntegrationFileException(message);
         }
      }

      /// <summary>
      /// Counters must be removed before clearing, because RemovePerformanceCounters walks Actions;
      /// clearing first would leave the counters behind.
      /// </summary>
      public void Close()
      {
         RemovePerformanceCounters();

         Actions.Clear();
      }

      /// <summary>
      /// The optional StringBuilder collects begin and end markers around the entries of each
      /// action. Every action receives this file's GUID string.
      /// </summary>
      public void CreatePerformanceCounters(StringBuilder log = null)
      {
         if (log != null)
         {
            log.Append("* Integration File Begin: Name = " + this.Name + "\n");
         }

         foreach (var action in Actions)
         {
            action.CreatePerformanceCounters(GUID.ToString(), log);
         }

         if (log != null)
         {
            log.Append("* Integration File End: Name = " + this.Name + "\n");
         }
      }

      public void RemovePerformanceCounters()
      {
         foreach (var action in Actions)
         {
            action.RemovePerformanceCounters();
         }
      }

      /// <summary>
      /// The lambdas read GUID and Name at log time, so a rename or GenerateNewGUIDs shows up
      /// without calling this again. The fields belong to the current ActionGroup instance, so a
      /// replaced group needs this call again.
      /// </summary>
      public void InitializeObjectFields()
      {
         Actions.SetLogField("IntegrationFileGUID", () => GUID.ToString());
         Actions.SetLogField("IntegrationFileName", () => Name);
      }

      /// <summary>
      /// The loop only gates the lookup. Once some top-level action's GUID equals integrationGUID,
      /// or integrationGUID is Empty, Actions.Find searches the root group for actionGUID. If no
      /// action passes, or Find returns null each time, the result is null.
      /// </summary>
      public IntegrationAction FindAction(Guid integrationGUID, Guid actionGUID)
      {
         foreach (var action in Actions)
         {
            if ((integrationGUID == Guid.Empty) || (action.GUID == integrationGUID))
            {
               var retAction = Actions.Find(actionGUID);
               if (retAction != null)
               {
                  return retAction;
               }
            }
         }

         return null;
      }

      /// <summary>
      /// Only top-level actions are checked, and a match needs both a GUID equal to integrationGUID
      /// and the Integration type; otherwise the result is null.
      /// </summary>
      public Integration FindIntegration(Guid integrationGUID)
      {
         foreach (var action in Actions)
         {
            if ((integrationGUID == Guid.Empty) || (action.GUID == integrationGUID))
            {
               if ((action.GUID == integrationGUID) && (action is Integration))
               {
                  return action as Integration;
               }
            }
         }

         return null;
      }

      public bool Replace(IntegrationAction integrationAction)
      {
         return Actions.Replace(integrationAction);
      }

      public void Add(IntegrationAction integrationAction, int index = -1)
      {
         Actions.Add(integrationAction, index);
      }

      public void Remove(IntegrationAction integrationAction)
      {
         // This removes the action straight from the group's inner Actions collection rather than
         // going through a method of ActionGroup.
         Actions.Actions.Remove(integrationAction);
      }

      /// <summary>
      /// Every value except DefaultPrinterName is captured when this runs. The printer name is
      /// passed as a delegate. For SourcePath "C:\Jobs\Labels.xml", IntegrationFileName is
      /// "Labels.xml" and IntegrationFileNameWithoutExtension is "Labels". A blank SourcePath gives
      /// empty strings for all four file variables.
      /// </summary>
      public List<VariableInfo> GetBuiltInVariableInfoList()
      {
         var variableInfoList = new List<VariableInfo>();

         // Integration File
         if (String.IsNullOrWhiteSpace(SourcePath) == true)
         {
            variableInfoList.Add(new VariableInfo("IntegrationFileName", typeof(string), string.Empty));
            variableInfoList.Add(new VariableInfo("IntegrationFilePath", typeof(string), string.Empty));
            variableInfoList.Add(new VariableInfo("IntegrationFileFolder", typeof(string), string.Empty));
            variableInfoList.Add(new VariableInfo("IntegrationFileNameWithoutExtension", typeof(string), string.Empty));
         }
         else
         {
            variableInfoList.Add(new VariableInfo("IntegrationFileName", typeof(string), System.IO.Path.GetFileName(SourcePath)));
            variableInfoList.Add(new VariableInfo("IntegrationFilePath", typeof(string), SourcePath));
            variableInfoList.Add(new VariableInfo("IntegrationFileFolder", typeof(string), Seagull.Repository.Path.AppendDirectorySeparator(Seagull.Repository.Path.GetDirectory(SourcePath))));
            variableInfoList.Add(new VariableInfo("IntegrationFileNameWithoutExtension", typeof(string), System.IO.Path.GetFileNameWithoutExtension(SourcePath)));
         }

         // General
         variableInfoList.Add(new VariableInfo("ComputerName", typeof(string), Environment.MachineName));
         variableInfoList.Add(new VariableInfo("ApplicationName", typeof(string), AppDomain.CurrentDomain.FriendlyName));
         variableInfoList.Add(new VariableInfo("UserName", typeof(string), string.Format(@"{0}\{1}", Environment.UserDomainName, Environment.UserName)));

         // Time
         variableInfoList.Add(new VariableInfo("CurrentTime", typeof(string), DateTime.Now.ToLongTimeString()));
         variableInfoList.Add(new VariableInfo("CurrentTimeHour", typeof(string), DateTime.Now.Hour.ToString()));
         variableInfoList.Add(new VariableInfo("CurrentTimeMinute", typeof(string), DateTime.Now.Minute.ToString()));
         variableInfoList.Add(new VariableInfo("CurrentTimeSeconds", typeof(string), DateTime.Now.Second.ToString()));

         // Date
         variableInfoList.Add(new VariableInfo("CurrentDate", typeof(string), DateTime.Now.ToShortDateString()));
         variableInfoList.Add(new VariableInfo("CurrentDateDay", typeof(string), DateTime.Now.Day.ToString()));
         variableInfoList.Add(new VariableInfo("CurrentDateMonth", typeof(string), DateTime.Now.Month.ToString()));
         variableInfoList.Add(new VariableInfo("CurrentDateYear", typeof(string), DateTime.Now.Year.ToString()));

         // Printer
         variableInfoList.Add(new VariableInfo("DefaultPrinterName", typeof(string), () => GetDefaultPrinterName()));

         // Sort
         variableInfoList.Sort((info1, info2) => info1.VariableName.CompareTo(info2.VariableName));

         return variableInfoList;
      }

      /// <summary>
      /// The Keys property of ConcurrentDictionary returns a snapshot, so the loop does not see
      /// keys added while it runs. Each value is read again through the indexer, and a null value
      /// is given a null type.
      /// </summary>
      public List<VariableInfo> GetCustomVariableInfoList()
      {
         var variableInfoList = new List<VariableInfo>();

         var dictionary = Actions.Variables as VariableDictionary;
         var list = ((ConcurrentDictionary<string, object>)dictionary.Dictionary).Keys;
         foreach (var key in list)
         {
            System.Type type;
            if (Actions.Variables[key] != null)
            {
               type = Actions.Variables[key].GetType();
            }
            else
            {
               type = null;
            }

            variableInfoList.Add(new VariableInfo(key, type, Actions.Variables[key]));
         }

         // With zero entries or one entry there is nothing to order, so the natural comparer is
         // only created when it is needed.
         if (variableInfoList.Count > 1)
         {
            NaturalStringComparer comparer = new NaturalStringComparer();
            variableInfoList.Sort((info1, info2) => comparer.Compare(info1.VariableName, info2.VariableName));
         }

         return variableInfoList;
      }

      /// <summary>
      /// Serializes with no XML declaration and no indentation. The empty prefix mapping stops
      /// XmlSerializer from adding the xsi and xsd namespace attributes.
      /// </summary>
      public string ToXMLSpecial()
      {
         // Create an instance of the XmlSerializer 
         var xmlSerializer = Serializer.GetXmlSerializer(GetType(), null);

         XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
         xmlWriterSettings.OmitXmlDeclaration = true;
         xmlWriterSettings.Encoding = Encoding.UTF8;
         xmlWriterSettings.Indent = false;

         XmlSerializerNamespaces nameSpaces = new XmlSerializerNamespaces();
         nameSpaces.Add("", "");

         var xml = string.Empty;

         // Serialize the instance to a string and write it to a StringWriter.
         lock (xmlSerializer)
         {
            using (StringWriter stringWriter = new StringWriter())
            {
               using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
               {
                  // Hide mode is turned on only for this writer's serialization, so
                  // EncryptedString values are hidden in this output but not in ToXML.
                  EncryptedString.SetHideValue(true, xmlWriter);

                  // Serialize the object and write it to the stringWriter.
                  xmlSerializer.Serialize(xmlWriter, this, nameSpaces);

                  EncryptedString.SetHideValue(false, xmlWriter);

                  xml = stringWriter.ToString();
               }
            }
         }

         return xml;
      }

      /// <summary>
      /// The file GUID is replaced first, and then every action in the tree gets a new one. Log
      /// fields pick up the new GUID through their lambdas.
      /// </summary>
      public void GenerateNewGUIDs()
      {
         GUID = Guid.NewGuid();

         GenerateNewGUIDs(Actions);
      }
      #endregion



      #region Static Methods
      /// <summary>
      /// Each action gets its new GUID before its children are visited, so the children's
      /// ParentGUID can point at it. An Integration passes that GUID to its child group, which then
      /// passes the group's own new GUID to each child. A response action is checked only when the
      /// action is also an Integration.
      /// </summary>
      public static void GenerateNewGUIDs(IntegrationAction action)
      {
         action.GUID = Guid.NewGuid();

         if (action is Integration)
         {
            (action as Integration).Actions.ParentGUID = action.GUID;

            GenerateNewGUIDs((action as Integration).Actions);

            if (action is WebRequestIntegration)
            {
               var responseAction = (action as WebRequestIntegration).ResponseAction;
               if (responseAction != null)
               {
                  responseAction.ParentGUID = action.GUID;
                  GenerateNewGUIDs(responseAction);
               }
            }
         }
         else if (action is ActionGroup)
         {
            foreach (var childAction in (action as ActionGroup))
            {
               childAction.ParentGUID = action.GUID;
               GenerateNewGUIDs(childAction);
            }
         }
      }
      #endregion



      #region Helper Methods
      /// <summary>
      /// The input is hashed as UTF-8 and the BitConverter dashes are removed. For example, "abc"
      /// gives 900150983CD24FB0D6963F7D28E17F72.
      /// </summary>
      public string GetChecksum(string xml)
      {
         string retValue = string.Empty;

         using (var mD5 = MD5.Create())
         {
            retValue = BitConverter.ToString(mD5.ComputeHash(Encoding.UTF8.GetBytes(xml))).Replace("-", string.Empty);
         }

         return retValue;
      }

      /// <summary>
      /// A failure comes back as the exception message in place of a printer name, so resolving
      /// this variable does not throw from here.
      /// </summary>
      private string GetDefaultPrinterName()
      {
         try
         {
            return PrinterHelper.GetDefaultPrinterName();
         }
         catch (Exception E)
         {
            return E.Message;
         }
      }

      private string GetDefaultPrinterModel()
      {
         try
         {
            return PrinterHelper.GetDefaultPrinterModel();
         }
         catch (Exception E)
         {
            return E.Message;
         }
      }

      private string GetDefaultPrinterPort()
      {
         try
         {
            return PrinterHelper.GetDefaultPrinterPort();
         }
         catch (Exception E)
         {
            return E.Message;
         }
      }
      #endregion



      #region Auto Implemented Properties

      /// <summary>
      /// The values set here match the DefaultValue attributes, so a new file serializes without
      /// those attributes. Actions and Metadata are created so that InitializeObjectFields and the
      /// ShouldSerialize methods never see null.
      /// </summary>
      public void InitializeProperties_IntegrationFile()
      {
         Name = string.Empty;
         Description = string.Empty;
         SourcePath = string.Empty;
         MessagingEnabled = false;

         this.Actions = new ActionGroup();
         this.Metadata = new IntegrationFileMetadata();

         this.Version = 1;
      }

      [XmlAttribute]
      [DefaultValue("")]
      public string Name
      {
         get;
         set;
      }

      [XmlElement]
      [DefaultValue("")]
      public string Description
      {
         get;
         set;
      }

      [DefaultValue(1)]
      [XmlAttribute]
      public int Version
      {
         get;
         set;
      }

      /// <summary>
      /// The GUID has no DefaultValue, so it is always written, under the attribute name ID.
      /// </summary>
      [XmlAttribute("ID")]
      public Guid GUID
      {
         get;
         set;
      }

      [DefaultValue(false)]
      [XmlAttribute]
      public bool MessagingEnabled
      {
         get;
         set;
      }

      [XmlAttribute]
      [DefaultValue(DeployMethod.Replace)]
      public DeployMethod DeployMethod
      {
         get;
         set;
      }

      [DefaultValue(false)]
      [XmlAttribute]
      public bool IsInteractive
      {
         get;
         set;
      }

      [XmlElement("ActionGroup")]
      public ActionGroup Actions
      {
         get;
         set;
      }

      [XmlElement]
      public IntegrationFileMetadata Metadata
      {
         get;
         set;
      }

      [XmlElement]
      public string SourcePath
      {
         get;
         set;
      }
      #endregion



      #region Serialization
      /// <summary>
      /// A null or empty string is rejected. When the XML has an ActionGroup element, the
      /// deserializer assigns a new group and the log fields set by the constructor are lost, so
      /// they are attached again here. A missing Metadata or ActionGroup element leaves the
      /// constructor's empty objects in place.
      /// </summary>
      public static IntegrationFile FromXML(string xml)
      {
         if (string.IsNullOrEmpty(xml) == true)
         {
            throw new ArgumentException("The xml string must not be empty or null.");
         }

         IntegrationFile integrationFile = Serializer.FromString<IntegrationFile>(xml);
         integrationFile.Metadata.PropertiesDictionary.VariableTagName = "Properties";
         integrationFile.InitializeObjectFields();

         return integrationFile;
      }

      /// <summary>
      /// The tag name is set before every save, so the properties dictionary is always written
      /// under Properties.
      /// </summary>
      public virtual string ToXML()
      {
         Metadata.PropertiesDictionary.VariableTagName = "Properties";

         return Serializer.ToString(this);
      }

      /// <summary>
      /// XmlSerializer calls this to decide whether to write Metadata; an empty properties
      /// dictionary leaves the element out.
      /// </summary>
      public bool ShouldSerializeMetadata()
      {
         return Metadata.PropertiesDictionary.Count >= 1;
      }

      /// <summary>
      /// An empty root group is not written. On load, the constructor's empty group stays in its
      /// place.
      /// </summary>
      public bool ShouldSerializeActions()
      {
         return Actions.Count >= 1;
      }

      #endregion  
   }
}
