/*
 * Runs user-supplied .NET script code as an integration action. OnRun expands the script text with
 * the action's variables and builds a ScriptRunner with the extra namespaces and references. It
 * then invokes the script's Main method through a cancellable wrapper, passing a RunScriptContext.
 * Output variables the script sets are copied into both the response result and the context
 * variables, so later steps can read them. Compilation, invocation and other failures are
 * rewrapped as ApplicationException with a message naming the action, while cancellation passes
 * through unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Seagull.Framework.Extensions;
using Seagull.Framework.IO;
using Seagull.Framework.Net.Mail;
using Seagull.Framework.Reflection;
using Seagull.Framework.Text;
using Seagull.Framework.Threading;
using Seagull.Integrations.Properties;
using Seagull.Scripting;
using Seagull.Services.Contracts;
using Seagull.Framework.Encryption;

namespace Seagull.Integrations.Actions {
    [Serializable]
    [XmlRoot("ScriptAction")]
    public class ScriptAction : IntegrationAction {

        #region Constants

        /// <summary>
        /// Name of the entry method the runner invokes; it also appears in the error messages.
        /// </summary>
        private const String RunMethodName = "Main";
        #endregion

        /// <summary>
        /// Sets the defaults: an empty script, VB, empty namespace and reference lists, and a
        /// resource-supplied name from which TypeName is derived. The constructor calls it.
        /// </summary>
        public void InitializeProperties_ScriptAction() {
            this.Script = new DataTarget();
            this.Type = DotNetScriptType.VB;
            this.AdditionalNamespaces = new List<String>();
            this.AdditionalReferenceAssemblies = new List<String>();
            this.Name = Resources.DefaultValue_ScriptAction_Name;
            this.TypeName = MakeActionTypeName(this.Name);
        }

        [XmlElement]
        public DataTarget Script {
            get;
            set;
        }

        [DefaultValue(DotNetScriptType.VB)]
        [XmlAttribute]
        public DotNetScriptType Type {
            get;
            set;
        }

        [XmlArray("Namespaces")]
        [XmlArrayItem("Namespace")]
        public List<String> AdditionalNamespaces {
            get;
            set;
        }

        [XmlArray("ReferenceAssemblies")]
        [XmlArrayItem("ReferenceAssembly")]
        public List<String> AdditionalReferenceAssemblies {
            get;
            set;
        }

        public ScriptAction() {
            InitializeProperties_ScriptAction();
        }

        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties) {
            ThrowIfCanceled();
            // The settings to run come from actionProperties rather than from this instance.
            ScriptAction properties = actionProperties as ScriptAction;
            // The script text is resolved against the current variables before the runner is
            // built. Because this happens outside the try, an empty result raises
            // InvalidIntegrationActionException directly instead of one of the wrapped errors
            // below.
            ScriptRunner runner = CreateScriptRunner(properties.Type, (string)properties.Script.ToStringValue(actionContext.Variables, CancelToken), properties.AdditionalNamespaces, properties.AdditionalReferenceAssemblies, properties.DisplayName);
            Action script = null;
            try {
                IRunScriptContext runScriptContext = new RunScriptContext(this, actionContext);
                script = () => runner.Run(RunMethodName, null, runScriptContext);
                // Output variables are copied only after this call returns normally.
                CancellableAction.Run(script, null, CancelToken, -1, 2000);
                // Each output variable overwrites any same-named entry in both the result
                // properties and the shared variables.
                foreach (String variableName in runScriptContext.OutputVariables.Keys) {
                    Object variableValue = runScriptContext.OutputVariables[variableName];
                    actionContext.Response.Result.Properties[variableName] = variableValue;
                    actionContext.Variables[variableName] = variableValue;
                }
            }
            catch (CodeCompilerException ex) {
                // Compiler messages are indented and the generated source is listed with line
                // numbers, so reported error positions can be matched to the code.
                String message = String.Format(Resources.Msg_ScriptAction_CompilationError, properties.DisplayName, FormatCompilationErrorMessage(ex.Message), FormatScriptSourceCode(ex.SourceCode));
                throw new ApplicationException(message);
            }
            catch (TargetParameterCountException ex) {
                String message = String.Format(Resources.Msg_ScriptAction_WrongParameterCount, properties.DisplayName, RunMethodName, ex.FlattenMessage());
                throw new ApplicationException(message);
            }
            catch (TargetInvocationException ex) {
                String message = String.Format(Resources.Msg_ScriptAction_RunMethodException, properties.DisplayName, RunMethodName, ex.FlattenMessage());
                throw new ApplicationException(message);
            }
            catch (CodeEngineException ex) {
                String message = String.Format(Resources.Msg_ScriptAction_CannotInvokeRunMethod, properties.DisplayName, RunMethodName, ex.FlattenMessage());
                throw new ApplicationException(message);
            }
            catch (OperationCanceledException) {
                // Rethrown as is; without this clause the general catch below would turn
                // cancellation into an ApplicationException.
                throw;
            }
            catch (Exception ex) {
                throw new ApplicationException(String.Format(Resources.Msg_ScriptAction_GenericFailure, properties.DisplayName, ex.FlattenMessage()));
            }

            // On success the base class completes the run with the updated context.
            return base.OnRun(actionContext, actionProperties);
        }

        protected override void OnValidate() {
            base.OnValidate();
            try {
                // Any exception from validation is replaced by one "no script code" error that
                // names this action.
                DataTarget.Validate(Script);
            }
            catch {
                throw new InvalidIntegrationActionException(Resources.Msg_ScriptAction_Invalid_NoScriptCode, this.DisplayName);
            }
        }

        /// <summary>
        /// Exposes the protected base WriteMessage inside the assembly, so other classes here can
        /// log through this action.
        /// </summary>
        internal void WriteMessage(ActionContext actionContext, ActionMessageLevel messageLevel, string message, params object[] args) {
            base.WriteMessage(actionContext, messageLevel, message, args);
        }

        #region Support Method

        /// <summary>
        /// Sets the method code first, so a null or empty script fails before any namespace or
        /// reference is added. Each namespace is then added as a using statement and each assembly
        /// as a reference.
        /// </summary>
        private ScriptRunner CreateScriptRunner(DotNetScriptType type, String methodCode, List<String> additionalNamespaces, List<String> additionalReferenceAssemblies, String displayName) {
            ScriptRunner runner = new ScriptRunner(type);
            runner.MethodCode = methodCode;
            if (String.IsNullOrEmpty(runner.MethodCode)) {
                throw new InvalidIntegrationActionException(Resources.Msg_ScriptAction_Invalid_NoScriptCode, displayName);
            }
            foreach (String @namespace in additionalNamespaces) {
                runner.AddUsingStatement(@namespace);
            }
            foreach (String referenceAssembly in additionalReferenceAssemblies) {
                runner.AddReferenceAssembly(referenceAssembly);
            }
            return runner;
        }

        /// <summary>
        /// Splits on CR and LF and drops empty entries, so blank lines vanish and CRLF adds no
        /// empty line. Each remaining line gets six spaces of indent and its own line ending; for
        /// example, "a\r\n\r\nb" becomes two indented lines, "a" and "b".
        /// </summary>
        private String FormatCompilationErrorMessage(String errorMessage) {
            String[] messages = errorMessage.Split(new Char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder builder = new StringBuilder();
            for (Int32 i = 0; i < messages.Length; i++) {
                builder.Append("      ").AppendLine(messages[i]);
            }
            return builder.ToString();
        }

        private String FormatScriptSourceCode(String sourceCode) {
            String[] lines = sourceCode.Split(new String[] { "\r\n" }, StringSplitOptions.None);
            StringBuilder builder = new StringBuilder();
            for (Int32 i = 0; i < lines.Length; i++) {
                builder.AppendFormat("{0,3}{1}", i + 1, "    ").AppendLine(lines[i]);
            }
            return builder.ToString();
        }
        #endregion
    }
}
