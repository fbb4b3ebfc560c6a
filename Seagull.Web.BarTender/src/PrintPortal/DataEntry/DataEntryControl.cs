/*
 * Builds the model of one data-entry control from its XML form element. The element-based
 * constructor stores the archive, the form and data source elements, the reading order and the
 * temp path, then sets defaults. It then takes the ID from the DataSourceGUID attribute and
 * computes the bounding box from the position and reference point. Last, it calls ParseProperties
 * unless told not to. Controls can also be built empty through the parameterless constructor,
 * which only sets defaults. Extra per-control settings go into the dynamic Properties bag.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Design;
using System.Dynamic;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.Linq;
using Newtonsoft.Json;
using Seagull.Forms;
using Seagull.IO;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public partial class DataEntryControl
    {

        protected XArchive _documentArchive;
        /// <summary>
        /// CalculateDimensions reads this element, so it must be assigned before that method runs.
        /// </summary>
        protected XElement _dataEntryFormElement;
        protected XElement _dataSourceElement;
        protected ReadingOrders? _defaultReadingOrder;

        #region Properties

        private static CultureInfo _installedCultureInfo;

        public Guid ID { get; set; }
        public int TabIndex { get; set; }

        /// <summary>
        /// Value is left out of JSON serialization, while the other public properties are written.
        /// </summary>
        [JsonIgnore]
        public string Value { get; set; }
        public string Name { get; set; }
        public string QueryPromptName { get; set; }

        public int Top { get; set; }
        public int Bottom { get; set; }
        public int Left { get; set; }
        public int Right { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public bool TapStop { get; set; }
        public bool TreatEnterKeyAsTab { get; set; }
        public bool TabOnArrowKey { get; set; }
        public bool TabOnMaxChars { get; set; }
        public bool TabOnBarcodeScannerInput { get; set; }

        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }
        public string HelpText { get; set; }

        /// <summary>
        /// An ExpandoObject, so members can be added at run time without declaring them on the
        /// class.
        /// </summary>
        public dynamic Properties { get; set; }

        public string TempFilesPath { get; set; }
        public bool IsLinkedControl { get; set; }
        public bool IsDatabaseFieldReferenced { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Chains to the full constructor with parseProperties set to true.
        /// </summary>
        public DataEntryControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, ReadingOrders? defaultReadingOrder, string tempFilesPath)
            : this(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath, true)
        {
        }

        /// <summary>
        /// The fields are assigned first because CalculateDimensions and the parse step read them.
        /// ID is set before ParseProperties is called.
        /// </summary>
        public DataEntryControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, ReadingOrders? defaultReadingOrder, string tempFilesPath, bool parseProperties)
        {

            _documentArchive = documentArchive;
            _dataEntryFormElement = dataEntryFormElement;
            _dataSourceElement = dataSourceElement;
            _defaultReadingOrder = defaultReadingOrder;
            TempFilesPath = tempFilesPath;

            #region Defaults

            Name = _dataEntryFormElement.AttributeAsString("Name");
            QueryPromptName = String.Empty;
            // A control counts as linked when its form element carries a DataSourceGUID other than
            // Guid.Empty; that same attribute then becomes its ID below.
            IsLinkedControl = _dataEntryFormElement.AttributeAsGuid("DataSourceGUID", Guid.Empty) != Guid.Empty;
            Value = String.Empty;

            Top = 0;
            Bottom = 0;
            Left = 0;
            Right = 0;
            Width = 0;
            Height = 0;

            TapStop = false;

            TabIndex = 0;
            TreatEnterKeyAsTab = false;
            TabOnArrowKey = false;
            TabOnMaxChars = false;
            TabOnBarcodeScannerInput = false;

            //Generic defaults
            ForeColor = Color.Transparent;
            BackColor = Color.Transparent;
            HelpText = String.Empty;

            IsDatabaseFieldReferenced = false;

            //Initialize the properties dictionary
            Properties = new ExpandoObject();

            #endregion Defaults

            #region Additional actions

            //Update the GUID to the linked data source if linked
            ID = _dataEntryFormElement.AttributeAsGuid("DataSourceGUID", Guid.NewGuid());
            // This virtual call runs from the constructor, so an override executes before any
            // derived constructor body has run.
            CalculateDimensions();
            
            //Parse the properties to determine the specific control type
            //and set the value properly.
            if(parseProperties)
                ParseProperties();

            #endregion Additional actions

        }

        /// <summary>
        /// Leaves the archive and element fields null and ID at Guid.Empty, so CalculateDimensions
        /// cannot be used on an instance built this way.
        /// </summary>
        public DataEntryControl()
        {
            Name = String.Empty;
            QueryPromptName = String.Empty;
            IsLinkedControl = false;
            Value = String.Empty;

            Top = 0;
            Bottom = 0;
            Left = 0;
            Right = 0;
            Width = 0;
            Height = 0;

            TapStop = false;

            TabIndex = 0;
            TreatEnterKeyAsTab = false;
            TabOnArrowKey = false;
            TabOnMaxChars = false;
            TabOnBarcodeScannerInput = false;

            //Generic defaults
            ForeColor = Color.Transparent;
            BackColor = Color.Transparent;
            HelpText = String.Empty;

            IsDatabaseFieldReferenced = false;

            //Initialize the properties dictionary
            Properties = new ExpandoObject();
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Converts the element's anchor position into a top-left origin. Right and Bottom are then
        /// derived from that origin and the size.
        /// </summary>
        protected virtual void CalculateDimensions()
        {
            int left = _dataEntryFormElement.AttributeAsMeasurement("Position.X");
            int top = _dataEntryFormElement.AttributeAsMeasurement("Position.Y");

            int width = _dataEntryFormElement.AttributeAsMeasurement("Width");
            int height = _dataEntryFormElement.AttributeAsMeasurement("Height");

            string referencePoint = _dataEntryFormElement.AttributeAsString("ReferencePoint", "TopLeft");

            // Shifts left by the horizontal anchor. For "Center" with X=100 and Width=40, left
            // becomes 80; integer division makes Width=41 shift by 20 as well. A ReferencePoint
            // value outside the nine listed names matches no case, so it is treated like TopLeft.
            switch (referencePoint)
            {
                case "TopLeft":
                case "CenterLeft":
                case "BottomLeft":
                    break;

                case "TopCenter":
                case "Center":
                case "BottomCenter":
                    left -= width / 2;
                    break;

                case "TopRight":
                case "CenterRight":
                case "BottomRight":
                    left -= width;
                    break;
            }

            // Shifts top by the vertical anchor. For "Center" with Y=50 and Height=20, top becomes
            // 40; for a "Bottom…" anchor, the full height is subtracted.
            switch (referencePoint)
            {
                case "TopLeft":
                case "TopCenter":
                case "TopRight":
                    break;

                case "CenterLeft":
                case "Center":
                case "CenterRight":
                    top -= height / 2;
                    break;

                case "BottomLeft":
                case "BottomCenter":
                case "BottomRight":
                    top -= height;
                    break;
            }


            // Continuing the Center example gives Left=80, Right=120, Top=40, Bottom=60. Right and
            // Bottom are always the origin plus the size.
            Width = width;
            Height = height;

            Top = top;
            Bottom = Top + Height;

            Left = left;
            Right = Left + Width;
        }

        #endregion
    }
}
