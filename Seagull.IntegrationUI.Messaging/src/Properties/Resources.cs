/*
 * Exposes each localized text of this assembly as a static read-only string property, looked up by
 * key through one ResourceManager created on first use. Every string property calls GetString on
 * that shared manager and passes the shared Culture value. Culture stays null until a caller sets
 * it, so lookups follow the thread's current UI culture by default. No string is cached here, so a
 * later change of Culture changes what the next read returns. Callers such as
 * MessageDetailsViewModel format or display the returned text themselves.
 */
namespace Seagull.IntegrationUI.Messaging.Properties {
    /// <summary>
    /// DebuggerNonUserCode marks these members as non-user code, so with Just My Code enabled the
    /// debugger steps over the lookups instead of stopping in each getter.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class Resources {
        
        /// <summary>
        /// Holds the one shared ResourceManager; it is null until the ResourceManager getter first
        /// runs, and after that every string property reads through this same instance.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// The culture passed to every GetString call; when it is null, ResourceManager uses the
        /// current thread's CurrentUICulture, so one assignment to Culture changes the language of
        /// all later lookups in the process.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The internal constructor keeps code outside this assembly from creating instances; all
        /// members are static, so an instance would carry no state anyway.
        /// </summary>
        internal Resources() {
        }
        
        /// <summary>
        /// The Advanced browsable state hides this property from default IntelliSense lists in
        /// editors that honor the attribute; it stays public and callable.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // ReferenceEquals compares references directly, so the null test cannot be altered
                // by any operator overload.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resources name (namespace plus file
                    // name); if either is renamed without this string, the first GetString call
                    // throws MissingManifestResourceException instead of returning text.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Seagull.IntegrationUI.Messaging.Properties.Resources", typeof(Resources).Assembly);
                    // The manager is fully built in a local before it is stored, so the field only
                    // ever changes from null to a constructed instance.
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                // The value is not checked; assigning null restores the default of following
                // CurrentUICulture, and a culture with no satellite resources makes lookups fall
                // back through its parent cultures to the neutral resources.
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Each string property does a fresh GetString call on every read and stores nothing, so a
        /// Culture change takes effect on the next read; a key found in no resource set along the
        /// fallback chain yields null rather than an exception.
        /// </summary>
        public static string Cancel {
            get {
                // The key literal decides the lookup, not the property name; the two match here,
                // and the literal must also match the entry name in the resource file.
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Control_ prefix only groups keys by name; lookup matches the whole key string, so
        /// the prefix carries no meaning to ResourceManager.
        /// </summary>
        public static string Control_Integrations {
            get {
                return ResourceManager.GetString("Control_Integrations", resourceCulture);
            }
        }
        
        public static string Control_NoIntegrationsDeployed {
            get {
                return ResourceManager.GetString("Control_NoIntegrationsDeployed", resourceCulture);
            }
        }
        
        public static string Control_Playback {
            get {
                return ResourceManager.GetString("Control_Playback", resourceCulture);
            }
        }
        
        public static string Control_PlaybackActionEvent {
            get {
                return ResourceManager.GetString("Control_PlaybackActionEvent", resourceCulture);
            }
        }
        
        public static string Control_PlaybackIntegrationEvent {
            get {
                return ResourceManager.GetString("Control_PlaybackIntegrationEvent", resourceCulture);
            }
        }
        
        public static string Control_SearchMessage {
            get {
                return ResourceManager.GetString("Control_SearchMessage", resourceCulture);
            }
        }
        
        public static string Control_ViewMessageDetails {
            get {
                return ResourceManager.GetString("Control_ViewMessageDetails", resourceCulture);
            }
        }
        
        public static string CopyToClipboard {
            get {
                return ResourceManager.GetString("CopyToClipboard", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteMessageRecordsOlderThan and DeleteMessages_Days are independent keys; this class
        /// returns their raw text, and any joining with a day count is done by the caller.
        /// </summary>
        public static string DeleteMessageRecordsOlderThan {
            get {
                return ResourceManager.GetString("DeleteMessageRecordsOlderThan", resourceCulture);
            }
        }
        
        public static string DeleteMessages_Days {
            get {
                return ResourceManager.GetString("DeleteMessages_Days", resourceCulture);
            }
        }
        
        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Field_ keys and the FieldName_ keys further down are separate entries, for example
        /// Field_ActionName and FieldName_ActionName, so editing the text of one leaves the other
        /// unchanged.
        /// </summary>
        public static string Field_ActionName {
            get {
                return ResourceManager.GetString("Field_ActionName", resourceCulture);
            }
        }
        
        public static string Field_Details {
            get {
                return ResourceManager.GetString("Field_Details", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key spells NameID while MessageDetailsViewModel names its property
        /// IntegrationFileIDName; searching for one spelling will not find the other.
        /// </summary>
        public static string Field_IntegrationFileNameID {
            get {
                return ResourceManager.GetString("Field_IntegrationFileNameID", resourceCulture);
            }
        }
        
        public static string Field_IntegrationName {
            get {
                return ResourceManager.GetString("Field_IntegrationName", resourceCulture);
            }
        }
        
        public static string Field_MachineName {
            get {
                return ResourceManager.GetString("Field_MachineName", resourceCulture);
            }
        }
        
        public static string Field_MessageType {
            get {
                return ResourceManager.GetString("Field_MessageType", resourceCulture);
            }
        }
        
        /// <summary>
        /// Field_Timestamp and Field_TimestampUTC are two distinct keys; MessageDetailsViewModel
        /// builds its Timestamp and TimestampUTC values from one tick count with the F and U
        /// patterns, and neither label lookup depends on the other.
        /// </summary>
        public static string Field_Timestamp {
            get {
                return ResourceManager.GetString("Field_Timestamp", resourceCulture);
            }
        }
        
        public static string Field_TimestampUTC {
            get {
                return ResourceManager.GetString("Field_TimestampUTC", resourceCulture);
            }
        }
        
        public static string Field_UserName {
            get {
                return ResourceManager.GetString("Field_UserName", resourceCulture);
            }
        }
        
        public static string Field_Value {
            get {
                return ResourceManager.GetString("Field_Value", resourceCulture);
            }
        }
        
        public static string Field_Variable {
            get {
                return ResourceManager.GetString("Field_Variable", resourceCulture);
            }
        }
        
        /// <summary>
        /// The FieldName_ family is looked up the same way as every other key; the suffix after the
        /// prefix must match the resource entry exactly.
        /// </summary>
        public static string FieldName_ActionGUID {
            get {
                return ResourceManager.GetString("FieldName_ActionGUID", resourceCulture);
            }
        }
        
        public static string FieldName_ActionName {
            get {
                return ResourceManager.GetString("FieldName_ActionName", resourceCulture);
            }
        }
        
        public static string FieldName_ConnectionGUID {
            get {
                return ResourceManager.GetString("FieldName_ConnectionGUID", resourceCulture);
            }
        }
        
        public static string FieldName_EventGUID {
            get {
                return ResourceManager.GetString("FieldName_EventGUID", resourceCulture);
            }
        }
        
        public static string FieldName_IntegrationFileGUID {
            get {
                return ResourceManager.GetString("FieldName_IntegrationFileGUID", resourceCulture);
            }
        }
        
        public static string FieldName_IntegrationGUID {
            get {
                return ResourceManager.GetString("FieldName_IntegrationGUID", resourceCulture);
            }
        }
        
        public static string FieldName_IntegrationName {
            get {
                return ResourceManager.GetString("FieldName_IntegrationName", resourceCulture);
            }
        }
        
        public static string FieldName_Message {
            get {
                return ResourceManager.GetString("FieldName_Message", resourceCulture);
            }
        }
        
        public static string FieldName_MessageTimestamp {
            get {
                return ResourceManager.GetString("FieldName_MessageTimestamp", resourceCulture);
            }
        }
        
        /// <summary>
        /// FieldName_MessageTimestampTicks and FieldName_MessageTimestamp are separate keys even
        /// though they share a prefix, so each needs its own entry in the resource file.
        /// </summary>
        public static string FieldName_MessageTimestampTicks {
            get {
                return ResourceManager.GetString("FieldName_MessageTimestampTicks", resourceCulture);
            }
        }
        
        public static string FieldName_MessageType {
            get {
                return ResourceManager.GetString("FieldName_MessageType", resourceCulture);
            }
        }
        
        public static string FieldName_ParentGUID {
            get {
                return ResourceManager.GetString("FieldName_ParentGUID", resourceCulture);
            }
        }
        
        public static string FieldName_ServiceInstanceName {
            get {
                return ResourceManager.GetString("FieldName_ServiceInstanceName", resourceCulture);
            }
        }
        
        public static string FieldName_ServiceSource {
            get {
                return ResourceManager.GetString("FieldName_ServiceSource", resourceCulture);
            }
        }
        
        public static string FieldName_Severity {
            get {
                return ResourceManager.GetString("FieldName_Severity", resourceCulture);
            }
        }
        
        public static string FieldName_Source {
            get {
                return ResourceManager.GetString("FieldName_Source", resourceCulture);
            }
        }
        
        public static string FieldName_Time {
            get {
                return ResourceManager.GetString("FieldName_Time", resourceCulture);
            }
        }
        
        public static string FieldName_User {
            get {
                return ResourceManager.GetString("FieldName_User", resourceCulture);
            }
        }
        
        /// <summary>
        /// Grid_NoRecordsMessage is a plain lookup like the rest; any decision about when an empty
        /// grid shows it belongs to the caller.
        /// </summary>
        public static string Grid_NoRecordsMessage {
            get {
                return ResourceManager.GetString("Grid_NoRecordsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// The IntegrationMessage_ keys cover five severities (Error, Event, Information, Trace,
        /// Warning), each with EmptyCount, SingleCount and MultiCount variants, fifteen properties
        /// in all; this class never chooses among them, so picking a variant is left to the caller.
        /// </summary>
        public static string IntegrationMessage_ErrorEmptyCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_ErrorEmptyCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_ErrorMultiCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_ErrorMultiCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_ErrorSingleCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_ErrorSingleCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_EventEmptyCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_EventEmptyCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_EventMultiCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_EventMultiCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_EventSingleCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_EventSingleCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_InformationEmptyCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_InformationEmptyCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_InformationMultiCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_InformationMultiCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_InformationSingleCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_InformationSingleCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_TraceEmptyCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_TraceEmptyCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_TraceMultiCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_TraceMultiCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_TraceSingleCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_TraceSingleCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_WarningEmptyCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_WarningEmptyCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_WarningMultiCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_WarningMultiCount", resourceCulture);
            }
        }
        
        public static string IntegrationMessage_WarningSingleCount {
            get {
                return ResourceManager.GetString("IntegrationMessage_WarningSingleCount", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Menu_ keys give text only; the commands the menu items run are defined elsewhere and
        /// are not tied to these lookups.
        /// </summary>
        public static string Menu_ClearMessages {
            get {
                return ResourceManager.GetString("Menu_ClearMessages", resourceCulture);
            }
        }
        
        public static string Menu_CopyMessageText {
            get {
                return ResourceManager.GetString("Menu_CopyMessageText", resourceCulture);
            }
        }
        
        public static string Menu_ViewMessageHistoryInWindow {
            get {
                return ResourceManager.GetString("Menu_ViewMessageHistoryInWindow", resourceCulture);
            }
        }
        
        public static string Menu_ViewOutputMessagesInWindow {
            get {
                return ResourceManager.GetString("Menu_ViewOutputMessagesInWindow", resourceCulture);
            }
        }
        
        /// <summary>
        /// Message, MessageHeader, MessageOptions and Messages differ only by suffix; because keys
        /// are plain strings, a typo in a literal compiles fine and returns null at run time.
        /// </summary>
        public static string Message {
            get {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }
        
        /// <summary>
        /// Message_ClearDatabaseError is returned as raw text; any placeholders in it are filled in
        /// by whatever code formats it.
        /// </summary>
        public static string Message_ClearDatabaseError {
            get {
                return ResourceManager.GetString("Message_ClearDatabaseError", resourceCulture);
            }
        }
        
        public static string MessageHeader {
            get {
                return ResourceManager.GetString("MessageHeader", resourceCulture);
            }
        }
        
        public static string MessageOptions {
            get {
                return ResourceManager.GetString("MessageOptions", resourceCulture);
            }
        }
        
        public static string Messages {
            get {
                return ResourceManager.GetString("Messages", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Messages_Menu_ keys sit beside the Menu_ keys but form their own group; changing one
        /// group's text does not touch the other.
        /// </summary>
        public static string Messages_Menu_ExportToXml {
            get {
                return ResourceManager.GetString("Messages_Menu_ExportToXml", resourceCulture);
            }
        }
        
        public static string Messages_Menu_Options {
            get {
                return ResourceManager.GetString("Messages_Menu_Options", resourceCulture);
            }
        }
        
        public static string Messages_OptionsTooltip {
            get {
                return ResourceManager.GetString("Messages_OptionsTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        /// The MessagesFileDialog_ keys hold the filter description and the open and save failure
        /// texts as three separate entries, each looked up on its own.
        /// </summary>
        public static string MessagesFileDialog_FilterDescription {
            get {
                return ResourceManager.GetString("MessagesFileDialog_FilterDescription", resourceCulture);
            }
        }
        
        public static string MessagesFileDialog_UnableToOpen {
            get {
                return ResourceManager.GetString("MessagesFileDialog_UnableToOpen", resourceCulture);
            }
        }
        
        public static string MessagesFileDialog_UnableToSave {
            get {
                return ResourceManager.GetString("MessagesFileDialog_UnableToSave", resourceCulture);
            }
        }
        
        /// <summary>
        /// MessageWatcher_MonitoringFailed and MessageWatcher_StartFailed are distinct keys, so
        /// each needs its own entry.
        /// </summary>
        public static string MessageWatcher_MonitoringFailed {
            get {
                return ResourceManager.GetString("MessageWatcher_MonitoringFailed", resourceCulture);
            }
        }
        
        public static string MessageWatcher_StartFailed {
            get {
                return ResourceManager.GetString("MessageWatcher_StartFailed", resourceCulture);
            }
        }
        
        /// <summary>
        /// MessageDetailsViewModel appends this text as the Key of a VariableItem when parsing the
        /// action state or walking its variables throws; any variables added before the failure
        /// stay in the list ahead of that item.
        /// </summary>
        public static string Msg_ErrorSerializingVariablesKey {
            get {
                return ResourceManager.GetString("Msg_ErrorSerializingVariablesKey", resourceCulture);
            }
        }
        
        /// <summary>
        /// MessageDetailsViewModel passes this text to string.Format with the exception's flattened
        /// message as argument 0, so its placeholders may refer only to index 0; a {1} in the text
        /// would make string.Format throw FormatException.
        /// </summary>
        public static string Msg_ErrorSerializingVariablesValue {
            get {
                return ResourceManager.GetString("Msg_ErrorSerializingVariablesValue", resourceCulture);
            }
        }
        
        /// <summary>
        /// The property name OK matches the key exactly, casing included; ResourceManager matches
        /// keys case-sensitively unless its IgnoreCase is set, so "Ok" would not be found.
        /// </summary>
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        /// <summary>
        /// Six Show keys follow: one for each of the five severities plus ShowLatestMessages, each
        /// looked up independently.
        /// </summary>
        public static string ShowErrorMessages {
            get {
                return ResourceManager.GetString("ShowErrorMessages", resourceCulture);
            }
        }
        
        public static string ShowEventMessages {
            get {
                return ResourceManager.GetString("ShowEventMessages", resourceCulture);
            }
        }
        
        public static string ShowInformationMessages {
            get {
                return ResourceManager.GetString("ShowInformationMessages", resourceCulture);
            }
        }
        
        public static string ShowLatestMessages {
            get {
                return ResourceManager.GetString("ShowLatestMessages", resourceCulture);
            }
        }
        
        public static string ShowTraceMessages {
            get {
                return ResourceManager.GetString("ShowTraceMessages", resourceCulture);
            }
        }
        
        public static string ShowWarningMessages {
            get {
                return ResourceManager.GetString("ShowWarningMessages", resourceCulture);
            }
        }
        
        /// <summary>
        /// MessageDetailsViewModel.ShowDialog assigns this text to DisplayName before opening the
        /// window, so it becomes that dialog's title.
        /// </summary>
        public static string Title_MessageDetails {
            get {
                return ResourceManager.GetString("Title_MessageDetails", resourceCulture);
            }
        }
        
        public static string Title_MessageHistory {
            get {
                return ResourceManager.GetString("Title_MessageHistory", resourceCulture);
            }
        }
        
        public static string Title_OutputMessages {
            get {
                return ResourceManager.GetString("Title_OutputMessages", resourceCulture);
            }
        }
        
        /// <summary>
        /// Tooltip_ShowMessageDetails is a separate key from Control_ViewMessageDetails and
        /// Title_MessageDetails, so each of the three texts is edited on its own.
        /// </summary>
        public static string Tooltip_ShowMessageDetails {
            get {
                return ResourceManager.GetString("Tooltip_ShowMessageDetails", resourceCulture);
            }
        }
        
        public static string ToXML {
            get {
                return ResourceManager.GetString("ToXML", resourceCulture);
            }
        }
        
        /// <summary>
        /// Only the label text comes from here; the wrap on/off state is kept separately in
        /// Settings.MessageDetails_WrapText by MessageDetailsViewModel.
        /// </summary>
        public static string WrapMessageText {
            get {
                return ResourceManager.GetString("WrapMessageText", resourceCulture);
            }
        }
    }
}
