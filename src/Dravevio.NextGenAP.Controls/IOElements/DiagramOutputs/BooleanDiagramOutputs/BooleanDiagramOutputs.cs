using System;
using System.Windows.Input;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.SequenceElements;

namespace Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs
{
    /// <summary>A boolean diagram output (a system output of the drive).</summary>
    public class BooleanDiagramOutput : BaseDiagramOutputElement
    {
        public override Type DataType => typeof(bool);
    }

    /// <summary>A boolean output bound to a drive parameter; a double click asks for the parameter.</summary>
    public class ParameterBooleanDiagramOutput : BooleanDiagramOutput, IParameterElement
    {
        /// <summary>Gets or sets the name of the drive parameter.</summary>
        public string ParameterName { get; set; }

        protected override string Caption => ParameterElement.Caption(this);

        protected override void CopyTo(BaseElement copy)
        {
            base.CopyTo(copy);
            ((ParameterBooleanDiagramOutput)copy).ParameterName = ParameterName;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) => ParameterElement.OnMouseDown(this, e, Host != null);
    }

    /// <summary>An output that switches the sequence to TargetState when the linked block output is true.</summary>
    public class StateTransitionDiagramOutput : BooleanDiagramOutput
    {
        private SequenceStateElement targetState;

        private SequenceStateElement parentState;

        /// <summary>Gets or sets the state the output switches to.</summary>
        public SequenceStateElement TargetState
        {
            get { return targetState; }
            set { targetState = value; InvalidateVisual(); }
        }

        /// <summary>
        /// Gets or sets the state whose diagram holds the output (for a palette output: the state that used it last);
        /// until set, the target state, since a state does not switch to itself.
        /// </summary>
        public SequenceStateElement ParentState
        {
            get { return parentState ?? targetState; }
            set { parentState = value; }
        }

        /// <summary>Gets the name: the target state with its order.</summary>
        public override string DisplayName
        {
            get { return targetState == null ? base.DisplayName : "\u2192 " + targetState.Order + ": " + targetState.DisplayName; }
            set { base.DisplayName = value; }
        }

        /// <summary>Gets the order of the target state.</summary>
        public override int Order
        {
            get { return targetState?.Order ?? base.Order; }
            set { base.Order = value; }
        }

        /// <summary>Sets the target state.</summary>
        public void ExecuteXml(SequenceStateElement state) => TargetState = state;

        protected override void CopyTo(BaseElement copy)
        {
            base.CopyTo(copy);
            ((StateTransitionDiagramOutput)copy).TargetState = targetState;
        }
    }
}
