using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.BooleanIoElements;
using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.DoubleIoElements;
using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;

namespace Dravevio.NextGenAP.Controls.SequenceElements
{
    /// <summary>A state of the sequence (or the base state, Order 0) with its function-block diagram.</summary>
    public class SequenceStateElement : BaseElement
    {
        #region Fields

        private static ResourceDictionary themeResources;

        private SolidColorBrush highlightBrush = Brushes.LightSkyBlue;

        private StateTransitionDiagramOutput stateTransitionDiagramOutput;

        #endregion

        public SequenceStateElement(string name)
        {
            DisplayName = name;
            Width = 130;
            Height = 44;
            DiagramHost = new DiagramHost(this);

            if (themeResources == null)
            {
                themeResources = new ResourceDictionary
                {
                    Source = new Uri("/Dravevio.NextGenAP.Controls;component/Themes/Generic.xaml", UriKind.Relative)
                };
            }

            Resources.MergedDictionaries.Add(themeResources);
        }

        private SequenceStateElement()
            : this(string.Empty)
        {
        }

        #region Properties

        /// <summary>Gets the state's function-block diagram.</summary>
        public DiagramHost DiagramHost { get; }

        /// <summary>Gets the state's diagram (same as DiagramHost).</summary>
        public object HostRef => DiagramHost;

        /// <summary>Gets the state's diagram (same as DiagramHost).</summary>
        public DiagramHost BlockHost => DiagramHost;

        /// <summary>Gets or sets the sequence host that owns the state.</summary>
        public SequenceHost SequenceHost { get; set; }

        /// <summary>Gets or sets the drive's index of the state (kept equal to Order by the sequence host).</summary>
        public ushort SequenceStateIndex { get; set; }

        /// <summary>Gets or sets a value indicating whether the drive runs this state.</summary>
        public bool IsActiveSequence
        {
            get { return IsActive; }
            set { IsActive = value; }
        }

        /// <summary>Gets the element that shows the state in the sequence (the state itself).</summary>
        public SequenceStateElement Sequence => this;

        /// <summary>Gets or sets the fill of the state when it is selected.</summary>
        public SolidColorBrush HighlightBrush
        {
            get { return highlightBrush; }
            set { highlightBrush = value; InvalidateVisual(); }
        }

        /// <summary>Gets the blocks of the state's diagram once the diagram has loaded, else nothing.</summary>
        public IEnumerable<BlockElement> Steps => DiagramHost.IsLoaded ? DiagramHost.GetBlockElements() : Enumerable.Empty<BlockElement>();

        /// <summary>Gets the state (whose ApplyChanges commits pending edits).</summary>
        public SequenceStateElement State => this;

        /// <summary>Gets the element the drive marks as running (the state itself).</summary>
        public BaseElement AttachedBlock => this;

        /// <summary>Gets or sets a value indicating whether the state is marked to be deleted.</summary>
        public bool IsMarkedForDelete { get; set; }

        /// <summary>Gets or sets the safety occupation of the state (0 = unlocked).</summary>
        public int SafetyOccupation { get; set; }

        /// <summary>Gets the transition output that switches to this state.</summary>
        public StateTransitionDiagramOutput StateTransitionDiagramOutput
        {
            get
            {
                return stateTransitionDiagramOutput ??
                       (stateTransitionDiagramOutput = new StateTransitionDiagramOutput { TargetState = this });
            }
        }

        protected override string Caption => Order > 0 ? Order + ": " + DisplayName : DisplayName;

        protected override Brush SelectionBrush => highlightBrush ?? base.SelectionBrush;

        #endregion

        #region Methods

        /// <summary>Gets the state's diagram (same as DiagramHost).</summary>
        public object GetUiSequenceState() => DiagramHost;

        /// <summary>Sets the sequence host that owns the state.</summary>
        public void RegisterName(SequenceHost host) => SequenceHost = host;

        /// <summary>Removes the selection highlight from the elements of the diagram.</summary>
        public void ClearHighlightedSteps()
        {
            foreach (BaseElement element in DiagramHost.GetAllElements())
            {
                element.IsSelected = false;
            }
        }

        /// <summary>Removes the running highlight from the blocks of the diagram.</summary>
        public void ClearActiveHighlightedSteps()
        {
            foreach (BlockElement block in DiagramHost.GetBlockElements())
            {
                block.IsActive = false;
            }
        }

        /// <summary>Commits pending edits: the values typed into the constants go into the program.</summary>
        public void ApplyChanges()
        {
            foreach (BaseElement element in DiagramHost.GetAllElements())
            {
                if (element is ConstantBooleanIoElement booleanConstant)
                {
                    booleanConstant.SetUserValue();
                    booleanConstant.SendToDataLayer();
                }
                else if (element is ConstantNumericIoElement numericConstant)
                {
                    numericConstant.SetUserValue();
                    numericConstant.SendToDataLayer();
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Second line: the states this state switches to.
            string targets = string.Join(", ", DiagramHost.GetAllDiagramOutputElements().OfType<StateTransitionDiagramOutput>()
                .Where(output => output.TargetState != null).Select(output => output.TargetState.Order));
            DrawText(drawingContext, targets.Length > 0 ? "\u2192 " + targets : null, new Point(4, 22), RenderSize.Width - 8, Brushes.DimGray);
        }

        #endregion
    }
}
