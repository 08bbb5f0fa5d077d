using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolraBex.Common.Mvvm;
using SolraBex.Controls.ViewModels;
using Xunit;

namespace Backend.Tests
{
    public class ItemsPickerTests
    {
        /// <summary>
        /// Records each call as "get:" or "force:" followed by the filter, and can fail or hang on
        /// demand.
        /// </summary>
        private class Source : CtrlItemsPickerViewModel.IDataSource2
        {
            public readonly List<string> Calls = new List<string>();
            public bool Slow;
            public bool Fail;
            public bool Cancelled;

            public Task<IList> GetItemsAsync(string filter, CancellationToken token) { return Load("get:" + filter, filter, token); }
            public Task<IList> ForceLoadFromDataSource(string filter, CancellationToken token) { return Load("force:" + filter, filter, token); }

            private async Task<IList> Load(string call, string filter, CancellationToken token)
            {
                // Loads run off the test thread while the test reads Calls, so writes are locked.
                lock (Calls) Calls.Add(call);
                // Inside the async method this throw becomes a faulted task, not an exception from
                // the call itself.
                if (Fail) throw new InvalidOperationException("source is down");
                if (Slow)
                {
                    // Waits until the token is cancelled. The rethrow lets the caller see the
                    // cancellation rather than an empty list.
                    try { await Task.Delay(Timeout.Infinite, token); }
                    catch (OperationCanceledException) { Cancelled = true; throw; }
                }
                // Substring filter: "mm" leaves only "gamma", and an empty filter returns all
                // three.
                return new[] { "alpha", "beta", "gamma" }.Where(i => string.IsNullOrEmpty(filter) || i.Contains(filter)).ToList();
            }
        }

        private class MessageBox : IMessageBoxService
        {
            public readonly List<string> Errors = new List<string>();
            public void ShowError(string message) { Errors.Add(message); }
        }

        /// <summary>
        /// Polls up to 200 × 25 ms, about 5 seconds, then asserts once more so a timeout fails the
        /// test.
        /// </summary>
        internal static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(25);
            Assert.True(condition());
        }

        private static CtrlItemsPickerViewModel Loaded(Source source, IMessageBoxService messages = null)
        {
            // Setting DataSource starts the first load, which must be exactly one "get:" call.
            var model = new CtrlItemsPickerViewModel(null, messages) { DataSource = source };
            WaitUntil(() => source.Calls.Count == 1 && model.IsLoaded && !model.IsLoading);
            return model;
        }

        [Fact]
        public void SettingDataSource_LoadsAllItems()
        {
            var source = new Source();
            var model = Loaded(source);
            Assert.Equal(new[] { "get:" }, source.Calls);
            Assert.Equal(3, model.Items.Count);
            // CanSearch stays false while the filter text is empty.
            Assert.False(model.CanSearch);
        }

        [Fact]
        public void Refresh_ForcesTheDataSource2()
        {
            var source = new Source();
            var model = Loaded(source);
            // Refresh goes through ForceLoadFromDataSource rather than GetItemsAsync.
            model.CommandRefresh.Execute(null);
            WaitUntil(() => source.Calls.Count == 2 && !model.IsLoading);
            Assert.Equal("force:", source.Calls[1]);
        }

        [Fact]
        public void SearchThenClear_FilterAndReload()
        {
            var source = new Source();
            var model = Loaded(source);
            model.FilterText = "mm";
            Assert.True(model.CanSearch);
            model.CommandSearch.Execute(null);
            WaitUntil(() => source.Calls.Count == 2 && !model.IsLoading);
            Assert.Equal(new object[] { "gamma" }, model.Items.Cast<object>());

            // Clearing the search reloads with an empty filter through GetItemsAsync.
            model.CommandSearchClear.Execute(null);
            WaitUntil(() => source.Calls.Count == 3 && !model.IsLoading);
            Assert.Equal("get:", source.Calls[2]);
            Assert.Equal(3, model.Items.Count);
            Assert.False(model.CanSearch);
        }

        [Fact]
        public void Cancel_StopsASlowLoad()
        {
            var source = new Source();
            var model = Loaded(source);
            // Slow is set only after the first load, so only the refresh hangs.
            source.Slow = true;
            model.CommandRefresh.Execute(null);
            WaitUntil(() => source.Calls.Count == 2 && model.IsLoading);
            model.CommandCancel.Execute(null);
            WaitUntil(() => source.Cancelled && !model.IsLoading);
            Assert.Empty(model.Items);
        }

        [Fact]
        public void FailingSource_ReachesTheMessageBox()
        {
            var messages = new MessageBox();
            // The failure shows exactly one error and leaves Items empty.
            var model = Loaded(new Source { Fail = true }, messages);
            Assert.Contains("source is down", messages.Errors.Single());
            Assert.Empty(model.Items);
        }

        [Fact]
        public void RaiseItemDoubleClick_RaisesTheEvent()
        {
            var model = new CtrlItemsPickerViewModel();
            object sender = null;
            model.ItemDoubleClick += (s, e) => sender = s;
            model.RaiseItemDoubleClick();
            // The model itself is passed as the sender.
            Assert.Same(model, sender);
        }
    }
}
