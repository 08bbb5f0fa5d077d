namespace SolraBex.Controls.ViewModels
{
    /// <summary>A page of a wizard.</summary>
    public interface IWizardPageViewModel
    {
        /// <summary>Name of the page to display.</summary>
        string DisplayName { get; }

        /// <summary>Validate the page.</summary>
        bool Validate(); 
    }
}
