using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System;
using System.Resources;
using System.Threading;
using Seagull.BtSystem.BtStringResources;
using Seagull.BtSystem.DevExpressUtil;
using Seagull.BtSystem.UI;

namespace BatchMaker
{
    public static class GeneralPreferences
    {
        #region Variables

        private static CultureInfo m_currentCulture;

        #endregion

        #region Events

        public static event DelegateCulture LanguageChanging;

        public static event DelegateCulture LanguageChanged;

        public static event DelegateCulture BeforeLanguageChanging;

        #endregion

        #region Constructor

        static GeneralPreferences()
        {
            m_currentCulture = CultureInfo.CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = m_currentCulture;
            LoadFromRegistry();
            DevExpress.XtraGrid.Localization.GridLocalizer.Active = new SGridLocalizer();
            DevExpress.XtraEditors.Controls.Localizer.Active = new SLocalizer();
        }

        #endregion

        #region Methods

        public static void LoadFromRegistry()
        {
            try
            {
                CultureInfo culture = UiHelper.CurrentCulture;

                if (culture != null)
                {
                    CurrentCulture = culture;
                }
            }
            catch { }
        }

        #endregion

        #region Properties

        public static CultureInfo CurrentCulture
        {
            get { return m_currentCulture; }
            set
            {
                try
                {
                    bool thereIsChanging = !(m_currentCulture.LCID == value.LCID);
                    if (thereIsChanging && BeforeLanguageChanging != null)
                    {
                        BeforeLanguageChanging(value);
                    }
                    m_currentCulture = value;
                    Thread.CurrentThread.CurrentUICulture = m_currentCulture;
                    BtStrings.Culture = m_currentCulture;
                    Thread.CurrentThread.CurrentCulture = m_currentCulture;
                    Application.CurrentCulture = m_currentCulture;
                    UiHelper.SetCultureRegistryValue(m_currentCulture);
                    if (thereIsChanging && LanguageChanging != null)
                    {
                        LanguageChanging(m_currentCulture);
                    }
                    if (thereIsChanging && LanguageChanged != null)
                    {
                        LanguageChanged(m_currentCulture);
                    }
                }
                catch (Exception) { }
            }
        }

        #endregion
    }

    /// <summary>
    /// Delegate declaration.
    /// </summary>
    public delegate void DelegateCulture(CultureInfo culture);

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum MediaHandlingAction
    {
        btMHDriverSettings,

        btMHPageBreak,

        btMHPause,

        btMHWaitForLabelTakenSensor,

        btMHCutAndPause,

        btMHCut,
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum MediaHandlingDataItemType
    {
        btMHDatabaseField,

        btMHNamedSubString,

        btMHNamedObject,
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum MediaHandlingOccurrence
    {
        btMHAtEndOfPrintJob,

        btMHAfterEveryPage,

        btMHAfterEveryRecord,

        btMHAfterIdenticalCopies,

        btMHAfterDataChange,

        btMHAfterNumberOfLabels,
    }

    [Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum PagesTypePageLabelObjectSubStringType
    {
        
        [System.Xml.Serialization.XmlEnumAttribute("Screen Data")]
        ScreenData = 0,
        
        [System.Xml.Serialization.XmlEnumAttribute("Database Field")]
        DatabaseField = 1,
        
        Date = 2,
        
        Time = 3,
        
        [System.Xml.Serialization.XmlEnumAttribute("Label Object String")]
        LabelObjectString = 4,
        
        [System.Xml.Serialization.XmlEnumAttribute("Printer Code Template Field")]
        PrinterCodeTemplateField = 5,
        
        [System.Xml.Serialization.XmlEnumAttribute("Visual Basic Script")]
        VisualBasicScript = 6,
        
        [System.Xml.Serialization.XmlEnumAttribute("Prompt At Print")]
        PromptAtPrint = 7,
        
        [System.Xml.Serialization.XmlEnumAttribute("Disk Wizard")]
        DiskWizard = 8,
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    public enum PagesTypePageMediaHandlingAction
    {
        Pause,

        WaitForLabelTakenSensor,

        Cut,

        CutAndPause,
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    public enum PagesTypePageStatus
    {
        Spooled,

        Printed,

        Failed,

        Unknown,
    }

    public enum PrintMessageTypesToShow
    {
        Errors, // 0
        ErrorsWarnings, // 1
        ErrorsWarningsInformation, // 2
    }
}
