using System.Drawing;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>Marks a button whose action needs elevation with the shield icon before its text.</summary>
    public static class UACShieldSupport
    {
        public static void AddShieldToButton(Button button)
        {
            button.Image = new Bitmap(SystemIcons.Shield.ToBitmap(), 16, 16);
            button.TextImageRelation = TextImageRelation.ImageBeforeText;
        }

        public static void RemoveShieldFromButton(Button button)
        {
            button.Image = null;
            button.TextImageRelation = TextImageRelation.Overlay;
        }
    }
}
