namespace Seagull.Framework.Controls
{
    using System.Windows.Forms;

    /// <summary>
    /// Professional (Visual Studio 2005 style) tool strip look with square ends, for tool strips
    /// docked inside panes.
    /// </summary>
    public class WhidbeyToolStripRenderer : ToolStripProfessionalRenderer
    {
        public WhidbeyToolStripRenderer()
        {
            RoundedEdges = false;
        }
    }
}
