namespace Dravevio.NextGenAP.Controls.Enums
{
    /// <summary>Whether an IO element is offered in the palette.</summary>
    public enum IoElementVisibility
    {
        Visible,
        Hidden
    }
}
