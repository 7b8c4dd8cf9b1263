using Dravevio.NextGenAP.Core.Models;

namespace Dravevio.NextGenAP.Controls.Models.Converters
{
    /// <summary>Tells which tab the work mode allows: editing (edit, demo, offline, engineering...) or running (the drive holds the program: stopped, running, locked...).</summary>
    public static class WorkModeConverterHelper
    {
        /// <summary>Tells whether the edit tab can be used in the bound ApWorkMode.</summary>
        public static bool EditTabCanBeUsed(object value) => value is ApWorkMode mode && !IsRunMode(mode);

        /// <summary>Tells whether the run tab can be used in the bound ApWorkMode.</summary>
        public static bool RunTabCanBeUsed(object value) => value is ApWorkMode mode && IsRunMode(mode);

        private static bool IsRunMode(ApWorkMode mode)
        {
            switch (mode)
            {
                case ApWorkMode.Running:
                case ApWorkMode.Stopped:
                case ApWorkMode.Locked:
                case ApWorkMode.Diagnostic:
                case ApWorkMode.Commissioning:
                    return true;
                default:
                    return false;
            }
        }
    }
}
