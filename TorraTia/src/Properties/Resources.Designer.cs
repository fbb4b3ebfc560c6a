namespace TorraTia.Properties {
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TorraTia.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AccessDriverNotFoundMessage {
            get {
                return ResourceManager.GetString("AccessDriverNotFoundMessage", resourceCulture);
            }
        }
        
        public static string AccessDriverNotFoundPage_Title {
            get {
                return ResourceManager.GetString("AccessDriverNotFoundPage_Title", resourceCulture);
            }
        }
        
        public static string AccessPage_Title {
            get {
                return ResourceManager.GetString("AccessPage_Title", resourceCulture);
            }
        }
        
        public static string AddAllButtonText {
            get {
                return ResourceManager.GetString("AddAllButtonText", resourceCulture);
            }
        }
        
        public static string AddButtonText {
            get {
                return ResourceManager.GetString("AddButtonText", resourceCulture);
            }
        }
        
        public static string AddNewRecordSetText {
            get {
                return ResourceManager.GetString("AddNewRecordSetText", resourceCulture);
            }
        }
        
        public static string AdvancedButtonText {
            get {
                return ResourceManager.GetString("AdvancedButtonText", resourceCulture);
            }
        }
        
        public static string AliasColumnHeader {
            get {
                return ResourceManager.GetString("AliasColumnHeader", resourceCulture);
            }
        }
        
        public static string AliasErrorMessage {
            get {
                return ResourceManager.GetString("AliasErrorMessage", resourceCulture);
            }
        }
        
        public static string AliasInUseError {
            get {
                return ResourceManager.GetString("AliasInUseError", resourceCulture);
            }
        }
        
        public static string AliasOptionLabelText {
            get {
                return ResourceManager.GetString("AliasOptionLabelText", resourceCulture);
            }
        }
        
        public static string AllowDuplicatesLabel {
            get {
                return ResourceManager.GetString("AllowDuplicatesLabel", resourceCulture);
            }
        }
        
        public static string AndText {
            get {
                return ResourceManager.GetString("AndText", resourceCulture);
            }
        }
        
        public static string ApplyFilterText {
            get {
                return ResourceManager.GetString("ApplyFilterText", resourceCulture);
            }
        }
        
        public static string AscendingToggleText {
            get {
                return ResourceManager.GetString("AscendingToggleText", resourceCulture);
            }
        }
        
        public static string AvailableFieldColumnHeader {
            get {
                return ResourceManager.GetString("AvailableFieldColumnHeader", resourceCulture);
            }
        }
        
        public static string AvailableFieldsLabel {
            get {
                return ResourceManager.GetString("AvailableFieldsLabel", resourceCulture);
            }
        }
        
        public static string AvailableTablesLabel {
            get {
                return ResourceManager.GetString("AvailableTablesLabel", resourceCulture);
            }
        }
        
        public static string BackButtonText {
            get {
                return ResourceManager.GetString("BackButtonText", resourceCulture);
            }
        }
        
        public static string BinaryDataString {
            get {
                return ResourceManager.GetString("BinaryDataString", resourceCulture);
            }
        }
        
        public static string BrowseButtonText {
            get {
                return ResourceManager.GetString("BrowseButtonText", resourceCulture);
            }
        }
        
        public static string CancelButtonText {
            get {
                return ResourceManager.GetString("CancelButtonText", resourceCulture);
            }
        }
        
        public static string ClearAllSelectionsButtonText {
            get {
                return ResourceManager.GetString("ClearAllSelectionsButtonText", resourceCulture);
            }
        }
        
        public static string ClearAllText {
            get {
                return ResourceManager.GetString("ClearAllText", resourceCulture);
            }
        }
        
        public static string ClearFilterText {
            get {
                return ResourceManager.GetString("ClearFilterText", resourceCulture);
            }
        }
        
        public static string ClearFilterWarningCaption {
            get {
                return ResourceManager.GetString("ClearFilterWarningCaption", resourceCulture);
            }
        }
        
        public static string ClearFilterWarningMessage {
            get {
                return ResourceManager.GetString("ClearFilterWarningMessage", resourceCulture);
            }
        }
        
        public static string CloseText {
            get {
                return ResourceManager.GetString("CloseText", resourceCulture);
            }
        }
        
        public static string CodePageText {
            get {
                return ResourceManager.GetString("CodePageText", resourceCulture);
            }
        }
        
        public static string ColumnAliasErrorCaption {
            get {
                return ResourceManager.GetString("ColumnAliasErrorCaption", resourceCulture);
            }
        }
        
        public static string ColumnWidthPrompt {
            get {
                return ResourceManager.GetString("ColumnWidthPrompt", resourceCulture);
            }
        }
        
        public static string ColumnWidthText {
            get {
                return ResourceManager.GetString("ColumnWidthText", resourceCulture);
            }
        }
        
        public static string CompareAsFloat {
            get {
                return ResourceManager.GetString("CompareAsFloat", resourceCulture);
            }
        }
        
        public static string CompareAsInt {
            get {
                return ResourceManager.GetString("CompareAsInt", resourceCulture);
            }
        }
        
        public static string CompareAsString {
            get {
                return ResourceManager.GetString("CompareAsString", resourceCulture);
            }
        }
        
        public static string ConfigureButtonText {
            get {
                return ResourceManager.GetString("ConfigureButtonText", resourceCulture);
            }
        }
        
        public static string ConfiguringConnectionErrorCaption {
            get {
                return ResourceManager.GetString("ConfiguringConnectionErrorCaption", resourceCulture);
            }
        }
        
        public static string ConnectingText {
            get {
                return ResourceManager.GetString("ConnectingText", resourceCulture);
            }
        }
        
        public static string ConnectionError {
            get {
                return ResourceManager.GetString("ConnectionError", resourceCulture);
            }
        }
        
        public static string ConnectionErrorBoth {
            get {
                return ResourceManager.GetString("ConnectionErrorBoth", resourceCulture);
            }
        }
        
        public static string ConnectionErrorCaption {
            get {
                return ResourceManager.GetString("ConnectionErrorCaption", resourceCulture);
            }
        }
        
        public static string ConnectionFailed {
            get {
                return ResourceManager.GetString("ConnectionFailed", resourceCulture);
            }
        }
        
        public static string ConnectionInUse {
            get {
                return ResourceManager.GetString("ConnectionInUse", resourceCulture);
            }
        }
        
        public static string ConnectionMustBeNamed {
            get {
                return ResourceManager.GetString("ConnectionMustBeNamed", resourceCulture);
            }
        }
        
        public static string ConnectionNameFormat {
            get {
                return ResourceManager.GetString("ConnectionNameFormat", resourceCulture);
            }
        }
        
        public static string ConnectionNamePromptText {
            get {
                return ResourceManager.GetString("ConnectionNamePromptText", resourceCulture);
            }
        }
        
        public static string ConnectionPassed {
            get {
                return ResourceManager.GetString("ConnectionPassed", resourceCulture);
            }
        }
        
        public static string ConnectionSetupButtonText {
            get {
                return ResourceManager.GetString("ConnectionSetupButtonText", resourceCulture);
            }
        }
        
        public static string ConnectionText {
            get {
                return ResourceManager.GetString("ConnectionText", resourceCulture);
            }
        }
        
        public static string ConnectionWithAtSign {
            get {
                return ResourceManager.GetString("ConnectionWithAtSign", resourceCulture);
            }
        }
        
        public static string ContentsText {
            get {
                return ResourceManager.GetString("ContentsText", resourceCulture);
            }
        }
        
        public static string CreateDatabaseConnection {
            get {
                return ResourceManager.GetString("CreateDatabaseConnection", resourceCulture);
            }
        }
        
        public static string CreateNamedDatabaseConnection {
            get {
                return ResourceManager.GetString("CreateNamedDatabaseConnection", resourceCulture);
            }
        }
        
        public static string CreateNewConnectionCaption {
            get {
                return ResourceManager.GetString("CreateNewConnectionCaption", resourceCulture);
            }
        }
        
        public static string CreateNewConnectionReasonMismatch {
            get {
                return ResourceManager.GetString("CreateNewConnectionReasonMismatch", resourceCulture);
            }
        }
        
        public static string CreateNewConnectionReasonNotFound {
            get {
                return ResourceManager.GetString("CreateNewConnectionReasonNotFound", resourceCulture);
            }
        }
        
        public static string CrossJoin {
            get {
                return ResourceManager.GetString("CrossJoin", resourceCulture);
            }
        }
        
        public static string CustomSelectTitle {
            get {
                return ResourceManager.GetString("CustomSelectTitle", resourceCulture);
            }
        }
        
        public static string CustomSeparatorText {
            get {
                return ResourceManager.GetString("CustomSeparatorText", resourceCulture);
            }
        }
        
        public static string CustomSqlWarningCaption {
            get {
                return ResourceManager.GetString("CustomSqlWarningCaption", resourceCulture);
            }
        }
        
        public static string CustomSqlWarningMessage {
            get {
                return ResourceManager.GetString("CustomSqlWarningMessage", resourceCulture);
            }
        }
        
        public static string DatabaseConnectionFileErrorCaption {
            get {
                return ResourceManager.GetString("DatabaseConnectionFileErrorCaption", resourceCulture);
            }
        }
        
        public static string DatabaseConnectionFileErrorMessage {
            get {
                return ResourceManager.GetString("DatabaseConnectionFileErrorMessage", resourceCulture);
            }
        }
        
        public static string DatabaseConnectionFileExists {
            get {
                return ResourceManager.GetString("DatabaseConnectionFileExists", resourceCulture);
            }
        }
        
        public static string DatabaseDriver32BitWarning {
            get {
                return ResourceManager.GetString("DatabaseDriver32BitWarning", resourceCulture);
            }
        }
        
        public static string DatabaseDriver64BitWarning {
            get {
                return ResourceManager.GetString("DatabaseDriver64BitWarning", resourceCulture);
            }
        }
        
        public static string DatabaseLabelNoAccelerator {
            get {
                return ResourceManager.GetString("DatabaseLabelNoAccelerator", resourceCulture);
            }
        }
        
        public static string DatabaseNameLabel {
            get {
                return ResourceManager.GetString("DatabaseNameLabel", resourceCulture);
            }
        }
        
        public static string DatabaseSetup_Title {
            get {
                return ResourceManager.GetString("DatabaseSetup_Title", resourceCulture);
            }
        }
        
        public static string DataTypeColumnHeader {
            get {
                return ResourceManager.GetString("DataTypeColumnHeader", resourceCulture);
            }
        }
        
        public static string DB2Page_Title {
            get {
                return ResourceManager.GetString("DB2Page_Title", resourceCulture);
            }
        }
        
        public static string DbConnectionPage_Text {
            get {
                return ResourceManager.GetString("DbConnectionPage_Text", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_AuthenticationPrompt {
            get {
                return ResourceManager.GetString("DbConnectionPanel_AuthenticationPrompt", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_ConfigureNamedDatabaseConnection {
            get {
                return ResourceManager.GetString("DbConnectionPanel_ConfigureNamedDatabaseConnection", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_ConnectionPrompt {
            get {
                return ResourceManager.GetString("DbConnectionPanel_ConnectionPrompt", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_CreateNamedDatabaseConnection {
            get {
                return ResourceManager.GetString("DbConnectionPanel_CreateNamedDatabaseConnection", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_Database {
            get {
                return ResourceManager.GetString("DbConnectionPanel_Database", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_DatabasePrompt {
            get {
                return ResourceManager.GetString("DbConnectionPanel_DatabasePrompt", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_NamedSecurity {
            get {
                return ResourceManager.GetString("DbConnectionPanel_NamedSecurity", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_NonSharedText {
            get {
                return ResourceManager.GetString("DbConnectionPanel_NonSharedText", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_Server {
            get {
                return ResourceManager.GetString("DbConnectionPanel_Server", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_Setup {
            get {
                return ResourceManager.GetString("DbConnectionPanel_Setup", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_SharedText {
            get {
                return ResourceManager.GetString("DbConnectionPanel_SharedText", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_StopUsingNamedDatabaseConnection {
            get {
                return ResourceManager.GetString("DbConnectionPanel_StopUsingNamedDatabaseConnection", resourceCulture);
            }
        }
        
        public static string DbConnectionPanel_WindowsSecurity {
            get {
                return ResourceManager.GetString("DbConnectionPanel_WindowsSecurity", resourceCulture);
            }
        }
        
        public static string DbConnectionTypePage_Description {
            get {
                return ResourceManager.GetString("DbConnectionTypePage_Description", resourceCulture);
            }
        }
        
        public static string DbConnectionTypePage_Prompt {
            get {
                return ResourceManager.GetString("DbConnectionTypePage_Prompt", resourceCulture);
            }
        }
        
        public static string DbConnectionTypePage_Title {
            get {
                return ResourceManager.GetString("DbConnectionTypePage_Title", resourceCulture);
            }
        }
        
        public static string DbConnectionWizardLibDialog_Title {
            get {
                return ResourceManager.GetString("DbConnectionWizardLibDialog_Title", resourceCulture);
            }
        }
        
        public static string DbProvider_Firebird {
            get {
                return ResourceManager.GetString("DbProvider_Firebird", resourceCulture);
            }
        }
        
        public static string DbProvider_IbmDB2 {
            get {
                return ResourceManager.GetString("DbProvider_IbmDB2", resourceCulture);
            }
        }
        
        public static string DbProvider_IbmInformix {
            get {
                return ResourceManager.GetString("DbProvider_IbmInformix", resourceCulture);
            }
        }
        
        public static string DbProvider_MicrosoftAccess {
            get {
                return ResourceManager.GetString("DbProvider_MicrosoftAccess", resourceCulture);
            }
        }
        
        public static string DbProvider_MicrosoftExcel {
            get {
                return ResourceManager.GetString("DbProvider_MicrosoftExcel", resourceCulture);
            }
        }
        
        public static string DbProvider_MySql {
            get {
                return ResourceManager.GetString("DbProvider_MySql", resourceCulture);
            }
        }
        
        public static string DbProvider_Odbc {
            get {
                return ResourceManager.GetString("DbProvider_Odbc", resourceCulture);
            }
        }
        
        public static string DbProvider_OleDb {
            get {
                return ResourceManager.GetString("DbProvider_OleDb", resourceCulture);
            }
        }
        
        public static string DbProvider_Oracle {
            get {
                return ResourceManager.GetString("DbProvider_Oracle", resourceCulture);
            }
        }
        
        public static string DbProvider_SapIdoc {
            get {
                return ResourceManager.GetString("DbProvider_SapIdoc", resourceCulture);
            }
        }
        
        public static string DbProvider_SqlServer {
            get {
                return ResourceManager.GetString("DbProvider_SqlServer", resourceCulture);
            }
        }
        
        public static string DbProvider_SqlServerAzure {
            get {
                return ResourceManager.GetString("DbProvider_SqlServerAzure", resourceCulture);
            }
        }
        
        public static string DbProvider_TextFile {
            get {
                return ResourceManager.GetString("DbProvider_TextFile", resourceCulture);
            }
        }
        
        public static string DbProvider_UDL {
            get {
                return ResourceManager.GetString("DbProvider_UDL", resourceCulture);
            }
        }
        
        public static string DbProviderDescription_IbmDB2 {
            get {
                return ResourceManager.GetString("DbProviderDescription_IbmDB2", resourceCulture);
            }
        }
        
        public static string DbProviderDescription_IbmInformix {
            get {
                return ResourceManager.GetString("DbProviderDescription_IbmInformix", resourceCulture);
            }
        }
        
        public static string DbProviderDescription_MicrosoftAccess {
            get {
                return ResourceManager.GetString("DbProviderDescription_MicrosoftAccess", resourceCulture);
            }
        }
        
        public static string DbProviderDescription_MicrosoftExcel {
            get {
                return ResourceManager.GetString("DbProviderDescription_MicrosoftExcel", resourceCulture);
            }
        }
        
        public static string DbProviderDescription_Odbc {
            get {
                return ResourceManager.GetString("DbProviderDescription_Odbc", resourceCulture);
            }
        }
        
        public static string DbProviderDescription_OleDb {
            get {
                return ResourceManager.GetString("DbProviderDescription_OleDb", resourceCulture);
            }
        }
        
        public static string DbProviderDescription_Oracle {
            get {
                return ResourceManager.GetString("DbProviderDescription_Oracle", resourceCulture);
            }
        }
        
        public static string DbProviderDescription_SapIdoc {
            get {
                return ResourceManager.GetString("DbProviderDescription_SapIdoc", resourceCulture);
            }
        }
        
        public static string DbProviderDescription_SqlServer {
            get {
                return ResourceManager.GetString("DbProviderDescription_SqlServer", resourceCulture);
            }
        }
        
        public static string DbProviderDescription_TextFile {
            get {
                return ResourceManager.GetString("DbProviderDescription_TextFile", resourceCulture);
            }
        }
        
        public static string DeleteGroupText {
            get {
                return ResourceManager.GetString("DeleteGroupText", resourceCulture);
            }
        }
        
        public static string DeleteRecordSetCaption {
            get {
                return ResourceManager.GetString("DeleteRecordSetCaption", resourceCulture);
            }
        }
        
        public static string DeleteRecordSetConfirmation {
            get {
                return ResourceManager.GetString("DeleteRecordSetConfirmation", resourceCulture);
            }
        }
        
        public static string DescendingToggleText {
            get {
                return ResourceManager.GetString("DescendingToggleText", resourceCulture);
            }
        }
        
        public static string EditButtonText {
            get {
                return ResourceManager.GetString("EditButtonText", resourceCulture);
            }
        }
        
        public static string EditSegmentRulesTooltip {
            get {
                return ResourceManager.GetString("EditSegmentRulesTooltip", resourceCulture);
            }
        }
        
        public static string Encoding_Prompt {
            get {
                return ResourceManager.GetString("Encoding_Prompt", resourceCulture);
            }
        }
        
        public static string EncodingNameText {
            get {
                return ResourceManager.GetString("EncodingNameText", resourceCulture);
            }
        }
        
        public static string EncodingText {
            get {
                return ResourceManager.GetString("EncodingText", resourceCulture);
            }
        }
        
        public static string EncodingWindowsDefault {
            get {
                return ResourceManager.GetString("EncodingWindowsDefault", resourceCulture);
            }
        }
        
        public static string EnterCriteriaPromptText {
            get {
                return ResourceManager.GetString("EnterCriteriaPromptText", resourceCulture);
            }
        }
        
        public static string EnterTablesByHand {
            get {
                return ResourceManager.GetString("EnterTablesByHand", resourceCulture);
            }
        }
        
        public static string EqualityEqual {
            get {
                return ResourceManager.GetString("EqualityEqual", resourceCulture);
            }
        }
        
        public static string EqualityGreater {
            get {
                return ResourceManager.GetString("EqualityGreater", resourceCulture);
            }
        }
        
        public static string EqualityGreaterOrEqual {
            get {
                return ResourceManager.GetString("EqualityGreaterOrEqual", resourceCulture);
            }
        }
        
        public static string EqualityLess {
            get {
                return ResourceManager.GetString("EqualityLess", resourceCulture);
            }
        }
        
        public static string EqualityLessOrEqual {
            get {
                return ResourceManager.GetString("EqualityLessOrEqual", resourceCulture);
            }
        }
        
        public static string EqualityNotEqual {
            get {
                return ResourceManager.GetString("EqualityNotEqual", resourceCulture);
            }
        }
        
        public static string EqualsText {
            get {
                return ResourceManager.GetString("EqualsText", resourceCulture);
            }
        }
        
        public static string ErrorConnecting {
            get {
                return ResourceManager.GetString("ErrorConnecting", resourceCulture);
            }
        }
        
        public static string ErrorMessageFormat {
            get {
                return ResourceManager.GetString("ErrorMessageFormat", resourceCulture);
            }
        }
        
        public static string ErrorWritingFile {
            get {
                return ResourceManager.GetString("ErrorWritingFile", resourceCulture);
            }
        }
        
        public static string ErrorWritingFileCaption {
            get {
                return ResourceManager.GetString("ErrorWritingFileCaption", resourceCulture);
            }
        }
        
        public static string ExcelDriverNotFoundMessage {
            get {
                return ResourceManager.GetString("ExcelDriverNotFoundMessage", resourceCulture);
            }
        }
        
        public static string ExcelDriverNotFoundPage_Title {
            get {
                return ResourceManager.GetString("ExcelDriverNotFoundPage_Title", resourceCulture);
            }
        }
        
        public static string ExcelNameLabel {
            get {
                return ResourceManager.GetString("ExcelNameLabel", resourceCulture);
            }
        }
        
        public static string ExcelPage_Title {
            get {
                return ResourceManager.GetString("ExcelPage_Title", resourceCulture);
            }
        }
        
        public static string FieldAliasGridLabel {
            get {
                return ResourceManager.GetString("FieldAliasGridLabel", resourceCulture);
            }
        }
        
        public static string FieldColumnHeader {
            get {
                return ResourceManager.GetString("FieldColumnHeader", resourceCulture);
            }
        }
        
        public static string FieldDataTypeGridLabel {
            get {
                return ResourceManager.GetString("FieldDataTypeGridLabel", resourceCulture);
            }
        }
        
        public static string FieldDescriptionGridLabel {
            get {
                return ResourceManager.GetString("FieldDescriptionGridLabel", resourceCulture);
            }
        }
        
        public static string FieldFinderLabel {
            get {
                return ResourceManager.GetString("FieldFinderLabel", resourceCulture);
            }
        }
        
        public static string FieldNameGridLabel {
            get {
                return ResourceManager.GetString("FieldNameGridLabel", resourceCulture);
            }
        }
        
        public static string FieldNameSourceLabelText {
            get {
                return ResourceManager.GetString("FieldNameSourceLabelText", resourceCulture);
            }
        }
        
        public static string FieldNamesPage_Title {
            get {
                return ResourceManager.GetString("FieldNamesPage_Title", resourceCulture);
            }
        }
        
        public static string FieldPreviewText {
            get {
                return ResourceManager.GetString("FieldPreviewText", resourceCulture);
            }
        }
        
        public static string FieldPropertiesLabel {
            get {
                return ResourceManager.GetString("FieldPropertiesLabel", resourceCulture);
            }
        }
        
        public static string FieldsText {
            get {
                return ResourceManager.GetString("FieldsText", resourceCulture);
            }
        }
        
        public static string FieldWidthColumnHeader {
            get {
                return ResourceManager.GetString("FieldWidthColumnHeader", resourceCulture);
            }
        }
        
        public static string FieldWidthsText {
            get {
                return ResourceManager.GetString("FieldWidthsText", resourceCulture);
            }
        }
        
        public static string FileBrowseErrorCaption {
            get {
                return ResourceManager.GetString("FileBrowseErrorCaption", resourceCulture);
            }
        }
        
        public static string FileBrowseErrorMessage {
            get {
                return ResourceManager.GetString("FileBrowseErrorMessage", resourceCulture);
            }
        }
        
        public static string FileDataSource {
            get {
                return ResourceManager.GetString("FileDataSource", resourceCulture);
            }
        }
        
        public static string FileExistsCaption {
            get {
                return ResourceManager.GetString("FileExistsCaption", resourceCulture);
            }
        }
        
        public static string FileNameHeaderFormat {
            get {
                return ResourceManager.GetString("FileNameHeaderFormat", resourceCulture);
            }
        }
        
        public static string FileNameHeaderText {
            get {
                return ResourceManager.GetString("FileNameHeaderText", resourceCulture);
            }
        }
        
        public static string FileNameLabel {
            get {
                return ResourceManager.GetString("FileNameLabel", resourceCulture);
            }
        }
        
        public static string FileSelectionText {
            get {
                return ResourceManager.GetString("FileSelectionText", resourceCulture);
            }
        }
        
        public static string FilterByInUseTooltip {
            get {
                return ResourceManager.GetString("FilterByInUseTooltip", resourceCulture);
            }
        }
        
        public static string FilterErrorInvalidDetails {
            get {
                return ResourceManager.GetString("FilterErrorInvalidDetails", resourceCulture);
            }
        }
        
        public static string FilterErrorInvalidValue {
            get {
                return ResourceManager.GetString("FilterErrorInvalidValue", resourceCulture);
            }
        }
        
        public static string FilterErrorNoMapping {
            get {
                return ResourceManager.GetString("FilterErrorNoMapping", resourceCulture);
            }
        }
        
        public static string FilterErrorQueryPrompts {
            get {
                return ResourceManager.GetString("FilterErrorQueryPrompts", resourceCulture);
            }
        }
        
        public static string FilterErrorUnconfigured {
            get {
                return ResourceManager.GetString("FilterErrorUnconfigured", resourceCulture);
            }
        }
        
        public static string FilterErrorWillNotParse {
            get {
                return ResourceManager.GetString("FilterErrorWillNotParse", resourceCulture);
            }
        }
        
        public static string FilterText {
            get {
                return ResourceManager.GetString("FilterText", resourceCulture);
            }
        }
        
        public static string FinishButtonText {
            get {
                return ResourceManager.GetString("FinishButtonText", resourceCulture);
            }
        }
        
        public static string FirstRecordHeaderText {
            get {
                return ResourceManager.GetString("FirstRecordHeaderText", resourceCulture);
            }
        }
        
        public static string FullOuterJoin {
            get {
                return ResourceManager.GetString("FullOuterJoin", resourceCulture);
            }
        }
        
        public static string GreaterEqualText {
            get {
                return ResourceManager.GetString("GreaterEqualText", resourceCulture);
            }
        }
        
        public static string GreaterText {
            get {
                return ResourceManager.GetString("GreaterText", resourceCulture);
            }
        }
        
        public static string HelpButtonText {
            get {
                return ResourceManager.GetString("HelpButtonText", resourceCulture);
            }
        }
        
        public static string IgnoreCaseLabel {
            get {
                return ResourceManager.GetString("IgnoreCaseLabel", resourceCulture);
            }
        }
        
        public static string InformixPage_Title {
            get {
                return ResourceManager.GetString("InformixPage_Title", resourceCulture);
            }
        }
        
        public static string InnerJoin {
            get {
                return ResourceManager.GetString("InnerJoin", resourceCulture);
            }
        }
        
        public static string InvalidColumnValueFormat {
            get {
                return ResourceManager.GetString("InvalidColumnValueFormat", resourceCulture);
            }
        }
        
        public static string InvalidFilterErrorCaption {
            get {
                return ResourceManager.GetString("InvalidFilterErrorCaption", resourceCulture);
            }
        }
        
        public static string InvalidFilterErrorMessage {
            get {
                return ResourceManager.GetString("InvalidFilterErrorMessage", resourceCulture);
            }
        }
        
        public static string InvalidFilterWarningCaption {
            get {
                return ResourceManager.GetString("InvalidFilterWarningCaption", resourceCulture);
            }
        }
        
        public static string InvalidFilterWarningMessage {
            get {
                return ResourceManager.GetString("InvalidFilterWarningMessage", resourceCulture);
            }
        }
        
        public static string InvalidJoinsErrorCaption {
            get {
                return ResourceManager.GetString("InvalidJoinsErrorCaption", resourceCulture);
            }
        }
        
        public static string InvalidJoinsErrorMessage {
            get {
                return ResourceManager.GetString("InvalidJoinsErrorMessage", resourceCulture);
            }
        }
        
        public static string InvalidJoinsErrorMessageOption {
            get {
                return ResourceManager.GetString("InvalidJoinsErrorMessageOption", resourceCulture);
            }
        }
        
        public static string InvalidMultiDatabaseJoinsErrorMessage {
            get {
                return ResourceManager.GetString("InvalidMultiDatabaseJoinsErrorMessage", resourceCulture);
            }
        }
        
        public static string InvalidNameCaption {
            get {
                return ResourceManager.GetString("InvalidNameCaption", resourceCulture);
            }
        }
        
        public static string InvalidNameEntered {
            get {
                return ResourceManager.GetString("InvalidNameEntered", resourceCulture);
            }
        }
        
        public static string IsKeyColumnHeader {
            get {
                return ResourceManager.GetString("IsKeyColumnHeader", resourceCulture);
            }
        }
        
        public static string JoinConditionsText {
            get {
                return ResourceManager.GetString("JoinConditionsText", resourceCulture);
            }
        }
        
        public static string JoinsAddButtonText {
            get {
                return ResourceManager.GetString("JoinsAddButtonText", resourceCulture);
            }
        }
        
        public static string JoinsGenerateFailure {
            get {
                return ResourceManager.GetString("JoinsGenerateFailure", resourceCulture);
            }
        }
        
        public static string JoinsPageTextOne {
            get {
                return ResourceManager.GetString("JoinsPageTextOne", resourceCulture);
            }
        }
        
        public static string JoinsPageTextThree {
            get {
                return ResourceManager.GetString("JoinsPageTextThree", resourceCulture);
            }
        }
        
        public static string JoinsPageTextTwoFailure {
            get {
                return ResourceManager.GetString("JoinsPageTextTwoFailure", resourceCulture);
            }
        }
        
        public static string JoinsPageTextTwoSuccess {
            get {
                return ResourceManager.GetString("JoinsPageTextTwoSuccess", resourceCulture);
            }
        }
        
        public static string JoinsRegenerateButtonText {
            get {
                return ResourceManager.GetString("JoinsRegenerateButtonText", resourceCulture);
            }
        }
        
        public static string JoinsRemoveButtonText {
            get {
                return ResourceManager.GetString("JoinsRemoveButtonText", resourceCulture);
            }
        }
        
        public static string JoinsSelectionPage_Title {
            get {
                return ResourceManager.GetString("JoinsSelectionPage_Title", resourceCulture);
            }
        }
        
        public static string JoinsText {
            get {
                return ResourceManager.GetString("JoinsText", resourceCulture);
            }
        }
        
        public static string JoinType {
            get {
                return ResourceManager.GetString("JoinType", resourceCulture);
            }
        }
        
        public static string LeftField {
            get {
                return ResourceManager.GetString("LeftField", resourceCulture);
            }
        }
        
        public static string LeftOperandText {
            get {
                return ResourceManager.GetString("LeftOperandText", resourceCulture);
            }
        }
        
        public static string LeftOuterJoin {
            get {
                return ResourceManager.GetString("LeftOuterJoin", resourceCulture);
            }
        }
        
        public static string LeftTable {
            get {
                return ResourceManager.GetString("LeftTable", resourceCulture);
            }
        }
        
        public static string LengthColumnHeader {
            get {
                return ResourceManager.GetString("LengthColumnHeader", resourceCulture);
            }
        }
        
        public static string LessEqualText {
            get {
                return ResourceManager.GetString("LessEqualText", resourceCulture);
            }
        }
        
        public static string LessText {
            get {
                return ResourceManager.GetString("LessText", resourceCulture);
            }
        }
        
        public static string LoadColumnsFailed_Title {
            get {
                return ResourceManager.GetString("LoadColumnsFailed_Title", resourceCulture);
            }
        }
        
        public static string LoadColumnsFailedFormat {
            get {
                return ResourceManager.GetString("LoadColumnsFailedFormat", resourceCulture);
            }
        }
        
        public static string LoadingColumnsText {
            get {
                return ResourceManager.GetString("LoadingColumnsText", resourceCulture);
            }
        }
        
        public static string LoadingTablesText {
            get {
                return ResourceManager.GetString("LoadingTablesText", resourceCulture);
            }
        }
        
        public static string LoadTablesFailed_Title {
            get {
                return ResourceManager.GetString("LoadTablesFailed_Title", resourceCulture);
            }
        }
        
        public static string LoadTablesFailedFormat {
            get {
                return ResourceManager.GetString("LoadTablesFailedFormat", resourceCulture);
            }
        }
        
        public static string LoginLabel {
            get {
                return ResourceManager.GetString("LoginLabel", resourceCulture);
            }
        }
        
        public static string MaximumFieldsLabelText {
            get {
                return ResourceManager.GetString("MaximumFieldsLabelText", resourceCulture);
            }
        }
        
        public static string MoveDownButtonText {
            get {
                return ResourceManager.GetString("MoveDownButtonText", resourceCulture);
            }
        }
        
        public static string MoveUpButtonText {
            get {
                return ResourceManager.GetString("MoveUpButtonText", resourceCulture);
            }
        }
        
        public static string MultiDatabaseReadError {
            get {
                return ResourceManager.GetString("MultiDatabaseReadError", resourceCulture);
            }
        }
        
        public static string MultiDatabaseSchemaError {
            get {
                return ResourceManager.GetString("MultiDatabaseSchemaError", resourceCulture);
            }
        }
        
        public static string MultiRecordBrowserText {
            get {
                return ResourceManager.GetString("MultiRecordBrowserText", resourceCulture);
            }
        }
        
        public static string NameColumnHeader {
            get {
                return ResourceManager.GetString("NameColumnHeader", resourceCulture);
            }
        }
        
        public static string NamedDatabaseConnection {
            get {
                return ResourceManager.GetString("NamedDatabaseConnection", resourceCulture);
            }
        }
        
        public static string NewGroupText {
            get {
                return ResourceManager.GetString("NewGroupText", resourceCulture);
            }
        }
        
        public static string NewRuleText {
            get {
                return ResourceManager.GetString("NewRuleText", resourceCulture);
            }
        }
        
        public static string NextButtonText {
            get {
                return ResourceManager.GetString("NextButtonText", resourceCulture);
            }
        }
        
        public static string NoDataAvailable_Format {
            get {
                return ResourceManager.GetString("NoDataAvailable_Format", resourceCulture);
            }
        }
        
        public static string NoDataAvailable_Title {
            get {
                return ResourceManager.GetString("NoDataAvailable_Title", resourceCulture);
            }
        }
        
        public static string NoDataMessage {
            get {
                return ResourceManager.GetString("NoDataMessage", resourceCulture);
            }
        }
        
        public static string NoJoinsErrorCaption {
            get {
                return ResourceManager.GetString("NoJoinsErrorCaption", resourceCulture);
            }
        }
        
        public static string NoJoinsErrorMessage {
            get {
                return ResourceManager.GetString("NoJoinsErrorMessage", resourceCulture);
            }
        }
        
        public static string NoJoinsErrorMessageOption {
            get {
                return ResourceManager.GetString("NoJoinsErrorMessageOption", resourceCulture);
            }
        }
        
        public static string NoPreviewAvailableText {
            get {
                return ResourceManager.GetString("NoPreviewAvailableText", resourceCulture);
            }
        }
        
        public static string NoRecordSetsText {
            get {
                return ResourceManager.GetString("NoRecordSetsText", resourceCulture);
            }
        }
        
        public static string NoSetupXMLErrorMessage {
            get {
                return ResourceManager.GetString("NoSetupXMLErrorMessage", resourceCulture);
            }
        }
        
        public static string NotAvailableTextLabel {
            get {
                return ResourceManager.GetString("NotAvailableTextLabel", resourceCulture);
            }
        }
        
        public static string NotEqualsText {
            get {
                return ResourceManager.GetString("NotEqualsText", resourceCulture);
            }
        }
        
        public static string ODBC_Administrator_Text {
            get {
                return ResourceManager.GetString("ODBC_Administrator_Text", resourceCulture);
            }
        }
        
        public static string ODBC_Type_System {
            get {
                return ResourceManager.GetString("ODBC_Type_System", resourceCulture);
            }
        }
        
        public static string ODBC_Type_User {
            get {
                return ResourceManager.GetString("ODBC_Type_User", resourceCulture);
            }
        }
        
        public static string ODBCSelectionPage_Title {
            get {
                return ResourceManager.GetString("ODBCSelectionPage_Title", resourceCulture);
            }
        }
        
        public static string ODBCSelectionPagePrompt {
            get {
                return ResourceManager.GetString("ODBCSelectionPagePrompt", resourceCulture);
            }
        }
        
        public static string OkText {
            get {
                return ResourceManager.GetString("OkText", resourceCulture);
            }
        }
        
        public static string OleDbConnectionPage_Title {
            get {
                return ResourceManager.GetString("OleDbConnectionPage_Title", resourceCulture);
            }
        }
        
        public static string OleDbConnectionPagePrompt {
            get {
                return ResourceManager.GetString("OleDbConnectionPagePrompt", resourceCulture);
            }
        }
        
        public static string OLEDBDriverNotFoundMessage {
            get {
                return ResourceManager.GetString("OLEDBDriverNotFoundMessage", resourceCulture);
            }
        }
        
        public static string OLEDBDriverNotFoundPage_Title {
            get {
                return ResourceManager.GetString("OLEDBDriverNotFoundPage_Title", resourceCulture);
            }
        }
        
        public static string OleDbSelectionPage_Title {
            get {
                return ResourceManager.GetString("OleDbSelectionPage_Title", resourceCulture);
            }
        }
        
        public static string OleDbSelectionPagePrompt {
            get {
                return ResourceManager.GetString("OleDbSelectionPagePrompt", resourceCulture);
            }
        }
        
        public static string OpenAccessFileFilter {
            get {
                return ResourceManager.GetString("OpenAccessFileFilter", resourceCulture);
            }
        }
        
        public static string OpenAccessFileTitle {
            get {
                return ResourceManager.GetString("OpenAccessFileTitle", resourceCulture);
            }
        }
        
        public static string OpenDSNFileFilter {
            get {
                return ResourceManager.GetString("OpenDSNFileFilter", resourceCulture);
            }
        }
        
        public static string OpenDSNFileTitle {
            get {
                return ResourceManager.GetString("OpenDSNFileTitle", resourceCulture);
            }
        }
        
        public static string OpenExcelFileFilter {
            get {
                return ResourceManager.GetString("OpenExcelFileFilter", resourceCulture);
            }
        }
        
        public static string OpenExcelFileTitle {
            get {
                return ResourceManager.GetString("OpenExcelFileTitle", resourceCulture);
            }
        }
        
        public static string OpenIDocFile_Title {
            get {
                return ResourceManager.GetString("OpenIDocFile_Title", resourceCulture);
            }
        }
        
        public static string OpenIDocFileFilter {
            get {
                return ResourceManager.GetString("OpenIDocFileFilter", resourceCulture);
            }
        }
        
        public static string OpenTextFile_Title {
            get {
                return ResourceManager.GetString("OpenTextFile_Title", resourceCulture);
            }
        }
        
        public static string OpenTextFileFilter {
            get {
                return ResourceManager.GetString("OpenTextFileFilter", resourceCulture);
            }
        }
        
        public static string OpenUDLFile_Title {
            get {
                return ResourceManager.GetString("OpenUDLFile_Title", resourceCulture);
            }
        }
        
        public static string OpenUDLFileFilter {
            get {
                return ResourceManager.GetString("OpenUDLFileFilter", resourceCulture);
            }
        }
        
        public static string Operator {
            get {
                return ResourceManager.GetString("Operator", resourceCulture);
            }
        }
        
        public static string OptionsText {
            get {
                return ResourceManager.GetString("OptionsText", resourceCulture);
            }
        }
        
        public static string OraclePage_Title {
            get {
                return ResourceManager.GetString("OraclePage_Title", resourceCulture);
            }
        }
        
        public static string OrText {
            get {
                return ResourceManager.GetString("OrText", resourceCulture);
            }
        }
        
        public static string ParseCustomSqlErrorCaption {
            get {
                return ResourceManager.GetString("ParseCustomSqlErrorCaption", resourceCulture);
            }
        }
        
        public static string ParseCustomSqlErrorMessage {
            get {
                return ResourceManager.GetString("ParseCustomSqlErrorMessage", resourceCulture);
            }
        }
        
        public static string PasswordLabel {
            get {
                return ResourceManager.GetString("PasswordLabel", resourceCulture);
            }
        }
        
        public static string PathToDatabaseConnectionsEmpty {
            get {
                return ResourceManager.GetString("PathToDatabaseConnectionsEmpty", resourceCulture);
            }
        }
        
        public static string PathToDatabaseConnectionsErrorCaption {
            get {
                return ResourceManager.GetString("PathToDatabaseConnectionsErrorCaption", resourceCulture);
            }
        }
        
        public static string PathToDatabaseConnectionsNotFound {
            get {
                return ResourceManager.GetString("PathToDatabaseConnectionsNotFound", resourceCulture);
            }
        }
        
        public static string PreviewText {
            get {
                return ResourceManager.GetString("PreviewText", resourceCulture);
            }
        }
        
        public static string PrimaryText {
            get {
                return ResourceManager.GetString("PrimaryText", resourceCulture);
            }
        }
        
        public static string QueryPrompterHeaderText {
            get {
                return ResourceManager.GetString("QueryPrompterHeaderText", resourceCulture);
            }
        }
        
        public static string QueryPromptPrompt {
            get {
                return ResourceManager.GetString("QueryPromptPrompt", resourceCulture);
            }
        }
        
        public static string QueryPromptsButtonText {
            get {
                return ResourceManager.GetString("QueryPromptsButtonText", resourceCulture);
            }
        }
        
        public static string RecordBrowserText {
            get {
                return ResourceManager.GetString("RecordBrowserText", resourceCulture);
            }
        }
        
        public static string RecordSetConnectionError {
            get {
                return ResourceManager.GetString("RecordSetConnectionError", resourceCulture);
            }
        }
        
        public static string RecordSetDataTitle {
            get {
                return ResourceManager.GetString("RecordSetDataTitle", resourceCulture);
            }
        }
        
        public static string RecordSetErrorCaption {
            get {
                return ResourceManager.GetString("RecordSetErrorCaption", resourceCulture);
            }
        }
        
        public static string RecordSetErrorFormat {
            get {
                return ResourceManager.GetString("RecordSetErrorFormat", resourceCulture);
            }
        }
        
        public static string RecordSetErrorFormatMsg {
            get {
                return ResourceManager.GetString("RecordSetErrorFormatMsg", resourceCulture);
            }
        }
        
        public static string RecordSetNameFormat {
            get {
                return ResourceManager.GetString("RecordSetNameFormat", resourceCulture);
            }
        }
        
        public static string RecordSetParentNameFormat {
            get {
                return ResourceManager.GetString("RecordSetParentNameFormat", resourceCulture);
            }
        }
        
        public static string RegenerateJoinErrorCaption {
            get {
                return ResourceManager.GetString("RegenerateJoinErrorCaption", resourceCulture);
            }
        }
        
        public static string RegenerateJoinSuccessCaption {
            get {
                return ResourceManager.GetString("RegenerateJoinSuccessCaption", resourceCulture);
            }
        }
        
        public static string RegenerateJoinSuccessMessage {
            get {
                return ResourceManager.GetString("RegenerateJoinSuccessMessage", resourceCulture);
            }
        }
        
        public static string RegenerateJoinWarningCaption {
            get {
                return ResourceManager.GetString("RegenerateJoinWarningCaption", resourceCulture);
            }
        }
        
        public static string RegenerateJoinWarningMessage {
            get {
                return ResourceManager.GetString("RegenerateJoinWarningMessage", resourceCulture);
            }
        }
        
        public static string RemainderText {
            get {
                return ResourceManager.GetString("RemainderText", resourceCulture);
            }
        }
        
        public static string RemoveAllButtonText {
            get {
                return ResourceManager.GetString("RemoveAllButtonText", resourceCulture);
            }
        }
        
        public static string RemoveButtonText {
            get {
                return ResourceManager.GetString("RemoveButtonText", resourceCulture);
            }
        }
        
        public static string ReplaceConnectionCaption {
            get {
                return ResourceManager.GetString("ReplaceConnectionCaption", resourceCulture);
            }
        }
        
        public static string ReplaceConnectionReasonMismatch {
            get {
                return ResourceManager.GetString("ReplaceConnectionReasonMismatch", resourceCulture);
            }
        }
        
        public static string ResultsText {
            get {
                return ResourceManager.GetString("ResultsText", resourceCulture);
            }
        }
        
        public static string RightClickSeparatorTooltipText {
            get {
                return ResourceManager.GetString("RightClickSeparatorTooltipText", resourceCulture);
            }
        }
        
        public static string RightField {
            get {
                return ResourceManager.GetString("RightField", resourceCulture);
            }
        }
        
        public static string RightOperandText {
            get {
                return ResourceManager.GetString("RightOperandText", resourceCulture);
            }
        }
        
        public static string RightOuterJoin {
            get {
                return ResourceManager.GetString("RightOuterJoin", resourceCulture);
            }
        }
        
        public static string RightTable {
            get {
                return ResourceManager.GetString("RightTable", resourceCulture);
            }
        }
        
        public static string SAPIDocConfigureButtonText {
            get {
                return ResourceManager.GetString("SAPIDocConfigureButtonText", resourceCulture);
            }
        }
        
        public static string SAPIDocEmptyCriteriaError {
            get {
                return ResourceManager.GetString("SAPIDocEmptyCriteriaError", resourceCulture);
            }
        }
        
        public static string SAPIDocField {
            get {
                return ResourceManager.GetString("SAPIDocField", resourceCulture);
            }
        }
        
        public static string SAPIDocFieldDescription {
            get {
                return ResourceManager.GetString("SAPIDocFieldDescription", resourceCulture);
            }
        }
        
        public static string SAPIDocFieldsPage_Title {
            get {
                return ResourceManager.GetString("SAPIDocFieldsPage_Title", resourceCulture);
            }
        }
        
        public static string SAPIDocFieldsPageDescription {
            get {
                return ResourceManager.GetString("SAPIDocFieldsPageDescription", resourceCulture);
            }
        }
        
        public static string SAPIDocFileName {
            get {
                return ResourceManager.GetString("SAPIDocFileName", resourceCulture);
            }
        }
        
        public static string SAPIDocFileNameLabel {
            get {
                return ResourceManager.GetString("SAPIDocFileNameLabel", resourceCulture);
            }
        }
        
        public static string SAPIDocFilterFieldTextPrompt {
            get {
                return ResourceManager.GetString("SAPIDocFilterFieldTextPrompt", resourceCulture);
            }
        }
        
        public static string SAPIDocFilterRulePrompt {
            get {
                return ResourceManager.GetString("SAPIDocFilterRulePrompt", resourceCulture);
            }
        }
        
        public static string SAPIDocMasterSegment {
            get {
                return ResourceManager.GetString("SAPIDocMasterSegment", resourceCulture);
            }
        }
        
        public static string SAPIDocMasterSegmentPage_Title {
            get {
                return ResourceManager.GetString("SAPIDocMasterSegmentPage_Title", resourceCulture);
            }
        }
        
        public static string SAPIDocMasterSegmentPageDescription {
            get {
                return ResourceManager.GetString("SAPIDocMasterSegmentPageDescription", resourceCulture);
            }
        }
        
        public static string SAPIDocMismatchedIDocReleaseError {
            get {
                return ResourceManager.GetString("SAPIDocMismatchedIDocReleaseError", resourceCulture);
            }
        }
        
        public static string SAPIDocMismatchedIDocReleaseErrorFormat {
            get {
                return ResourceManager.GetString("SAPIDocMismatchedIDocReleaseErrorFormat", resourceCulture);
            }
        }
        
        public static string SAPIDocMismatchedIDocTypesError {
            get {
                return ResourceManager.GetString("SAPIDocMismatchedIDocTypesError", resourceCulture);
            }
        }
        
        public static string SAPIDocMismatchedIDocTypesErrorFormat {
            get {
                return ResourceManager.GetString("SAPIDocMismatchedIDocTypesErrorFormat", resourceCulture);
            }
        }
        
        public static string SAPIDocNoIDocTooltip {
            get {
                return ResourceManager.GetString("SAPIDocNoIDocTooltip", resourceCulture);
            }
        }
        
        public static string SAPIDocNoParserTooltip {
            get {
                return ResourceManager.GetString("SAPIDocNoParserTooltip", resourceCulture);
            }
        }
        
        public static string SAPIDocNullIDocTooltip {
            get {
                return ResourceManager.GetString("SAPIDocNullIDocTooltip", resourceCulture);
            }
        }
        
        public static string SAPIDocNullParserTooltip {
            get {
                return ResourceManager.GetString("SAPIDocNullParserTooltip", resourceCulture);
            }
        }
        
        public static string SAPIDocNullTypeTooltip {
            get {
                return ResourceManager.GetString("SAPIDocNullTypeTooltip", resourceCulture);
            }
        }
        
        public static string SAPIDocOptionsPage_Title {
            get {
                return ResourceManager.GetString("SAPIDocOptionsPage_Title", resourceCulture);
            }
        }
        
        public static string SAPIDocReadError {
            get {
                return ResourceManager.GetString("SAPIDocReadError", resourceCulture);
            }
        }
        
        public static string SAPIDocReadErrorMessage {
            get {
                return ResourceManager.GetString("SAPIDocReadErrorMessage", resourceCulture);
            }
        }
        
        public static string SAPIDocRuleErrorCaption {
            get {
                return ResourceManager.GetString("SAPIDocRuleErrorCaption", resourceCulture);
            }
        }
        
        public static string SAPIDocRules_Title {
            get {
                return ResourceManager.GetString("SAPIDocRules_Title", resourceCulture);
            }
        }
        
        public static string SAPIDocRulesDescription {
            get {
                return ResourceManager.GetString("SAPIDocRulesDescription", resourceCulture);
            }
        }
        
        public static string SAPIDocRulesLabelText {
            get {
                return ResourceManager.GetString("SAPIDocRulesLabelText", resourceCulture);
            }
        }
        
        public static string SAPIDocSearchMasterRadio {
            get {
                return ResourceManager.GetString("SAPIDocSearchMasterRadio", resourceCulture);
            }
        }
        
        public static string SAPIDocSegment {
            get {
                return ResourceManager.GetString("SAPIDocSegment", resourceCulture);
            }
        }
        
        public static string SAPIDocSegmentDotField {
            get {
                return ResourceManager.GetString("SAPIDocSegmentDotField", resourceCulture);
            }
        }
        
        public static string SAPIDocSelectSegmentError {
            get {
                return ResourceManager.GetString("SAPIDocSelectSegmentError", resourceCulture);
            }
        }
        
        public static string SAPIDocTypeName {
            get {
                return ResourceManager.GetString("SAPIDocTypeName", resourceCulture);
            }
        }
        
        public static string SAPIDocTypeNameLabel {
            get {
                return ResourceManager.GetString("SAPIDocTypeNameLabel", resourceCulture);
            }
        }
        
        public static string SAPIDocUseButtonText {
            get {
                return ResourceManager.GetString("SAPIDocUseButtonText", resourceCulture);
            }
        }
        
        public static string SAPIDocUseEmptyRadio {
            get {
                return ResourceManager.GetString("SAPIDocUseEmptyRadio", resourceCulture);
            }
        }
        
        public static string SAPIDocWhenNotFoundLabel {
            get {
                return ResourceManager.GetString("SAPIDocWhenNotFoundLabel", resourceCulture);
            }
        }
        
        public static string SaveLoginCheckText {
            get {
                return ResourceManager.GetString("SaveLoginCheckText", resourceCulture);
            }
        }
        
        public static string SegmentConcatenate {
            get {
                return ResourceManager.GetString("SegmentConcatenate", resourceCulture);
            }
        }
        
        public static string SegmentConcatenateGridLabel {
            get {
                return ResourceManager.GetString("SegmentConcatenateGridLabel", resourceCulture);
            }
        }
        
        public static string SegmentConcatenateWithSpaces {
            get {
                return ResourceManager.GetString("SegmentConcatenateWithSpaces", resourceCulture);
            }
        }
        
        public static string SegmentDescriptionGridLabel {
            get {
                return ResourceManager.GetString("SegmentDescriptionGridLabel", resourceCulture);
            }
        }
        
        public static string SegmentGridLabel {
            get {
                return ResourceManager.GetString("SegmentGridLabel", resourceCulture);
            }
        }
        
        public static string SegmentRulesGridLabel {
            get {
                return ResourceManager.GetString("SegmentRulesGridLabel", resourceCulture);
            }
        }
        
        public static string SegmentUseFirstOnly {
            get {
                return ResourceManager.GetString("SegmentUseFirstOnly", resourceCulture);
            }
        }
        
        public static string SelectFileButtonText {
            get {
                return ResourceManager.GetString("SelectFileButtonText", resourceCulture);
            }
        }
        
        public static string SelectNamedConnectionText {
            get {
                return ResourceManager.GetString("SelectNamedConnectionText", resourceCulture);
            }
        }
        
        public static string SelectTableInstructions {
            get {
                return ResourceManager.GetString("SelectTableInstructions", resourceCulture);
            }
        }
        
        public static string SelectTablesFromList {
            get {
                return ResourceManager.GetString("SelectTablesFromList", resourceCulture);
            }
        }
        
        public static string SelectTablesText {
            get {
                return ResourceManager.GetString("SelectTablesText", resourceCulture);
            }
        }
        
        public static string SelectTablesTitle {
            get {
                return ResourceManager.GetString("SelectTablesTitle", resourceCulture);
            }
        }
        
        public static string SeparatorBlankToolTipText {
            get {
                return ResourceManager.GetString("SeparatorBlankToolTipText", resourceCulture);
            }
        }
        
        public static string SeparatorComma {
            get {
                return ResourceManager.GetString("SeparatorComma", resourceCulture);
            }
        }
        
        public static string SeparatorExplainText {
            get {
                return ResourceManager.GetString("SeparatorExplainText", resourceCulture);
            }
        }
        
        public static string SeparatorFixedWidth {
            get {
                return ResourceManager.GetString("SeparatorFixedWidth", resourceCulture);
            }
        }
        
        public static string SeparatorMixedQuoteComma {
            get {
                return ResourceManager.GetString("SeparatorMixedQuoteComma", resourceCulture);
            }
        }
        
        public static string SeparatorNotFoundToolTipText {
            get {
                return ResourceManager.GetString("SeparatorNotFoundToolTipText", resourceCulture);
            }
        }
        
        public static string SeparatorQuoteComma {
            get {
                return ResourceManager.GetString("SeparatorQuoteComma", resourceCulture);
            }
        }
        
        public static string SeparatorTab {
            get {
                return ResourceManager.GetString("SeparatorTab", resourceCulture);
            }
        }
        
        public static string SeparatorText {
            get {
                return ResourceManager.GetString("SeparatorText", resourceCulture);
            }
        }
        
        public static string SeparatorUserDefined {
            get {
                return ResourceManager.GetString("SeparatorUserDefined", resourceCulture);
            }
        }
        
        public static string SequentialFieldsRadioText {
            get {
                return ResourceManager.GetString("SequentialFieldsRadioText", resourceCulture);
            }
        }
        
        public static string ServerLabelNoAccelerator {
            get {
                return ResourceManager.GetString("ServerLabelNoAccelerator", resourceCulture);
            }
        }
        
        public static string SharedConnectionNameLabel {
            get {
                return ResourceManager.GetString("SharedConnectionNameLabel", resourceCulture);
            }
        }
        
        public static string SharedConnectionText {
            get {
                return ResourceManager.GetString("SharedConnectionText", resourceCulture);
            }
        }
        
        public static string ShowAllTooltip {
            get {
                return ResourceManager.GetString("ShowAllTooltip", resourceCulture);
            }
        }
        
        public static string SortFieldColumnHeader {
            get {
                return ResourceManager.GetString("SortFieldColumnHeader", resourceCulture);
            }
        }
        
        public static string SortOrderColumnHeader {
            get {
                return ResourceManager.GetString("SortOrderColumnHeader", resourceCulture);
            }
        }
        
        public static string SortOrderInstructions {
            get {
                return ResourceManager.GetString("SortOrderInstructions", resourceCulture);
            }
        }
        
        public static string SortOrderText {
            get {
                return ResourceManager.GetString("SortOrderText", resourceCulture);
            }
        }
        
        public static string SqlServerPage_Title {
            get {
                return ResourceManager.GetString("SqlServerPage_Title", resourceCulture);
            }
        }
        
        public static string SqlText {
            get {
                return ResourceManager.GetString("SqlText", resourceCulture);
            }
        }
        
        public static string SqlTypePage_Custom {
            get {
                return ResourceManager.GetString("SqlTypePage_Custom", resourceCulture);
            }
        }
        
        public static string SqlTypePage_Generate {
            get {
                return ResourceManager.GetString("SqlTypePage_Generate", resourceCulture);
            }
        }
        
        public static string SqlTypePage_Label {
            get {
                return ResourceManager.GetString("SqlTypePage_Label", resourceCulture);
            }
        }
        
        public static string SqlTypePage_Title {
            get {
                return ResourceManager.GetString("SqlTypePage_Title", resourceCulture);
            }
        }
        
        public static string StopUsingAreYouSure {
            get {
                return ResourceManager.GetString("StopUsingAreYouSure", resourceCulture);
            }
        }
        
        public static string StopUsingNamedDatabaseConnection {
            get {
                return ResourceManager.GetString("StopUsingNamedDatabaseConnection", resourceCulture);
            }
        }
        
        public static string TableAliasErrorCaption {
            get {
                return ResourceManager.GetString("TableAliasErrorCaption", resourceCulture);
            }
        }
        
        public static string TableColumnHeader {
            get {
                return ResourceManager.GetString("TableColumnHeader", resourceCulture);
            }
        }
        
        public static string TableLabel {
            get {
                return ResourceManager.GetString("TableLabel", resourceCulture);
            }
        }
        
        public static string TableSelectionErrorCaption {
            get {
                return ResourceManager.GetString("TableSelectionErrorCaption", resourceCulture);
            }
        }
        
        public static string TableSelectionErrorMessage {
            get {
                return ResourceManager.GetString("TableSelectionErrorMessage", resourceCulture);
            }
        }
        
        public static string TableSelectionPage_Title {
            get {
                return ResourceManager.GetString("TableSelectionPage_Title", resourceCulture);
            }
        }
        
        public static string TableSelectionWarningCaption {
            get {
                return ResourceManager.GetString("TableSelectionWarningCaption", resourceCulture);
            }
        }
        
        public static string TableSelectionWarningMessage {
            get {
                return ResourceManager.GetString("TableSelectionWarningMessage", resourceCulture);
            }
        }
        
        public static string TablesJoinsText {
            get {
                return ResourceManager.GetString("TablesJoinsText", resourceCulture);
            }
        }
        
        public static string TablesText {
            get {
                return ResourceManager.GetString("TablesText", resourceCulture);
            }
        }
        
        public static string tempString {
            get {
                return ResourceManager.GetString("tempString", resourceCulture);
            }
        }
        
        public static string TestButtonText {
            get {
                return ResourceManager.GetString("TestButtonText", resourceCulture);
            }
        }
        
        public static string TestButtonTextNoAccelerator {
            get {
                return ResourceManager.GetString("TestButtonTextNoAccelerator", resourceCulture);
            }
        }
        
        public static string TestConnectionButtonText {
            get {
                return ResourceManager.GetString("TestConnectionButtonText", resourceCulture);
            }
        }
        
        public static string TextColumnWidthsPage_Title {
            get {
                return ResourceManager.GetString("TextColumnWidthsPage_Title", resourceCulture);
            }
        }
        
        public static string TextConnectionPage_Title {
            get {
                return ResourceManager.GetString("TextConnectionPage_Title", resourceCulture);
            }
        }
        
        public static string TextFile_Prompt {
            get {
                return ResourceManager.GetString("TextFile_Prompt", resourceCulture);
            }
        }
        
        public static string TextFileFormatPage_Title {
            get {
                return ResourceManager.GetString("TextFileFormatPage_Title", resourceCulture);
            }
        }
        
        public static string TextFileText {
            get {
                return ResourceManager.GetString("TextFileText", resourceCulture);
            }
        }
        
        public static string ToolTipAddJoinCondition {
            get {
                return ResourceManager.GetString("ToolTipAddJoinCondition", resourceCulture);
            }
        }
        
        public static string ToolTipAddSegmentRule {
            get {
                return ResourceManager.GetString("ToolTipAddSegmentRule", resourceCulture);
            }
        }
        
        public static string ToolTipDelete {
            get {
                return ResourceManager.GetString("ToolTipDelete", resourceCulture);
            }
        }
        
        public static string ToolTipDeleteSegmentRule {
            get {
                return ResourceManager.GetString("ToolTipDeleteSegmentRule", resourceCulture);
            }
        }
        
        public static string ToolTipInsert {
            get {
                return ResourceManager.GetString("ToolTipInsert", resourceCulture);
            }
        }
        
        public static string ToolTipMoveDown {
            get {
                return ResourceManager.GetString("ToolTipMoveDown", resourceCulture);
            }
        }
        
        public static string ToolTipMoveUp {
            get {
                return ResourceManager.GetString("ToolTipMoveUp", resourceCulture);
            }
        }
        
        public static string ToolTipNewRecordSet {
            get {
                return ResourceManager.GetString("ToolTipNewRecordSet", resourceCulture);
            }
        }
        
        public static string ToolTipRefreshFields {
            get {
                return ResourceManager.GetString("ToolTipRefreshFields", resourceCulture);
            }
        }
        
        public static string ToolTipSelectComparisonDataType {
            get {
                return ResourceManager.GetString("ToolTipSelectComparisonDataType", resourceCulture);
            }
        }
        
        public static string ToolTipSelectGroupOperator {
            get {
                return ResourceManager.GetString("ToolTipSelectGroupOperator", resourceCulture);
            }
        }
        
        public static string ToolTipSelectJoinType {
            get {
                return ResourceManager.GetString("ToolTipSelectJoinType", resourceCulture);
            }
        }
        
        public static string ToolTipSelectLeftOperand {
            get {
                return ResourceManager.GetString("ToolTipSelectLeftOperand", resourceCulture);
            }
        }
        
        public static string ToolTipSelectOperator {
            get {
                return ResourceManager.GetString("ToolTipSelectOperator", resourceCulture);
            }
        }
        
        public static string ToolTipSelectRightOperand {
            get {
                return ResourceManager.GetString("ToolTipSelectRightOperand", resourceCulture);
            }
        }
        
        public static string ToolTipSelectSegmentField {
            get {
                return ResourceManager.GetString("ToolTipSelectSegmentField", resourceCulture);
            }
        }
        
        public static string ToolTipSortAllAscending {
            get {
                return ResourceManager.GetString("ToolTipSortAllAscending", resourceCulture);
            }
        }
        
        public static string ToolTipSortAllDescending {
            get {
                return ResourceManager.GetString("ToolTipSortAllDescending", resourceCulture);
            }
        }
        
        public static string ToolTipSortAscending {
            get {
                return ResourceManager.GetString("ToolTipSortAscending", resourceCulture);
            }
        }
        
        public static string ToolTipSortDescending {
            get {
                return ResourceManager.GetString("ToolTipSortDescending", resourceCulture);
            }
        }
        
        public static string ToUseFieldsLabel {
            get {
                return ResourceManager.GetString("ToUseFieldsLabel", resourceCulture);
            }
        }
        
        public static string ToUseTablesLabel {
            get {
                return ResourceManager.GetString("ToUseTablesLabel", resourceCulture);
            }
        }
        
        public static string TypeColumnHeader {
            get {
                return ResourceManager.GetString("TypeColumnHeader", resourceCulture);
            }
        }
        
        public static string TypePromptText {
            get {
                return ResourceManager.GetString("TypePromptText", resourceCulture);
            }
        }
        
        public static string UDL_File {
            get {
                return ResourceManager.GetString("UDL_File", resourceCulture);
            }
        }
        
        public static string UDL_Text {
            get {
                return ResourceManager.GetString("UDL_Text", resourceCulture);
            }
        }
        
        public static string UDLConnectionPage_Title {
            get {
                return ResourceManager.GetString("UDLConnectionPage_Title", resourceCulture);
            }
        }
        
        public static string UniversalDataLinkFile {
            get {
                return ResourceManager.GetString("UniversalDataLinkFile", resourceCulture);
            }
        }
        
        public static string UnknownText {
            get {
                return ResourceManager.GetString("UnknownText", resourceCulture);
            }
        }
        
        public static string UpdateFilterCaption {
            get {
                return ResourceManager.GetString("UpdateFilterCaption", resourceCulture);
            }
        }
        
        public static string UpdateFilterMessage {
            get {
                return ResourceManager.GetString("UpdateFilterMessage", resourceCulture);
            }
        }
        
        public static string UseExistingConnection {
            get {
                return ResourceManager.GetString("UseExistingConnection", resourceCulture);
            }
        }
        
        public static string UseHeader {
            get {
                return ResourceManager.GetString("UseHeader", resourceCulture);
            }
        }
        
        public static string UserNameLabel {
            get {
                return ResourceManager.GetString("UserNameLabel", resourceCulture);
            }
        }
        
        public static string UserOrSystemDataSource {
            get {
                return ResourceManager.GetString("UserOrSystemDataSource", resourceCulture);
            }
        }
        
        public static string ViewData_Title {
            get {
                return ResourceManager.GetString("ViewData_Title", resourceCulture);
            }
        }
        
        public static string ViewDataText {
            get {
                return ResourceManager.GetString("ViewDataText", resourceCulture);
            }
        }
        
        public static string ViewFields_Title {
            get {
                return ResourceManager.GetString("ViewFields_Title", resourceCulture);
            }
        }
        
        public static string ViewFileButtonText {
            get {
                return ResourceManager.GetString("ViewFileButtonText", resourceCulture);
            }
        }
        
        public static string ViewTableDataTitleFormat {
            get {
                return ResourceManager.GetString("ViewTableDataTitleFormat", resourceCulture);
            }
        }
        
        public static string ViewViewDataTitleFormat {
            get {
                return ResourceManager.GetString("ViewViewDataTitleFormat", resourceCulture);
            }
        }

        public static string WindowsSystemDefault {
            get {
                return ResourceManager.GetString("WindowsSystemDefault", resourceCulture);
            }
        }
    }
}
