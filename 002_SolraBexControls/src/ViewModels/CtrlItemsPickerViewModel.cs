using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SolraBex.Common.Mvvm;
using EVVEREL;

namespace SolraBex.Controls.ViewModels
{
    /// <summary>ViewModel for user control to pick some items from a list of possible values.</summary>
    /// <remarks>
    /// This view model is to be binded to a user control with top tool bar which allow to refresh and search in the item list,
    /// and the main item list as well.
    /// </remarks>
    public class CtrlItemsPickerViewModel : ViewModelBase
    {
        public interface IDataSource
        {
            /// <summary>Get all items.</summary>
            /// <remarks>
            /// If the parameter filter is not null or white space, the function MUST return items filtered.
            /// The implementor MUST take care about the cancellation token, which can be set after a small
            /// delay after we change the filter, and the call of the current GetAllItems.
            /// This method is a synchronous task assuming that the implementation can take while;
            /// not a simple enumeration of collection.
            /// </remarks>
            Task<IList> GetItemsAsync(string filter, CancellationToken cancellationToken);       
        }

        public interface IDataSource2 : IDataSource
        {
            /// <summary> It means that the cache management should be ignored.</summary>
            /// <remarks>In fact, the items should always be retrieved from the data source.</remarks>
            Task<IList> ForceLoadFromDataSource(string filter, CancellationToken cancellationToken);
        }

        #region Commands

        /// <summary>Refresh the list of item but keep the same filter text</summary>
        public RelayCommand CommandRefresh { get; private set; }

        /// <summary>Cancel the loading of the current list</summary>
        public RelayCommand CommandCancel { get; private set; }

        /// <summary>Command for search filter.</summary>
        public RelayCommand CommandSearch { get; private set; }

        /// <summary>Command which cancel the current search or the last search. </summary>
        public RelayCommand CommandSearchClear { get; private set; }

        #endregion

        private readonly IMessageBoxService m_messageBoxService;
        private CancellableTask m_getItemsTask;

        private IDataSource m_dataSource;

        private bool m_bIsLoading;
        private bool m_bIsLoaded;
        private IList m_items = new List<object>();
        private string m_listHeader;
        private string m_strFilterText;
        private bool m_bCanSearch ;
        private IList m_itemsSelected = new List<object>();
        // Initialized to a non empty string because if it is empty, the label below the control don't have height!
        private string m_strItemsCount = " ";

        private object m_SelectedItem;
        /// <summary>The selected item.</summary>
        public object SelectedItem
        {
            get { return m_SelectedItem; }
            set { SetProperty(ref m_SelectedItem, value); }
        }

        /// <summary>Constructor.</summary>
        public CtrlItemsPickerViewModel()
            : this(null, null)
        {

        }

        /// <summary>Constructor.</summary>
        public CtrlItemsPickerViewModel(IDataSource dataSource)
            : this(dataSource, null)
        {

        }

        /// <summary>Constructor.</summary>
        public CtrlItemsPickerViewModel(IDataSource dataSource, IMessageBoxService messageBoxService)
        {
            m_dataSource = dataSource;
            m_messageBoxService = messageBoxService;

            // Every command runs as async void or a discarded task, so exceptions thrown outside
            // GetItemsAsync's catch are not observed by the caller.
            CommandRefresh = new RelayCommand( () => OnCommandRefreshDataAsync());
            CommandCancel = new RelayCommand( () => OnCommandCancel());
            CommandSearch = new RelayCommand( () => OnCommandSearch());
            CommandSearchClear = new RelayCommand( () => OnCommandSearchClear());

            // Starts as an already completed task so code awaiting it before any filtering never
            // blocks.
            FilterTextTask = TaskEx.FromResult(1);
            // An empty cancellable task lets the first ForceGetItemsAsync cancel and wait without
            // a null check.
            m_getItemsTask = CancellableTask.Empty();
        }

