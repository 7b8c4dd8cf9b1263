using System.Windows.Media;

namespace Dravevio.NextGenAP.Controls.Resources
{
    /// <summary>Shared drawing resources.</summary>
    public static class ResourceConstants
    {
        /// <summary>Gets the typeface of the texts drawn by the controls.</summary>
        public static Typeface DefaultTypeface { get; } = new Typeface("Segoe UI");
    }
}
