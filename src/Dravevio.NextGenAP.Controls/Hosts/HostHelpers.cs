using System.Windows;

namespace Dravevio.NextGenAP.Controls.Hosts
{
    /// <summary>Knows the sequence host of the focused view; its snapshots feed the undo manager.</summary>
    public class HostLocator
    {
        private SequenceHost activeHost;

        /// <summary>Gets the locator of the application.</summary>
        public static HostLocator Instance { get; } = new HostLocator();

        /// <summary>Gets the sequence host of the focused view (the first created until a view got the focus), or null.</summary>
        public BaseHost GetActiveHost() => activeHost;

        internal void SetActiveHost(SequenceHost host)
        {
            activeHost = host;
            UndoRedoManager.Instance.SnapshotProvider = host == null ? null : (System.Func<int, System.Action>)host.CaptureState;
        }
    }

    /// <summary>Registers the sequence host of the focused view.</summary>
    public class SequenceHostHelper
    {
        private static readonly SequenceHostHelper Instance = new SequenceHostHelper();

        public static SequenceHostHelper Resolve() => Instance;

        /// <summary>Makes the host the active one (HostLocator, undo snapshots).</summary>
        public void SetHost(SequenceHost host) => HostLocator.Instance.SetActiveHost(host);
    }

    /// <summary>Registers the diagram that is edited or shown.</summary>
    public class DiagramHostHelper
    {
        private static readonly DiagramHostHelper Instance = new DiagramHostHelper();

        public static DiagramHostHelper Resolve() => Instance;

        /// <summary>Gets the registered diagram.</summary>
        public DiagramHost Host { get; private set; }

        /// <summary>Registers the diagram and shows its selection in the inspector.</summary>
        public void SetHost(DiagramHost host)
        {
            Host = host;
            host?.UpdateElementInspector();
        }
    }

    /// <summary>The data context of a sequence host.</summary>
    public class SequenceHostViewModel
    {
        public SequenceHostViewModel(BaseHost host)
        {
            UpperAreaViewModel = new UpperAreaViewModel(host);
        }

        /// <summary>Gets the view model of the host area that can be maximized.</summary>
        public UpperAreaViewModel UpperAreaViewModel { get; }
    }

    /// <summary>The host area that can be maximized; the attached property IsMaximized follows the host's IsMaximized.</summary>
    public class UpperAreaViewModel : DependencyObject
    {
        public static readonly DependencyProperty IsMaximizedProperty = DependencyProperty.RegisterAttached(
            "IsMaximized", typeof(bool), typeof(UpperAreaViewModel), new PropertyMetadata(false, OnIsMaximizedChanged));

        private readonly BaseHost host;

        public UpperAreaViewModel(BaseHost host)
        {
            this.host = host;
        }

        public static bool GetIsMaximized(DependencyObject element) => (bool)element.GetValue(IsMaximizedProperty);

        public static void SetIsMaximized(DependencyObject element, bool value) => element.SetValue(IsMaximizedProperty, value);

        private static void OnIsMaximizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UpperAreaViewModel viewModel)
            {
                viewModel.host.IsMaximized = (bool)e.NewValue;
            }
        }
    }
}
