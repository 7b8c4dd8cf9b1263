/*
 * Declares a ushort-backed enum, nested in MainViewModel, that names three kinds of parameter.
 */
using Dravevio.NextGenAP.Core.Models;
using Core.Lib.Interface;

namespace Dravevio.NextGenAP.App.ViewModels
{
    /// <summary>
    /// Main View Model
    /// </summary>
    public partial class MainViewModel : ProgressViewModel, IPrintable, IPrintableContentSelection, IPrintableUserParameters
    {
        #region Parameter Type

        /// <summary>
        /// Kind of a parameter
        /// </summary>
        public enum ParameterType : ushort
        {
            /// <summary>
            /// Numbering starts at 1, so a default-initialized ParameterType holds 0, which matches
            /// no named member.
            /// </summary>
            Parameter = 1,
            ParameterPointer = 2,
            ParameterBitPointer = 3,
        }

        #endregion Parameter Type
    }
}
