using System;
using System.Globalization;
using System.Windows.Input;
using Dravevio.NextGenAP.Controls.Abstract;

namespace Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.DoubleIoElements
{
    /// <summary>A numeric block IO element: a system input of the palette, or a numeric pin of a block. Shows its live value.</summary>
    public class NumericIoElement : BaseBlockIoElement
    {
        private double value;

        private bool hasValue;

        public override Type DataType => typeof(double);

        /// <summary>Gets or sets the value (live from the drive, or the constant's value).</summary>
        public double Value
        {
            get { return value; }
            set
            {
                this.value = value;
                hasValue = true;
                InvalidateVisual();
            }
        }

        protected override string Caption => hasValue ? DisplayName + " = " + value.ToString("G6", CultureInfo.CurrentCulture) : DisplayName;
    }

    /// <summary>A numeric constant; when focused in a diagram, typed digits followed by Enter change it.</summary>
    public class ConstantNumericIoElement : NumericIoElement
    {
        private double constantValue;

        private string editText;

        public ConstantNumericIoElement()
        {
            Focusable = true;
            ConstantValue = 0;
        }

        /// <summary>Gets or sets the value the next program written uses.</summary>
        public double ConstantValue
        {
            get { return constantValue; }
            set
            {
                constantValue = value;
                UserValue = value;
                Value = value;
            }
        }

        /// <summary>Gets or sets the value the user typed.</summary>
        public double UserValue { get; set; }

        protected override string Caption => editText == null ? base.Caption : DisplayName + " = " + editText + "_";

        /// <summary>Applies the value the user typed.</summary>
        public void SetUserValue() => Value = UserValue;

        /// <summary>Keeps the applied value for the next program written.</summary>
        public void SendToDataLayer() => ConstantValue = Value;

        protected override void CopyTo(BaseElement copy)
        {
            base.CopyTo(copy);
            ((ConstantNumericIoElement)copy).ConstantValue = ConstantValue;
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            if (Block != null && e.Text.Length > 0 && "0123456789.-+eE".IndexOf(e.Text[0]) >= 0)
            {
                editText += e.Text;
                InvalidateVisual();
                e.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (editText == null || (e.Key != Key.Enter && e.Key != Key.Escape && e.Key != Key.Back))
            {
                return;
            }

            if (e.Key == Key.Enter && double.TryParse(editText, NumberStyles.Float, CultureInfo.InvariantCulture, out double typed))
            {
                UserValue = typed;
                SetUserValue();

                if (DisplayMode == IoDisplayMode.ReadWrite)
                {
                    SendToDataLayer();
                }
            }

            editText = e.Key == Key.Back && editText.Length > 1 ? editText.Substring(0, editText.Length - 1) : null;
            InvalidateVisual();
            e.Handled = true;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            editText = null;
            InvalidateVisual();
        }
    }

    /// <summary>A numeric input bound to a drive parameter; a double click asks for the parameter.</summary>
    public class ParameterNumericIoElement : NumericIoElement, IParameterElement
    {
        /// <summary>Gets or sets the name of the drive parameter.</summary>
        public string ParameterName { get; set; }

        protected override string Caption => ParameterElement.Caption(this);

        protected override void CopyTo(BaseElement copy)
        {
            base.CopyTo(copy);
            ((ParameterNumericIoElement)copy).ParameterName = ParameterName;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) => ParameterElement.OnMouseDown(this, e, Block != null);
    }
}
