using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dravevio.NextGenAP.Controls.Hosts;

namespace Dravevio.NextGenAP.Controls.SequenceElements
{
    /// <summary>Selects one state of a sequence and deselects the others.</summary>
    public class SequenceSelectionService
    {
        public static SequenceSelectionService Instance { get; } = new SequenceSelectionService();

        /// <summary>Highlights the state and removes the highlight from the other states of its host.</summary>
        public void Select(SequenceStateElement sequence)
        {
            if (sequence?.SequenceHost != null)
            {
                foreach (SequenceStateElement state in sequence.SequenceHost.GetAllStates())
                {
                    state.IsSelected = false;
                }
            }

            if (sequence != null)
            {
                sequence.IsSelected = true;
            }
        }
    }

    /// <summary>Prints states.</summary>
    public static class SequencePresentationHelper
    {
        /// <summary>Returns a parentless picture of the state's diagram, headed by the state's name.</summary>
        public static UIElement GetPresentationElement(SequenceStateElement state)
        {
            var panel = new StackPanel();

            if (state != null)
            {
                panel.Children.Add(new TextBlock { Text = state.Order > 0 ? state.Order + ": " + state.DisplayName : state.DisplayName, FontWeight = FontWeights.Bold });
                panel.Children.Add(state.DiagramHost.GetPrintHostCopy());
            }

            return panel;
        }
    }

    /// <summary>Counts the locked and unlocked safety states of the active sequence.</summary>
    public class SequenceSafety
    {
        public static SequenceSafety Instance { get; } = new SequenceSafety();

        /// <summary>Gets the number of states with a safety occupation.</summary>
        public int LockedCount => (HostLocator.Instance.GetActiveHost() as SequenceHost)?.GetAllStates().Count(state => state.SafetyOccupation != 0) ?? 0;

        /// <summary>Gets the number of states without a safety occupation.</summary>
        public int UnlockedCount => (HostLocator.Instance.GetActiveHost() as SequenceHost)?.GetAllStates().Count(state => state.SafetyOccupation == 0) ?? 0;
    }
}
