/*
 * Keeps an observable list of group descriptions in step with a bindable source collection by
 * converting the source's items. Setting the source moves the change subscription from the old
 * collection to the new one and rebuilds the list. Later change notifications rebuild it again. On
 * first load the control also attaches a group bar label adorner to itself and rebuilds once more.
 */
using Dravevio.NextGenAP.App.Converters;
using Microsoft.Practices.Prism;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Dravevio.NextGenAP.App.Controls
{
	public partial class GroupedScrollViewer : ScrollViewer
	{
		#region Dependency Properties

		/// <summary>
		/// Any IEnumerable is accepted, but only collections implementing INotifyCollectionChanged
		/// trigger rebuilds after they are assigned.
		/// </summary>
		public static DependencyProperty HorizontalBarGroupDescriptionsSourceProperty =
			DependencyProperty.Register(nameof(HorizontalBarGroupDescriptionsSource), typeof(IEnumerable), typeof(GroupedScrollViewer), new PropertyMetadata(null, OnSourcePropertyChanged));

		#endregion

		#region Public Properties

		public ObservableCollection <GroupDescription> HorizontalBarGroupDescriptions { get; private set; }

		public IEnumerable HorizontalBarGroupDescriptionsSource
		{
			get { return GetValue(HorizontalBarGroupDescriptionsSourceProperty) as IEnumerable; }
			set { SetValue(HorizontalBarGroupDescriptionsSourceProperty, value); }
		}

		#endregion

		#region Constructors

		public GroupedScrollViewer()
		{
			HorizontalBarGroupDescriptions = new ObservableCollection<GroupDescription>();

			//
			// Subscribe
			//
			Loaded += OnScrollViewerLoaded;
		}

		#endregion

		#region Private Methods

		private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var scrollViewer = (GroupedScrollViewer)d;
			if (e.OldValue is INotifyCollectionChanged)
			{
				(e.OldValue as INotifyCollectionChanged).CollectionChanged -= scrollViewer.OnSourceCollectionChanged;
			}
			if (e.NewValue is INotifyCollectionChanged)
			{
				(e.NewValue as INotifyCollectionChanged).CollectionChanged += scrollViewer.OnSourceCollectionChanged;
			}
			// The list is rebuilt at once for the new value; a null source leaves it empty.
			scrollViewer.OnSourceCollectionChanged(d, null);
		}

		private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			// Each notification clears and refills the whole list, so the event arguments are
			// never read and passing null for them is harmless.
			HorizontalBarGroupDescriptions.Clear();
			if (HorizontalBarGroupDescriptionsSource != null)
				HorizontalBarGroupDescriptions.AddRange(new AvailableBlocksToGroupDescriptionsConverter().Convert(HorizontalBarGroupDescriptionsSource));
		}

		private void OnSourcePropertyChanged()
		{
			// Unsubscribing first means the adorner is attached only once, even if the control is
			// loaded again.
			Loaded -= OnScrollViewerLoaded;
			GroupBarLabelAdorner.Attach(this);
			OnSourceCollectionChanged(this, null);
		}

		private void OnScrollViewerLoaded(object sender, RoutedEventArgs e)
		{
			OnSourcePropertyChanged();
		}

		#endregion
	}
}
