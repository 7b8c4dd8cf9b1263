using System.Windows;
using Dravevio.NextGenAP.Controls.Abstract;

namespace Dravevio.NextGenAP.Controls.Models.DropInfos
{
    /// <summary>What a drag carries; drag sources store it under the format typeof(BaseElementDropInfo).</summary>
    public class BaseElementDropInfo
    {
        public BaseElementDropInfo(BaseElement element)
        {
            Element = element;
        }

        /// <summary>Gets the dragged element.</summary>
        public BaseElement Element { get; }

        /// <summary>Gets or sets where the pointer grabbed the element, relative to its top left corner.</summary>
        public Vector Offset { get; set; }
    }

    /// <summary>What the drag of an IO element carries.</summary>
    public class IoElementDropInfo : BaseElementDropInfo
    {
        public IoElementDropInfo(BaseElement element)
            : base(element)
        {
        }
    }
}
