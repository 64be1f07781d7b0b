// Stand-in for the Sunny.UI control library (SunnyUI is not served here): thin subclasses of the
// WinForms controls, with only the members that SpideTools' forms set or call.
using System.Drawing;
using System.Windows.Forms;

namespace Sunny.UI
{
    public enum UIStyle
    {
        Custom
    }

    public class UIForm : Form
    {
        public StringAlignment TextAlignment { get; set; }

        public Rectangle ZoomScaleRect { get; set; }
    }

    public class UILabel : Label
    {
    }

    public class UIButton : Button
    {
        public Font TipsFont { get; set; }
    }

    public class UIDataGridView : DataGridView
    {
        public Color RectColor { get; set; }

        public Color ScrollBarBackColor { get; set; }

        public Color ScrollBarColor { get; set; }

        public Color ScrollBarRectColor { get; set; }

        public bool ScrollBarStyleInherited { get; set; }

        public int SelectedIndex { get; set; }

        public Color StripeOddColor { get; set; }

        public UIStyle Style { get; set; }
    }

    public static class UILocalize
    {
        public static string InfoTitle = "提示";
    }

    public static class UIMessageBox
    {
        public static void Show(string text, string title)
        {
            MessageBox.Show(text, title);
        }
    }
}
