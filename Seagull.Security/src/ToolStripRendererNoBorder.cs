/*
 * Renders tool strips like the base renderer, but draws no border.
 */
using System.Windows.Forms;

namespace Seagull.Security
{
    public class ToolStripRendererNoBorder : ToolStripRenderer
    {
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
        }
    }
}
