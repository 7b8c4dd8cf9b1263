using System;
using System.Windows.Input;
using Dravevio.NextGenAP.Controls.Abstract;

namespace Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.BooleanIoElements
{
    /// <summary>A boolean block IO element: a system input of the palette, or a boolean pin of a block. Shows its live value.</summary>
    public class BooleanIoElement : BaseBlockIoElement
    {
        private bool value;

        private bool hasValue;

        public override Type DataType => typeof(bool);

        /// <summary>Gets or sets the value (live from the drive, or the constant's value).</summary>
        public bool Value
        {
            get { return value; }
            set
            {
                this.value = value;
                hasValue = true;
                InvalidateVisual();
            }
        }

        protected override string Caption => hasValue ? DisplayName + " = " + (value ? "1" : "0") : DisplayName;
    }

    /// <summary>A boolean constant; a double click toggles it.</summary>
    public class ConstantBooleanIoElement : BooleanIoElement
    {
        private bool constantValue;

        public ConstantBooleanIoElement()
        {
            ConstantValue = false;
        }

        /// <summary>Gets or sets the value the next program written uses.</summary>
        public bool ConstantValue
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
        public bool UserValue { get; set; }

        /// <summary>Applies the value the user typed.</summary>
        public void SetUserValue() => Value = UserValue;

        /// <summary>Keeps the applied value for the next program written.</summary>
        public void SendToDataLayer() => ConstantValue = Value;

        protected override void CopyTo(BaseElement copy)
        {
            base.CopyTo(copy);
            ((ConstantBooleanIoElement)copy).ConstantValue = ConstantValue;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && Block != null)
            {
                UserValue = !UserValue;
                SetUserValue();

                if (DisplayMode == IoDisplayMode.ReadWrite)
                {
                    SendToDataLayer();
                }

                e.Handled = true;
            }
        }
    }

    /// <summary>A boolean input bound to a drive parameter; a double click asks for the parameter.</summary>
    public class ParameterBooleanIoElement : BooleanIoElement, IParameterElement
    {
        /// <summary>Gets or sets the name of the drive parameter.</summary>
        public string ParameterName { get; set; }

        protected override string Caption => ParameterElement.Caption(this);

        protected override void CopyTo(BaseElement copy)
        {
            base.CopyTo(copy);
            ((ParameterBooleanIoElement)copy).ParameterName = ParameterName;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) => ParameterElement.OnMouseDown(this, e, Block != null);
    }
}
