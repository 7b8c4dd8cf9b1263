/*
 * Shows three zoom buttons (+, -, Fit) over a diagram host in its adorner layer and keeps them at
 * the visible top left corner while the diagram scrolls. The constructor binds each button to a
 * zoom call on the host. Refresh finds every such adorner on a host and invalidates its arrange.
 * ArrangeOverride then works out where the scroll viewer's origin lies in host coordinates and
 * places the panel 4 pixels inside it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Dravevio.NextGenAP.Controls.Hosts.CustomAdorners
{
    /// <summary>Zoom buttons that stay in the visible top left corner of a diagram.</summary>
    public class CanvasButtonsAdorner : Adorner
    {
        private readonly StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };

        public CanvasButtonsAdorner(DiagramHost host)
            : base(host)
        {
            panel.Children.Add(CreateButton("+", () => host.Zoom(1.25)));
            panel.Children.Add(CreateButton("-", () => host.Zoom(0.8)));
            panel.Children.Add(CreateButton("Fit", host.ZoomToFit));
            AddVisualChild(panel);
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>Moves the buttons of the diagram into its visible area (after a scroll).</summary>
        public static void Refresh(DiagramHost host)
        {
            foreach (CanvasButtonsAdorner adorner in AdornerLayer.GetAdornerLayer(host)?.GetAdorners(host)?.OfType<CanvasButtonsAdorner>() ?? Enumerable.Empty<CanvasButtonsAdorner>())
            {
                adorner.InvalidateArrange();
            }
        }

        protected override Visual GetVisualChild(int index) => panel;

        protected override Size MeasureOverride(Size constraint)
        {
            // Measuring without limits lets the buttons take their natural size; the adorner's own
            // size is the panel's desired size.
            panel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return panel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var viewer = AdornedElement.GetParent<ScrollViewer>();
            // Example: scrolled by (120, 30), the viewer origin maps to (120, 30) in the host, so
            // the panel goes to (124, 34); without a viewer, or with a negative offset, each
            // coordinate is clamped to 0, giving (4, 4).
            Point corner = viewer == null ? new Point() : viewer.TranslatePoint(new Point(), AdornedElement);
            panel.Arrange(new Rect(new Point(Math.Max(0, corner.X) + 4, Math.Max(0, corner.Y) + 4), panel.DesiredSize));
            return finalSize;
        }

        private static Button CreateButton(string text, Action action)
        {
            var button = new Button { Content = text, MinWidth = 24, Margin = new Thickness(0, 0, 2, 0), Focusable = false };
            button.Click += (sender, e) => action();
            return button;
        }
    }
}
