using System;
using System.ComponentModel.Composition;
using Dravevio.NextGenAP.Core.Interfaces;

namespace Dravevio.NextGenAP.Core.Factories
{
    /// <summary>
    /// Exports a dialog window (IDialogWindow) as the view of a view model type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewDialogExportAttribute : ExportAttribute
    {
        public ViewDialogExportAttribute(Type viewModelType)
            : base(typeof(IDialogWindow))
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; }
    }
}
