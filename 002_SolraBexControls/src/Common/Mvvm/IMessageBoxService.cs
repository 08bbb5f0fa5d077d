namespace SolraBex.Common.Mvvm
{
    /// <summary>Shows messages to the user; the caller of a view model hands in its implementation.</summary>
    public interface IMessageBoxService
    {
        void ShowError(string strMessage);
    }
}
