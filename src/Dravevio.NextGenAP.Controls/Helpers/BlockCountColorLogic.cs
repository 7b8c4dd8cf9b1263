using System.Windows.Media;

namespace Dravevio.NextGenAP.Controls.Helpers
{
    /// <summary>Colors of the block count indicator.</summary>
    public static class BlockCountColorLogic
    {
        /// <summary>Returns the text color that warns that the block count exceeds the limit (on a light background).</summary>
        public static Color GetTextColorLightCore() => Color.FromRgb(0xD0, 0x20, 0x20);
    }
}
