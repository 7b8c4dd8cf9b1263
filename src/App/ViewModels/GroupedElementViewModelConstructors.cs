/*
 * Constructors of four grouped element view models. Each one passes its element and the sequence
 * host on to GroupedElementViewModel<T>. That base keeps the host and listens to the element's
 * mouse enter and leave events, which it uses to highlight the element's placed copies.
 */
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Controls.BlockElements;
using Dravevio.NextGenAP.Controls.Hosts;
using Dravevio.NextGenAP.Controls.SequenceElements;

namespace Dravevio.NextGenAP.App.ViewModels
{
    public partial class StateElementViewModel
    {
        public StateElementViewModel(SequenceStateElement element, SequenceHost sequenceHost) : base(element, sequenceHost)
        {
        }
    }

    public partial class BlockElementViewModel
    {
        public BlockElementViewModel(BlockElement element, SequenceHost sequenceHost) : base(element, sequenceHost)
        {
        }
    }

    public partial class BlockInputElementViewModel
    {
        public BlockInputElementViewModel(BaseBlockIoElement element, SequenceHost sequenceHost) : base(element, sequenceHost)
        {
        }
    }

    public partial class DiagramOutputElementViewModel
    {
        public DiagramOutputElementViewModel(BaseDiagramOutputElement element, SequenceHost sequenceHost) : base(element, sequenceHost)
        {
        }
    }

    public abstract partial class GroupedElementViewModel<T>
    {
        /// <summary>
        /// Initializes a new instance that highlights the placed copies of the element in the active diagram on hover.
        /// </summary>
        protected GroupedElementViewModel(T element, SequenceHost sequenceHost) : base(element)
        {
            // The host is kept for the hover handlers, which look up the placed copies in the
            // active diagram.
            _sequenceHost = sequenceHost;
            // Through these subscriptions the element holds the view model, so the view model
            // lives at least as long as the element unless the handlers are removed.
            element.MouseEnter += _element_MouseEnter;
            element.MouseLeave += _element_MouseLeave;
        }
    }
}
