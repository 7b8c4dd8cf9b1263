/*
 * Draws a text label for each horizontal bar group of a GroupedScrollViewer along its bottom edge.
 * Each group's width is its share of the total item count, spread over the viewer width minus two
 * 18-pixel bars. Each label starts at its group's left edge. Changes to the viewer's visibility or
 * to its group collection trigger a redraw. Example: counts 30 and 10 in a viewer 436 wide give
 * 400 to share, so the groups are 300 and 100 wide and the labels start at x 3 and 303.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Core.Lib.Extensions;

namespace Dravevio.NextGenAP.App.Controls
{
	internal partial class GroupBarLabelAdorner : Adorner
	{
		private readonly object adornedViewer;
		/// <summary>
		/// The element must be a GroupedScrollViewer, or the cast that subscribes to its group
		/// collection throws. Hit testing is off, so mouse input passes through the labels to the
		/// viewer.
		/// </summary>
		public GroupBarLabelAdorner(UIElement adornedElement) : base(adornedElement)
		{
			adornedViewer = adornedElement;
			IsHitTestVisible = false;
			adornedElement.IsVisibleChanged += OnAdornedElementIsVisibleChanged;
			((GroupedScrollViewer)adornedElement).HorizontalBarGroupDescriptions.CollectionChanged += OnGroupDescriptionsCollectionChanged;
		}
		private void OnAdornedElementIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => InvalidateVisual();
		/// <summary>
		/// Adds nothing when the element has no adorner layer above it.
		/// </summary>
		static public void Attach(object element)
		{
			AdornerLayer layer = AdornerLayer.GetAdornerLayer((Visual)element);
			if (layer != null)
				layer.Add(new GroupBarLabelAdorner((UIElement)element));
		}
		private void OnGroupDescriptionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => InvalidateVisual();
		protected override void OnRender(DrawingContext drawingContext)
		{
			if (!((UIElement)adornedViewer).IsVisible)
				return;

			GroupedScrollViewer viewer = (GroupedScrollViewer)adornedViewer;
			double totalItemsCount = viewer.HorizontalBarGroupDescriptions.Sum(group => group.ItemsCount);
			int barWidthAndHeight = 18;
			double scrollViewerWidth = viewer.IsVisible ? viewer.ActualWidth - barWidthAndHeight * 2 : 0;
			double scrollViewerHeight = viewer.ActualHeight;
			int textHeight = 17;
			// The outer transform moves the origin past the left 18-pixel bar and up by the
			// 17-pixel text height from the bottom, so the labels sit in a strip along the bottom
			// edge.
			drawingContext.PushTransform(new TranslateTransform(barWidthAndHeight, scrollViewerHeight - textHeight));
			SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(255, 3, 3, 3));
			double offset = 0;
			foreach (GroupDescription group in viewer.HorizontalBarGroupDescriptions)
			{
				// offset accumulates the group widths, so after this step it is the group's right
				// edge; the text drawn at -groupWidth + 3 then lands 3 pixels inside the group's
				// left edge.
				double groupWidth = group.ItemsCount / totalItemsCount * scrollViewerWidth;
				offset += groupWidth;
				drawingContext.PushTransform(new TranslateTransform(offset, 0));
				// The localized format string receives the group name as argument 0 and the item
				// count as argument 1.
				FormattedText text = new FormattedText(string.Format(StringTable.Texts.GetString(982), group.Name, group.ItemsCount), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Dravevio.NextGenAP.Controls.Resources.ResourceConstants.DefaultTypeface, 10, brush, this.GetPixelsPerDip());
				// MaxTextWidth cannot be negative, so a group narrower than 2 pixels gets a width
				// of zero.
				text.MaxTextWidth = Math.Max(0, groupWidth - 2);
				text.MaxTextHeight = textHeight;
				text.Trimming = TextTrimming.CharacterEllipsis;
				drawingContext.DrawText(text, new Point(-groupWidth + 3, 3));
				// Each per-group push is popped here, so the next group's offset starts again from
				// the outer transform.
				drawingContext.Pop();
			}
			drawingContext.Pop();
		}
	}
}
