/*
 * Panel with double buffering switched on to reduce redraw flicker.
 */
using System.Runtime.Versioning;
using System.Windows.Forms;

namespace PGui;

[SupportedOSPlatform("windows")]
public class DoubleBufferedPanel : Panel
{
    public DoubleBufferedPanel()
    {
        DoubleBuffered = true;
    }
}
