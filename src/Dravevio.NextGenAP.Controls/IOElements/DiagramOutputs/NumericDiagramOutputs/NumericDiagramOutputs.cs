using System;
using System.Windows.Input;
using Dravevio.NextGenAP.Controls.Abstract;

namespace Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.NumericDiagramOutputs
{
    /// <summary>A numeric diagram output (a system output of the drive).</summary>
    public class NumericDiagramOutput : BaseDiagramOutputElement
    {
        public override Type DataType => typeof(double);
    }

    /// <summary>A numeric output bound to a drive parameter; a double click asks for the parameter.</summary>
    public class ParameterNumericDiagramOutput : NumericDiagramOutput, IParameterElement
    {
        /// <summary>Gets or sets the name of the drive parameter.</summary>
        public string ParameterName { get; set; }

        protected override string Caption => ParameterElement.Caption(this);

        protected override void CopyTo(BaseElement copy)
        {
            base.CopyTo(copy);
            ((ParameterNumericDiagramOutput)copy).ParameterName = ParameterName;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) => ParameterElement.OnMouseDown(this, e, Host != null);
    }
}
