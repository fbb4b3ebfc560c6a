namespace BarTender.Services.Integrations.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BarTender.Services.Integrations.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string Action_TypeName_Template {
            get {
                return ResourceManager.GetString("Action_TypeName_Template", resourceCulture);
            }
        }
        
        internal static string DefaultValue_ActionGroupAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_ActionGroupAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_BTXMLAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_BTXMLAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_CommandLinePrintAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_CommandLinePrintAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_CopyFileAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_CopyFileAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_CreateFolderAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_CreateFolderAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_DatabaseIntegration_Name {
            get {
                return ResourceManager.GetString("DefaultValue_DatabaseIntegration_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_DelayAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_DelayAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_DeleteFileAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_DeleteFileAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_DeploymentAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_DeploymentAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_DeploymentIntegration_Name {
            get {
                return ResourceManager.GetString("DefaultValue_DeploymentIntegration_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_EmailTriggerIntegration_Name {
            get {
                return ResourceManager.GetString("DefaultValue_EmailTriggerIntegration_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_FileTriggerIntegration_Name {
            get {
                return ResourceManager.GetString("DefaultValue_FileTriggerIntegration_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_ForEachDatabaseRecordAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_ForEachDatabaseRecordAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_IntegrationScriptAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_IntegrationScriptAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_LoadFileToVariablesAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_LoadFileToVariablesAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_MessageQueueIntegration_Name {
            get {
                return ResourceManager.GetString("DefaultValue_MessageQueueIntegration_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_MoveFileAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_MoveFileAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_PowerShellCommandAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_PowerShellCommandAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_PrintAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_PrintAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_PrintBatchAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_PrintBatchAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_ReadDatabaseDataAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_ReadDatabaseDataAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_ReadSerialPortAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_ReadSerialPortAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_ReadSocketDataAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_ReadSocketDataAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_RenameFileAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_RenameFileAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_SaveFileAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_SaveFileAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_ScheduledEventIntegration_Name {
            get {
                return ResourceManager.GetString("DefaultValue_ScheduledEventIntegration_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_ScriptAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_ScriptAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_SearchAndReplaceAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_SearchAndReplaceAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_SendEmailAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_SendEmailAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_SendMessageQueueAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_SendMessageQueueAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_SendSocketDataAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_SendSocketDataAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_SendWebRequestAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_SendWebRequestAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_SerialPortIntegration_Name {
            get {
                return ResourceManager.GetString("DefaultValue_SerialPortIntegration_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_SetVariableAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_SetVariableAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_ShellCommandAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_ShellCommandAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_SocketIntegration_Name {
            get {
                return ResourceManager.GetString("DefaultValue_SocketIntegration_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_TransformTextToRecordSetAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_TransformTextToRecordSetAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_WaitForFileAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_WaitForFileAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_WebRequestIntegration_Name {
            get {
                return ResourceManager.GetString("DefaultValue_WebRequestIntegration_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_WriteMessageAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_WriteMessageAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_WriteSerialPortAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_WriteSerialPortAction_Name", resourceCulture);
            }
        }
        
        internal static string DefaultValue_XSLStyleSheetAction_Name {
            get {
                return ResourceManager.GetString("DefaultValue_XSLStyleSheetAction_Name", resourceCulture);
            }
        }
        
        internal static string Integration_TypeName_Template {
            get {
                return ResourceManager.GetString("Integration_TypeName_Template", resourceCulture);
            }
        }
        
        internal static string Msg_ActionTypeNotFound {
            get {
                return ResourceManager.GetString("Msg_ActionTypeNotFound", resourceCulture);
            }
        }
        
        internal static string Msg_TextEncoding_Unsupported_CodePage {
            get {
                return ResourceManager.GetString("Msg_TextEncoding_Unsupported_CodePage", resourceCulture);
            }
        }
    }
}