        /// <summary>Data source. Datas of the list to display. </summary>
        public IDataSource DataSource
        {
            get
            {
                return m_dataSource;
            }
            set
            {
                // The old source's pending request is not cancelled here; it is cancelled when the
                // delayed refresh calls ForceGetItemsAsync.
                m_dataSource = value;
                // Asynchronously launch the new request with the new request after a small delay.
                TaskEx.Run( async () =>
                {
                    // The refresh runs on a thread-pool thread, so property change notifications
                    // from it are raised off the UI thread.
                    await TaskEx.Delay(100);
                    // Passing null loads all items unfiltered and clears FilterText; if a load is
                    // already running this refresh is dropped.
                    await RefreshDataAsync(null, false);
                } );
            }
        }

        /// <summary>Is the list currently loaded?</summary>
        public bool IsLoading
        {
            get { return m_bIsLoading; }
            set { SetProperty( ref m_bIsLoading, value ); }
        }

        /// <summary>Has the list been loaded?</summary>
        public bool IsLoaded
        {
            get { return m_bIsLoaded; }
            set { SetProperty(ref m_bIsLoaded, value); }
        }

        /// <summary>To be binded with a label bellow the control to indicate the current number of items</summary>
        public string ItemsCount
        {
            get { return m_strItemsCount; }
            set { SetProperty(ref m_strItemsCount, value); }
        }

        /// <summary>To be linked with the ListView control.</summary>
        public IList Items
        {
            get { return m_items; }
            set { SetProperty(ref m_items, value); }
        }

        /// <summary>The current selected item.</summary>
        public IList ItemsSelected
        {
            get { return m_itemsSelected; }
            set { SetProperty( ref m_itemsSelected, value ); }
        }

        /// <summary>True if the filter char list is not empty.</summary>
        public bool CanSearch
        {
            get { return m_bCanSearch; }
            set { SetProperty(ref m_bCanSearch, value); }
        }

        /// <summary>Filter the list item</summary>
        public string FilterText
        {
            get
            {
                return m_strFilterText;
            }
            set
            {
                SetProperty(ref m_strFilterText, value); 
                // Recomputed on every set so the search button disables for null, empty or
                // whitespace-only text.
                this.CanSearch = !String.IsNullOrWhiteSpace( m_strFilterText ); 
            }
        }

        /// <summary>Line header.</summary>
        public string HeaderLineText
        {
            get { return m_listHeader; }
            set { SetProperty(ref m_listHeader, value); }
        }

        /// <summary>Raise the event Items double click</summary>
        public void RaiseItemDoubleClick()
        {
            // Raises nothing when no handler is attached.
            if (ItemDoubleClick != null )
            {
                ItemDoubleClick(this, EventArgs.Empty);
            }
        }

        // ReSharper disable CanBeReplacedWithTryCast
        // ReSharper disable SpecifyACultureInStringConversionExplicitly
        // ReSharper disable SuggestVarOrType_SimpleTypes

        #region Command binding

