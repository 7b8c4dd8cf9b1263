using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.Resources;

namespace Dravevio.NextGenAP.Controls.Abstract
{
    /// <summary>Base of every element of the palettes, the diagrams and the sequence: a box with its name.</summary>
    public abstract class BaseElement : FrameworkElement
    {
        #region Fields

        private static readonly Brush SelectedBrush = Freeze(new SolidColorBrush(Color.FromRgb(0xB8, 0xD8, 0xF8)));

        private static readonly Brush HoveredBrush = Freeze(new SolidColorBrush(Color.FromRgb(0xFF, 0xF4, 0xB0)));

        private string displayName;

        private bool isSelected;

        private bool isUsed;

        private bool isHovered;

        private bool isActive;

        #endregion

        protected BaseElement()
        {
            Width = 120;
            Height = 24;
        }

        #region Properties

        /// <summary>Gets or sets the name shown in the element and in the palette.</summary>
        public virtual string DisplayName
        {
            get { return displayName; }
            set { displayName = value; InvalidateVisual(); }
        }

        /// <summary>Gets or sets the palette group.</summary>
        public string GroupName { get; set; }

        /// <summary>Gets or sets the order of the palette group (the smallest is expanded first).</summary>
        public int GroupOrder { get; set; }

        /// <summary>Gets or sets the order within the palette group.</summary>
        public int OrderInGroup { get; set; }

        /// <summary>Gets or sets the order (for sequence states: 0 = base state, 1..n = position in the sequence).</summary>
        public virtual int Order { get; set; }

        /// <summary>Gets or sets a value indicating whether the element is highlighted as selected.</summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; InvalidateVisual(); }
        }

        /// <summary>Gets or sets a value indicating whether a palette element is already used in the diagram.</summary>
        public bool IsUsed
        {
            get { return isUsed; }
            set { isUsed = value; InvalidateVisual(); }
        }

        /// <summary>Gets or sets a value indicating whether a dragged element hovers over this element.</summary>
        public bool IsHovered
        {
            get { return isHovered; }
            set { isHovered = value; InvalidateVisual(); }
        }

        /// <summary>Gets or sets a value indicating whether the drive runs this element right now.</summary>
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; InvalidateVisual(); }
        }

        /// <summary>Gets or sets the top left corner of the element in its diagram.</summary>
        public Point Position
        {
            get
            {
                double x = Canvas.GetLeft(this), y = Canvas.GetTop(this);
                return new Point(double.IsNaN(x) ? 0 : x, double.IsNaN(y) ? 0 : y);
            }

            set
            {
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
                Host?.Redraw();
            }
        }

        /// <summary>Gets the diagram that holds the element (null for palette elements).</summary>
        public DiagramHost Host { get; internal set; }

        /// <summary>Gets the text drawn in the box.</summary>
        protected virtual string Caption => DisplayName;

        /// <summary>Gets the fill of the selected element.</summary>
        protected virtual Brush SelectionBrush => SelectedBrush;

        #endregion

        #region Methods

        /// <summary>Creates a new element of the same type with the same definition data.</summary>
        public BaseElement Clone()
        {
            var copy = (BaseElement)Activator.CreateInstance(GetType(), true);
            copy.displayName = displayName;
            copy.GroupName = GroupName;
            copy.GroupOrder = GroupOrder;
            copy.OrderInGroup = OrderInGroup;
            copy.Order = Order;
            copy.Width = Width;
            copy.Height = Height;
            CopyTo(copy);
            return copy;
        }

        /// <summary>Copies the data of the derived type to a new copy.</summary>
        protected virtual void CopyTo(BaseElement copy)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var rect = new Rect(RenderSize);
            Brush fill = IsSelected ? SelectionBrush : IsHovered ? HoveredBrush : Brushes.White;
            drawingContext.DrawRectangle(fill, new Pen(IsActive ? Brushes.ForestGreen : Brushes.DimGray, IsActive ? 3 : 1), rect);
            DrawText(drawingContext, Caption, new Point(4, 3), rect.Width - 8, IsUsed ? Brushes.Gray : Brushes.Black);
        }

        /// <summary>Draws a line of text, trimmed to the given width.</summary>
        protected void DrawText(DrawingContext drawingContext, string text, Point origin, double maxWidth, Brush brush)
        {
            if (string.IsNullOrEmpty(text) || maxWidth <= 0)
            {
                return;
            }

            var formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                ResourceConstants.DefaultTypeface, 12, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip)
            {
                MaxTextWidth = maxWidth,
                MaxLineCount = 1,
                Trimming = TextTrimming.CharacterEllipsis
            };
            drawingContext.DrawText(formattedText, origin);
        }

        private static Brush Freeze(Brush brush)
        {
            brush.Freeze();
            return brush;
        }

        #endregion
    }
}
