namespace Dravevio.NextGenAP.Core.Interfaces
{
    /// <summary>
    /// A dialog window that shows a view model.
    /// </summary>
    public interface IDialogWindow
    {
        void Show<TViewModel>(TViewModel dataContext) where TViewModel : class;

        void Close();
    }
}
