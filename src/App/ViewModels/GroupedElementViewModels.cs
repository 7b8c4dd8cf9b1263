/*
 * View models that wrap a diagram element so lists can group and order it through IGrouped, using
 * the element's group name, group order and order within the group. The generic base adds hover
 * highlighting. When the mouse enters, a background task waits 600 ms and then, on the UI
 * dispatcher, selects the element and the matching elements in the active state's diagram,
 * provided the mouse is still over it. When the mouse leaves, the selection is cleared through the
 * dispatcher. The derived classes cover state, block, block I/O and diagram output elements, and
 * the diagram output one passes IsUsed and IsHovered through to the element with change
 * notification.
 */
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Core.Models;
using Dravevio.NextGenAP.Controls.SequenceElements;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;
using System.Threading;
using Dravevio.NextGenAP.App.Converters;

namespace Dravevio.NextGenAP.App.ViewModels
{
    public partial class StateElementViewModel : GroupedElementViewModel<SequenceStateElement>
    {

    }

    public partial class BlockElementViewModel : GroupedElementViewModel<BlockElement>
    {
    }

    public partial class BlockInputElementViewModel : GroupedElementViewModel<BaseBlockIoElement>
    {
        /// <summary>
        /// The wrapped element must be a BaseIoElement at run time, or this cast throws.
        /// </summary>
        public void UpdateIoDisplayMode(IoDisplayMode displayMode)
        {
            ((BaseIoElement)_element).DisplayMode = displayMode;
        }

    }

    public partial class DiagramOutputElementViewModel : GroupedElementViewModel<BaseDiagramOutputElement>
    {
        #region Public properties

        public bool IsUsed
        {
            get
            {
                return _element.IsUsed;
            }

            set
            {
                _element.IsUsed = value;

                // Raising the notification here lets bindings pick up the new value, since the
                // element itself stores it.
                RaisePropertyChanged("IsUsed");
            }
        }

        public bool IsHovered
        {
            get
            {
                return _element.IsHovered;
            }
            set
            {
                _element.IsHovered = value;
                RaisePropertyChanged("IsHovered");
            }
        }

        #endregion
    }

    public abstract class GroupedElementViewModel : ViewModelBase, IGrouped
    {
        #region Protected fields

        protected BaseElement _element;

        #endregion

        #region Public properties

        public BaseElement Element
        {
            get { return _element; }
        }

        /// <summary>
        /// Diplay Name used
        /// </summary>
        public string DisplayName
        {
            get
            {
                // A null element yields an empty name; Group, GroupOrder and OrderInGroup below
                // read _element without this check.
                return _element == null ? string.Empty : _element.DisplayName;                
            }
        }

        public virtual string Group
        {
            get { return _element.GroupName; }
        }

        public virtual int GroupOrder
        {
            get { return _element.GroupOrder; }
        }

        public virtual int OrderInGroup
        {
            get { return _element.OrderInGroup; }
        }

        #endregion

        /// <summary>
        /// Gets the element the view model stands for.
        /// </summary>
        public BaseElement Get()
        {
            return _element;
        }

        #region Ctor

        /// <summary>
        /// The element is stored as given, with no null check.
        /// </summary>
        protected GroupedElementViewModel(BaseElement element)
            : base()
        {
            _element = element;
        }

        #endregion
    }

    public abstract partial class GroupedElementViewModel<T> : GroupedElementViewModel where T : BaseElement
    {
        private SequenceHost _sequenceHost;

        private void _element_MouseEnter(object sender, MouseEventArgs e)
        {
            HighlightElement();
        }

        private void _element_MouseLeave(object sender, MouseEventArgs e)
        {
            UnHighlightElement();
        }

        private void HighlightElement()
        {
            Task.Factory.StartNew(() =>
            {
                // The delay ignores brief passes of the pointer, because IsMouseOver is checked
                // again after the wait and a pointer that has left causes no highlight.
                Thread.Sleep(600);

                // Invoke moves the work onto the UI thread, since WPF element properties can only
                // be touched there.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (_element.IsMouseOver)
                    {
                        ManageElementHighlight(true);
                    }
                });
            });
        }

        private void ManageElementHighlight(bool isSelected)
        {
            // If the host, its active state or that state's diagram host is missing, the method
            // does nothing, and _element.IsSelected is left unchanged too.
            if (_sequenceHost == null)
            {
                return;
            }

            if (_sequenceHost.ActiveSequenceState == null)
            {
                return;
            }

            if (_sequenceHost.ActiveSequenceState.DiagramHost == null)
            {
                return;
            }

            DiagramHost diagramHost = _sequenceHost.ActiveSequenceState.DiagramHost;

            _element.IsSelected = isSelected;

            // IsSubclassOf is strict, so an element whose type is exactly BaseDiagramOutputElement
            // matches neither branch.
            if (_element.GetType().IsSubclassOf(typeof(BaseDiagramOutputElement)))
            {
                foreach (BaseIoElement output in diagramHost.GetAllDiagramOutputElements())
                {
                    // State transition outputs match by type and Order instead of name, so two
                    // transitions sharing a name but with Order 1 and 2 highlight separately.
                    if (_element is StateTransitionDiagramOutput)
                    {
                        if (output.GetType() == _element.GetType() && output.Order == _element.Order)
                        {
                            output.IsSelected = isSelected;
                        }
                    }
                    else if (output.GetType() == _element.GetType() && output.DisplayName == _element.DisplayName)
                    {
                        output.IsSelected = isSelected;
                    }
                }
            }
            else if (_element.GetType().IsSubclassOf(typeof(BaseBlockIoElement)))
            {
                foreach (BaseBlockIoElement input in diagramHost.GetAllInputs())
                {
                    if (input.GetType() == _element.GetType() && input.DisplayName == _element.DisplayName)
                    {
                        input.IsSelected = isSelected;
                    }
                }
            }
        }

        private void UnHighlightElement()
        {
            // There is no delay here, so leaving clears the selection at once; a pending highlight
            // will not reselect, because it rechecks IsMouseOver.
            Task.Factory.StartNew(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ManageElementHighlight(false);
                });
            });
        }
    }
}
