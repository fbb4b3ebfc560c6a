// Stand-in for DevExpress.Utils (DevExpress WinForms utilities, not served): the appearance, format and mouse-event
// types the grid stand-in uses.
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        False,
        Default
    }

    public enum FormatType
    {
        Numeric
    }

    public enum HorzAlignment
    {
        Default,
        Center,
        Far
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
    }

    /// <summary>How a grid part, column cell or editor is drawn: its font (the default font until set) and text alignment.</summary>
    public class AppearanceObject
    {
        private Font _font;

        public Font Font
        {
            get { return _font ?? Control.DefaultFont; }
            set { _font = value; }
        }

        public TextOptions TextOptions { get; } = new TextOptions();
    }

    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
    }

    /// <summary>Mouse arguments a handler marks Handled to stop the grid's own handling of the press.</summary>
    public class DXMouseEventArgs : MouseEventArgs
    {
        public DXMouseEventArgs(MouseButtons buttons, int clicks, int x, int y, int delta)
            : base(buttons, clicks, x, y, delta)
        {
        }

        public bool Handled { get; set; }
    }
}
