using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Dravevio.NextGenAP.Core.Messages;
using Core.Lib.Extensions;

namespace Dravevio.NextGenAP.App.Controls
{
	internal partial class GroupBarLabelAdorner : Adorner
	{
		private readonly object adornedViewer;
		public GroupBarLabelAdorner(UIElement adornedElement) : base(adornedElement)
		{
			adornedViewer = adornedElement;
			IsHitTestVisible = false;
			adornedElement.IsVisibleChanged += OnAdornedElementIsVisibleChanged;
			((GroupedScrollViewer)adornedElement).HorizontalBarGroupDescriptions.CollectionChanged += OnGroupDescriptionsCollectionChanged;
		}
		private void OnAdornedElementIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => InvalidateVisual();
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
			drawingContext.PushTransform(new TranslateTransform(barWidthAndHeight, scrollViewerHeight - textHeight));
			SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(255, 3, 3, 3));
			double offset = 0;
			foreach (GroupDescription group in viewer.HorizontalBarGroupDescriptions)
			{
				double groupWidth = group.ItemsCount / totalItemsCount * scrollViewerWidth;
				offset += groupWidth;
				drawingContext.PushTransform(new TranslateTransform(offset, 0));
				FormattedText text = new FormattedText(string.Format(StringTable.Texts.GetString(982), group.Name, group.ItemsCount), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Dravevio.NextGenAP.Controls.Resources.ResourceConstants.DefaultTypeface, 10, brush, this.GetPixelsPerDip());
				text.MaxTextWidth = Math.Max(0, groupWidth - 2);
				text.MaxTextHeight = textHeight;
				text.Trimming = TextTrimming.CharacterEllipsis;
				drawingContext.DrawText(text, new Point(-groupWidth + 3, 3));
				drawingContext.Pop();
			}
			drawingContext.Pop();
		}
	}
}
namespace Dravevio.NextGenAP.App
{
	public static class ApEngineHelper
    {
		public enum ApEngineErrorCodes
		{
			OK = 0,
			Generic = 1,
			InitFailed = 2,
			FileNotFound = 3,
			FileLoadFailed = 4,
			FileSaveFailed = 5,
			FileIDInvalid = 6,
			OutOfMemory = 7,
			DataItemNotFound = 8,
			ExecutionIDNotFound = 9,
			UnknownFunctionBlockID = 10,
			UnknownContainerType = 11,
			InvalidNumInputs = 12,
			InvalidInputType = 13,
			NotImplemented = 14,
			Busy = 15,
			InvalidState = 16,
			ProgramTooLarge = 17,
			EmptyProgram = 18,
			NoBlockData = 19,
			AddDataItemFailed = 20,
			TimelevelUpdateFailed = 21,
			ReqDriveAccessFailed = 22,
			RelDriveAccessFailed = 23,
			ParamUpdateFailed = 24,
			DataItemLinkFailed = 25,
			PtrParamConnectFailed = 26,
			PtrParamAddrNull = 27,
			ParameterNotFound = 28,
			ParameterTypeNotAllowed = 29,
			ParameterWriteProtected = 30,
			RequestNotSupported = 31,
			CRCMismatch = 32,
			PasscodeMismatch = 33,
			InvalidVersionType = 34,
			EngineVerMismatch = 35,
			BlockLibVerMismatch = 36,
			NullPointer = 37,
			TemplateProgram = 38,
			ParameterTypeMismatch = 39,
			EditingLocked = 40,
			APDisabled = 41,
			BlockLimitExceeded = 42
		};
	}
}
namespace Dravevio.NextGenAP.App.Converters
{
	public interface IGrouped
	{
		string Group { get;}
        int GroupOrder { get; }
    }
}
namespace Dravevio.NextGenAP.App.ViewModels
{
	public static class DriveConnectionHelper
	{
		public const ushort AP_STATE_NONE = 0;
		public const ushort AP_STATE_INIT = 1;
		public const ushort AP_STATE_EDIT = 2;
		public const ushort AP_STATE_EDIT_DONE = 4;
		public const ushort AP_STATE_RUNNING = 8;
		public const ushort AP_STATE_ACCESS_DENIED = 16;
		public const ushort AP_STATE_BIT6 = 32;
		public const ushort AP_STATE_BIT7 = 64;
		public const ushort AP_STATE_BIT8 = 128;
		public const ushort AP_STATE_BIT9 = 256;
		public const ushort AP_STATE_BIT10 = 512;
		public const ushort AP_STATE_BIT11 = 1024;
		public const ushort AP_STATE_BIT12 = 2048;
		public const ushort AP_STATE_BIT13 = 4096;
		public const ushort AP_STATE_BIT14 = 8192;
		public const ushort AP_STATE_CHANGE_ONGOING = 16384;
		public const ushort AP_STATE_ERROR = 32768;
	}
}
namespace Dravevio.NextGenAP.App.ViewModels.Printing
{
	public enum PrintingScale
	{
		[Description( "PrintingFitPage" )]		FitPage = 0,
		[Description( "PrintingOriginalSize" )]		OriginalSize = 1,
		[Description( "Printing75" )]		_75 = 2,
		[Description( "Printing50" )]		_50 = 3,
		[Description( "Printing25" )]		_25	= 4
	};
}
namespace Dravevio.NextGenAP.App.Messages
{
    public class ExpandOutputExpanderMessage : BaseDriveConnectionMessage
    {
        public ExpandOutputExpanderMessage(int channel, int driveNode, string outputGroupName) : base(channel, driveNode)
        {
            OutputGroupName = outputGroupName;
        }
        public string OutputGroupName
        {
            get;
            set;
        }
    }
    public class ExpandInputExpanderMessage : BaseDriveConnectionMessage
    {
        public ExpandInputExpanderMessage(int channel, int driveNode, string inputGroupName) : base(channel, driveNode)
        {
            InputGroupName = inputGroupName;
        }
        public string InputGroupName
        {
            get;
            set;
        }
    }
}
namespace Dravevio.NextGenAP.App.Messages
{
    public class DisableUserInterfaceMessage : BaseDriveConnectionMessage
	{
        public DisableUserInterfaceMessage(int channel, int driveNode) : base(channel, driveNode)
        {
        }
	}

    public class EnableUserInterfaceMessage : BaseDriveConnectionMessage
    {
        public EnableUserInterfaceMessage(int channel, int driveNode) : base(channel, driveNode)
        {
        }
    }

    public class SaveToFileMessage : BaseDriveConnectionMessage
    {
        public SaveToFileMessage(int channel, int driveNode) : base(channel, driveNode)
        {
        }
    }
    public class UpdateUserInterfaceMessage : BaseDriveConnectionMessage
    {
        public UpdateUserInterfaceMessage(int channel, int driveNode, bool isEditOrDemoMode) : base(channel, driveNode)
        {
            IsEditOrDemoMode = isEditOrDemoMode;
        }
        public bool IsEditOrDemoMode
        {
            set;
            get;
        }
    }
}
