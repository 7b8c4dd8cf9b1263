using System;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Enums;

namespace Dravevio.NextGenAP.Controls.Abstract
{
    /// <summary>How an IO element shows itself and whether the user may change it.</summary>
    public enum IoDisplayMode
    {
        ReadWrite,
        WriteOnly,
        VisualOnlyNoEnumerationAndTooltip
    }

    /// <summary>Base of the IO elements: block inputs and outputs, and diagram outputs.</summary>
    public abstract class BaseIoElement : BaseElement
    {
        private IoDisplayMode displayMode;

        protected BaseIoElement()
        {
            ToolTip = string.Empty;
        }

        protected override void OnToolTipOpening(System.Windows.Controls.ToolTipEventArgs e)
        {
            ToolTip = DisplayName;
            e.Handled = !IsEditable || string.IsNullOrEmpty(DisplayName);
        }

        /// <summary>Gets the type of the value: bool or double.</summary>
        public abstract Type DataType { get; }

        /// <summary>Gets or sets how the element shows itself; VisualOnlyNoEnumerationAndTooltip shows no tooltip and allows no edit.</summary>
        public IoDisplayMode DisplayMode
        {
            get { return displayMode; }
            set { displayMode = value; InvalidateVisual(); }
        }

        /// <summary>Gets or sets whether the element is offered in the palette.</summary>
        public new IoElementVisibility Visibility { get; set; }

        /// <summary>Gets a value indicating whether the user may edit the element.</summary>
        protected bool IsEditable => DisplayMode != IoDisplayMode.VisualOnlyNoEnumerationAndTooltip;

        protected override void CopyTo(BaseElement copy) => ((BaseIoElement)copy).Visibility = Visibility;
    }

    /// <summary>Base of the IO elements that sit in block pins: palette inputs, constants, parameters and the blocks' own pins.</summary>
    public abstract class BaseBlockIoElement : BaseIoElement, BlockIoPlaceholder
    {
        /// <summary>Gets the block whose pin holds the element, or null.</summary>
        public BlockElement Block { get; internal set; }

        /// <summary>Gets the IO element in this place: null for an empty input pin of a block, else the element itself.</summary>
        public BaseIoElement IoElement => IsPin ? null : this;

        /// <summary>Gets a value indicating whether this is an input pin of a block (its definition), not an element put into it.</summary>
        internal bool IsPin { get; set; }
    }

    /// <summary>Base of the diagram outputs that block outputs are linked to.</summary>
    public abstract class BaseDiagramOutputElement : BaseIoElement
    {
        /// <summary>Tells whether a block output may be linked to this output (the value types match).</summary>
        public virtual bool IsValidForBlockOutput(BaseIoElement blockOutput) => blockOutput != null && blockOutput.DataType == DataType;
    }

    /// <summary>Base of the function blocks.</summary>
    public abstract class BaseBlockElement : BaseElement
    {
        /// <summary>Gets or sets the drive's id of the block in the program (unique in a program).</summary>
        public uint BlockId { get; set; }
    }
}
