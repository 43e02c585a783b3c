namespace BelroVex.UI.Fragments
{
    /// <summary>
    /// A pager page that wants to know when it becomes the selected page.
    /// </summary>
    public interface IShowNotified
    {
        void OnShow();
    }
}
