using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Dravevio.NextGenAP.Controls.Abstract;

namespace Dravevio.NextGenAP.Controls.BlockElements
{
    /// <summary>A pin place of a block: holds the IO element put in it, or none (IoElement is null).</summary>
    public interface BlockIoPlaceholder
    {
        BaseIoElement IoElement { get; }
    }

    /// <summary>A function block: a header with its name, input pins on the left and the output pin on the right.</summary>
    public class BlockElement : BaseBlockElement
    {
        #region Fields

        private const double HeaderHeight = 22;

        private const double RowHeight = 22;

        private const double PinWidth = 90;

        private readonly List<BaseBlockIoElement> pins = new List<BaseBlockIoElement>();

        private readonly List<BaseBlockIoElement> slots = new List<BaseBlockIoElement>();

        private BaseBlockIoElement output;

        #endregion

        public BlockElement()
        {
            Width = 2 * PinWidth;
            Height = double.NaN;
        }

        #region Properties

        /// <summary>Gets the input pins as defined by the block library: name (DisplayName) and type (BooleanIoElement or NumericIoElement).</summary>
        public IReadOnlyList<BaseBlockIoElement> InputPins => pins;

        /// <summary>Gets what sits in each input pin: the element put in it, or the empty pin itself (whose IoElement is null).</summary>
        public IReadOnlyList<BaseBlockIoElement> InputPlaceholders => slots;

        /// <summary>Gets or sets the output pin; its IoElement is the output element itself.</summary>
        public BaseBlockIoElement OutputPlaceholder
        {
            get { return output; }
            set
            {
                Detach(output);
                output = value;
                Attach(output);
            }
        }

        /// <summary>Gets the output pin (same as OutputPlaceholder).</summary>
        public BaseBlockIoElement BlockIoPlaceholder => output;

        /// <summary>Gets the point where links leave the output pin, relative to the block.</summary>
        public Point OutputAnchor => new Point(2 * PinWidth, HeaderHeight + RowHeight / 2);

        protected override int VisualChildrenCount => slots.Count + (output == null ? 0 : 1);

        #endregion

        #region Methods

        /// <summary>Adds an input pin (a BooleanIoElement or NumericIoElement named after the pin).</summary>
        public void AddInputPin(BaseBlockIoElement pin)
        {
            pin.IsPin = true;
            pins.Add(pin);
            slots.Add(pin);
            Attach(pin);
        }

        /// <summary>
        /// Puts an IO element into an input pin, or empties the pin when element is null.
        /// An element held by another pin moves. Returns false when the value types do not match.
        /// </summary>
        public bool SetInput(int index, BaseBlockIoElement element)
        {
            BaseBlockIoElement pin = pins[index];

            if (element != null && (element.IsPin || element.DataType != pin.DataType))
            {
                return false;
            }

            element?.Block?.RemoveInput(element);
            BaseBlockIoElement old = slots[index];
            Detach(old);
            slots[index] = element ?? pin;
            Attach(slots[index]);
            return true;
        }

        /// <summary>Returns the index of the input pin at a point relative to the block, or -1.</summary>
        public int GetInputIndexAt(Point point)
        {
            int index = (int)Math.Floor((point.Y - HeaderHeight) / RowHeight);
            return point.X >= 0 && point.X <= PinWidth && point.Y >= HeaderHeight && index < slots.Count ? index : -1;
        }

        /// <summary>Gets the point where a link enters an input pin, relative to the block.</summary>
        public Point GetInputAnchor(int index) => new Point(0, HeaderHeight + (index + 0.5) * RowHeight);

        internal void RemoveInput(BaseBlockIoElement element)
        {
            int index = slots.IndexOf(element);

            if (index >= 0 && !element.IsPin)
            {
                SetInput(index, null);
            }
        }

        protected override void CopyTo(BaseElement copy)
        {
            var block = (BlockElement)copy;
            block.BlockId = BlockId;
            pins.ForEach(pin => block.AddInputPin((BaseBlockIoElement)pin.Clone()));
            block.OutputPlaceholder = (BaseBlockIoElement)output?.Clone();
        }

        protected override Visual GetVisualChild(int index) => index < slots.Count ? slots[index] : output;

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (BaseBlockIoElement child in slots)
            {
                child.Measure(new Size(PinWidth, RowHeight));
            }

            output?.Measure(new Size(PinWidth, RowHeight));
            return new Size(2 * PinWidth, HeaderHeight + Math.Max(1, slots.Count) * RowHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                slots[i].Arrange(new Rect(0, HeaderHeight + i * RowHeight, PinWidth, RowHeight));
            }

            output?.Arrange(new Rect(PinWidth, HeaderHeight, PinWidth, RowHeight));
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.DrawLine(new Pen(Brushes.DimGray, 1), new Point(0, HeaderHeight), new Point(RenderSize.Width, HeaderHeight));
        }

        private void Attach(BaseBlockIoElement element)
        {
            if (element == null)
            {
                return;
            }

            element.Block = this;
            element.Width = PinWidth;
            element.Height = RowHeight;
            AddVisualChild(element);
            InvalidateMeasure();
        }

        private void Detach(BaseBlockIoElement element)
        {
            if (element == null)
            {
                return;
            }

            RemoveVisualChild(element);
            element.Block = null;
            InvalidateMeasure();
        }

        #endregion
    }
}