        /// <summary>Refresh the list of items, reloading them from the data source</summary> 
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "...")]
        protected internal async Task OnCommandRefreshDataAsync()
        {
            await RefreshDataAsync(null, true);
        }

        /// <summary>Cancel the current request for loading the items</summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "...")]
        private async void OnCommandCancel()
        {
            // The constructor always assigns m_getItemsTask, so the check only matters if it is
            // later set to null.
            if (null != m_getItemsTask)
            {
                await m_getItemsTask.CancelAndWaitAsync();
            }
        }

        /// <summary>Perform a new search on the data source.</summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "...")]
        private async void OnCommandSearch()
        {
            await RefreshDataAsync(FilterText, false);
        }

        /// <summary>Cancel the search and requery on the datasource.</summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        private async void OnCommandSearchClear()
        {
            await RefreshDataAsync(String.Empty, false);
        }

        #endregion

        /// <summary>FilterTextTask.</summary>
        protected internal Task FilterTextTask;

        /// <summary>RefreshDataAsync.</summary>
        /// <param name="filter">Filter to use</param>
        /// <param name="bForceLoadFromDataSource">Force a reload of the items from the data source even the data source don't need it</param>
        [SuppressMessage("Microsoft.Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification="...")]
        private async Task RefreshDataAsync(string filter, bool bForceLoadFromDataSource)
        {
            // Guard against overlapping refreshes: a second refresh, search or clear issued while
            // a load is running is dropped, not queued, so its filter is lost.
            if (IsLoading)
            {
                // If already loading, we don't start a new command to retrieve the data.
                return ;
            }

            // IsLoaded is set back to true in finally, even when the load was cancelled, failed or
            // returned early with no data source, so it means "no load in progress" rather than
            // "items present".
            try
            {
                IsLoaded = false;
                IsLoading = true;

                // The source returns a whole list at once; Items stays an empty list until it
                // arrives.
                await ForceGetItemsAsync(filter, bForceLoadFromDataSource);
            }
            finally
            {
                IsLoading = false;
                IsLoaded = true;
            }
        }

        /// <summary>ForceGetItemsAsync</summary>
        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails")]
        [SuppressMessage("Microsoft.Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification="...")]
        private async Task ForceGetItemsAsync(string filter, bool bForceLoadFromDataSource)
        {
            // Cancel the current request to GetItems
            // The GetItems is eventually already in progress. We need to stop it: the request was done with respect of 
            // a old filter.
            await m_getItemsTask.CancelAndWaitAsync();

            // Will create a new list. The old one can still be used if a items double click command appear while we are creating a new list.
            Items = new List<object>();
            // The selection is reset together with Items so it never refers to items from the
            // previous list.
            ItemsSelected = new List<object>();
            
            await GetItemsAsync(filter, bForceLoadFromDataSource);                
        }

        /// <summary>GetItemsAsync.</summary>
        /// <param name="filter">filter to apply to the receipt list.</param>
        /// <param name="bForceLoadFromDataSource">Ignore the cache management</param>
        /// <remarks>
        /// This function run asynchronously the function which returns the new item list and then
        /// set the current item list with the result. 
        /// </remarks>
        [SuppressMessage("Microsoft.Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification="...")]
        private async Task GetItemsAsync(string filter, bool bForceLoadFromDataSource)
        {
            // A request is still in progress? => Nothing to do!
            if (!m_getItemsTask.IsCompleted)
            {
                // With CancelAndWaitAsync awaited just before, this normally passes; it matters
                // only if another caller swapped m_getItemsTask in between.
                return;
            }

            // No datasource? => Nothing to do!
            if (null == m_dataSource)
            {
                // With no data source the lists stay empty, and FilterText is not updated to the
                // requested filter.
                return;
            }

            try
            {
                // Setting FilterText here also recomputes CanSearch, so a null or empty filter
                // from refresh or clear disables the search command.
                this.FilterText = filter;

                var cancellationTokenSource = new CancellationTokenSource();
                
                Task<IList> itemsTask = null;
                // Only an IDataSource2 can bypass its cache; a plain IDataSource answers a forced
                // refresh through GetItemsAsync.
                if (bForceLoadFromDataSource && m_dataSource is IDataSource2)
                {
                    itemsTask = ((IDataSource2) m_dataSource).ForceLoadFromDataSource( filter,  cancellationTokenSource.Token );
                }
                else
                {
                    itemsTask = m_dataSource.GetItemsAsync(filter, cancellationTokenSource.Token);
                }
                
                // The task and its token source are stored before awaiting, so the cancel command
                // or the next refresh can cancel this request while it is still running.
                m_getItemsTask = new CancellableTask(itemsTask, cancellationTokenSource);

                // We have the results. 
                IList itemsListResult = await itemsTask;
                // Assigned only on success; on cancel or error Items keeps the empty list set in
                // ForceGetItemsAsync.
                Items = itemsListResult;
                ItemsCount = itemsListResult.Count.ToString();
            }
            catch (OperationCanceledException)
            {
                // The request has been cancelled: nothing to do.
            }
            catch (Exception ex)
            {
                // Without a message box service, load errors are silently swallowed.
                if (m_messageBoxService != null)
                {
                    m_messageBoxService.ShowError(ex.ToString());
                }
            }
        }

        /// <summary>Raised when the user double click to an item</summary>
        /// <remarks>
        /// Notify the By to the binded elements.
        /// In the .xaml of the usercontrol, the list view should be binded to this event 
        /// and process a command against the DetailsViewModel.
        /// </remarks>
        public event EventHandler ItemDoubleClick;

    }

    // ReSharper restore CanBeReplacedWithTryCast
    // ReSharper restore SpecifyACultureInStringConversionExplicitly
    // ReSharper restore SuggestVarOrType_SimpleTypes

}
