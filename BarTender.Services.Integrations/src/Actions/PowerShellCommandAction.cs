/*
 * Describes an action that runs a shell command taken from a data target, serialized to XML under
 * a PowerShellCommandAction root. The constructor sets each property to the value named in its
 * DefaultValue attribute. This matters because XmlSerializer writes no attribute for a value equal
 * to its default and sets nothing when the attribute is absent.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using BarTender.Services.Integrations.Properties;

using Seagull.Framework.Extensions;
using Seagull.Framework.Serialization;
using Seagull.Framework.Utilities;

namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// PowerShellCommandAction
    /// </summary>
    [Serializable]
    [XmlRoot("PowerShellCommandAction")]
    public class PowerShellCommandAction : IntegrationAction
    {
        public PowerShellCommandAction()
        {
            InitializeProperties_PowerShellCommandAction();
        }

        public void InitializeProperties_PowerShellCommandAction()
        {
            this.Command = new DataTarget();
            this.Asynchronous = false;
            // This must stay true to match DefaultValue(true). A saved action with logging on has
            // no LogCommandOutput attribute, and reading it back relies on this line to restore
            // true rather than the bool default of false.
            this.LogCommandOutput = true;
            this.ExecuteTimeout = 300000;
            this.Name = Resources.DefaultValue_PowerShellCommandAction_Name;
            this.TypeName = MakeActionTypeName(Name);
            this.CommandOutputVariable = "ShellCommandOutput";
            this.CommandErrorVariable = "ShellCommandErrors";
            this.CommandExceptionVariable = "ShellCommandExceptions";
        }

        [XmlElement]
        public DataTarget Command { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool Asynchronous { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool LogCommandOutput { get; set; }

        [XmlAttribute]
        [DefaultValue(300000)]
        public int ExecuteTimeout { get; set; }
        
        [DefaultValue("ShellCommandOutput")]
        [XmlAttribute]
        public string CommandOutputVariable { get; set; }
        
        [XmlAttribute]
        [DefaultValue("ShellCommandErrors")]
        public string CommandErrorVariable { get; set; }

        [XmlAttribute]
        [DefaultValue("ShellCommandExceptions")]
        public string CommandExceptionVariable { get; set; }
    }
}
