/*
 * Loads the embedded 微信支付.png as a new Bitmap on every access.
 */
using System.Drawing;

namespace Tuji.Properties
{
    internal static class Resources
    {
        // 微信支付图标（嵌入的 Resources/微信支付.png）
        internal static Bitmap 微信支付 => new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("Tuji.Properties.微信支付.png"));
    }
}
