/*
 * Parameter elements share one flow: a double click on a placed element publishes a selection
 * request with its current parameter name, and the ParameterSelectedMessage answer writes the
 * chosen name back and redraws the element. The subscription is made in the static constructor,
 * which runs on first use of ParameterElement.
 */
using System.Windows.Input;
using Dravevio.NextGenAP.Controls.Abstract;
using Dravevio.NextGenAP.Core.Messages.Parameters;
using Dravevio.Tools.Common.Messaging;

namespace Dravevio.NextGenAP.Controls.IOElements
{
    /// <summary>An IO element bound to a drive parameter.</summary>
    internal interface IParameterElement
    {
        string ParameterName { get; set; }
    }

    /// <summary>Shared behaviour of the parameter elements.</summary>
    internal static class ParameterElement
    {
        static ParameterElement()
        {
            Messager.Instance.Subscribe<ParameterSelectedMessage>(OnParameterSelected);
        }

        /// <summary>A double click on a placed parameter element asks the view model to select its parameter.</summary>
        public static void OnMouseDown(BaseIoElement element, MouseButtonEventArgs e, bool isPlaced)
        {
            // ClickCount of 2 makes this a double click; callers pass isPlaced as Block or Host
            // being non-null, so palette elements ignore it.
            if (e.ClickCount == 2 && isPlaced && element.DisplayMode != IoDisplayMode.VisualOnlyNoEnumerationAndTooltip)
            {
                Messager.Instance.Publish(new ParameterSelectionRequestMessage(element, ((IParameterElement)element).ParameterName));
                e.Handled = true;
            }
        }

        public static string Caption(BaseIoElement element)
        {
            string parameterName = ((IParameterElement)element).ParameterName;
            // For example, "Speed" with "P1" gives "Speed: P1"; with a null or empty name, just
            // "Speed".
            return string.IsNullOrEmpty(parameterName) ? element.DisplayName : element.DisplayName + ": " + parameterName;
        }

        private static void OnParameterSelected(ParameterSelectedMessage message)
        {
            // Messages whose Element is not a parameter element are ignored.
            if (message.Element is IParameterElement element)
            {
                element.ParameterName = message.ParameterName;
                ((BaseIoElement)element).InvalidateVisual();
            }
        }
    }
}
