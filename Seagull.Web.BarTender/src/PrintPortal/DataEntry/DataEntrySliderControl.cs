/*
 * Describes a slider input on a data-entry form, built from the form XML element. ParseProperties
 * runs the base parsing first and then reads the slider attributes into Properties, falling back
 * to defaults when an attribute is missing or unknown. The last step stores the display size. That
 * size is measured lazily from the MaximumValue text in the control's font and cached in
 * _requiredDisplaySize. The input element's client ID is this control's ID plus a fixed suffix.
 */
using Seagull.Forms;
using Seagull.IO;
using System.Drawing;
using System.Linq.Expressions;
using System.Web.UI.WebControls;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
	public class DataEntrySliderControl : DataEntryControl
	{
		#region Public methods

		public DataEntrySliderControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, DataEntryControl.ReadingOrders defaultReadingOrder, string tempFilesPath)
			: base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
		{
			// A zero size means "not yet measured". RequiredDisplaySize checks for it to decide
			// whether to run the text measurement.
			_requiredDisplaySize = new Size(0, 0);
		}

		public override bool IsInputControl()
		{
			return true;
		}

		public override string GetInputControlClientID()
		{
			// The input element's client ID is the control ID with "_I" appended. For example, ID
			// "Slider1" gives "Slider1_I".
			return this.ID.ToString() + "_I";
		}

		#endregion  // Public methods

		#region Protected members

		// Parses all properties into the Properties dictionary.
		protected override void ParseProperties()
		{
			// The base parse runs first, so the inherited font properties that RequiredDisplaySize
			// reads are set before the size is measured at the end of this method.
			base.ParseProperties();

			Properties.MinimumValue = 0;	// set a default before the next call
			Properties.MaximumValue = 100;	// set a default before the next call
			Properties.TickMarks = SliderTickMark.None; // set a default before the next call
			Properties.IsVertical = false;	// set a default before the next call

			// default for DisplayPadding
			Properties.DisplayPadding = 0;

			// default for AutosizeDisplay
			Properties.AutosizeDisplay = true;

			// default for DisplayWidth
			Properties.DisplayWidth = 0;

			// default for ReadOnly
			Properties.ReadOnly = _dataEntryFormElement.AttributeAsBool("ReadOnly", false);

			// default for TickInterval
			Properties.TickInterval = _dataEntryFormElement.AttributeAsInt("TickInterval", 10);

			// default for Orientation
			var orientation = _dataEntryFormElement.AttributeAsString("Orientation", "Horizontal");
			// Orientation must be parsed before TickMarks, because the TickMarks fallback depends
			// on IsVertical.
			switch (orientation)
			{
				case "Vertical":
					Properties.IsVertical = true;
					break;
				default:  // Horizontal
					Properties.IsVertical = false;
					break;
			}

			// default for TickMarks
			switch (_dataEntryFormElement.AttributeAsString("TickMarks", ""))
			{
				case "None":
					Properties.TickMarks = SliderTickMark.None;
					break;
				case "Top":
					Properties.TickMarks = SliderTickMark.Top;
					break;
				case "Bottom":
					Properties.TickMarks = SliderTickMark.Bottom;
					break;
				case "Left":
					Properties.TickMarks = SliderTickMark.Left;
					break;
				case "Right":
					Properties.TickMarks = SliderTickMark.Right;
					break;
				case "BothSides":
					Properties.TickMarks = SliderTickMark.BothSides;
					break;
				// A missing or unrecognised TickMarks value falls back by orientation. With no
				// TickMarks attribute and Orientation "Vertical", ticks go on the Right; otherwise
				// they go on the Bottom.
				default:
					// Determine the tick marks based on the Orientation setting
					if (Properties.IsVertical)
					{ 
						Properties.TickMarks = SliderTickMark.Right;
					}
					else
					{ 
						Properties.TickMarks = SliderTickMark.Bottom;
					}
					break;
			}

			// default for MinimumValue
			Properties.MinimumValue = _dataEntryFormElement.AttributeAsInt("MinimumValue", 0);

			// default for MaximumValue
			Properties.MaximumValue = _dataEntryFormElement.AttributeAsInt("MaximumValue", 100);

			// Any value other than "NumberInput" or "None", including a missing attribute, gives
			// Text. The position of the default label inside the switch does not change this.
			switch (_dataEntryFormElement.AttributeAsString("DisplayType", ""))
			{
				default: // Text
					Properties.DisplayType = SliderDisplayType.Text;
					break;
				case "NumberInput":
					Properties.DisplayType = SliderDisplayType.NumberInput;
					break;
				case "None":
					Properties.DisplayType = SliderDisplayType.None;
					break;
			}

			// Any value other than "Below", "Above" or "Left", including a missing one, places the
			// display on the Right.
			switch (_dataEntryFormElement.AttributeAsString("DisplayPosition", ""))
			{
				case "Below":
					Properties.DisplayPosition = SliderDisplayPosition.Below;
					break;
				case "Above":
					Properties.DisplayPosition = SliderDisplayPosition.Above;
					break;
				case "Left":
					Properties.DisplayPosition = SliderDisplayPosition.Left;
					break;
				default: // Right
					Properties.DisplayPosition = SliderDisplayPosition.Right;
					break;
			}

			// DisplayPadding
			Properties.DisplayPadding = _dataEntryFormElement.AttributeAsMeasurement("DisplayPadding");

			// AutosizeDisplay
			Properties.AutosizeDisplay = _dataEntryFormElement.AttributeAsBool("AutosizeDisplay", true);

			// DisplayWidth
			Properties.DisplayWidth = _dataEntryFormElement.AttributeAsMeasurement("DisplayWidth");

			// RequiredDisplaySize
			Properties.RequiredDisplaySize = this.RequiredDisplaySize;
		}

		// Gets the width and height required to display the slider
		protected Size RequiredDisplaySize
		{
			get
			{
				// The size is measured only once. After that the cached value is returned, even if
				// the font or MaximumValue changes later. If a measurement returned 0 by 0, it
				// would be repeated on the next read.
				if (_requiredDisplaySize.Width == 0 && _requiredDisplaySize.Height == 0)
				{
					var fontStyle = System.Drawing.FontStyle.Regular;
					// Weights above 400 count as bold. For example, 700 gives Bold and 400 stays
					// Regular.
					if (Properties.FontWeight > 400) fontStyle |= System.Drawing.FontStyle.Bold;
					if (Properties.FontItalic) fontStyle |= System.Drawing.FontStyle.Italic;
					if (Properties.FontUnderline) fontStyle |= System.Drawing.FontStyle.Underline;
					if (Properties.FontStrikeout) fontStyle |= System.Drawing.FontStyle.Strikeout;
					var displayFont = new System.Drawing.Font(Properties.FontName, (float)Properties.FontPointSize, fontStyle);
					// The display is sized to fit the text of MaximumValue. For example, a maximum
					// of 100 measures the string "100" in the configured font.
					_requiredDisplaySize = TextRenderer.MeasureText(Properties.MaximumValue.ToString(), displayFont);
				}

				return _requiredDisplaySize;
			}
		}
		#endregion // Protected members

		#region Private members

		private Size _requiredDisplaySize;

		#endregion // Private members
	}
}
