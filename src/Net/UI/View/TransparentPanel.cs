using System.Windows.Forms;

namespace Net.UI.View
{
    /// <summary>
    /// A panel whose background shows what lies behind it.
    /// </summary>
    public class TransparentPanel : Panel
    {
        public TransparentPanel()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = System.Drawing.Color.Transparent;
        }
    }
}
