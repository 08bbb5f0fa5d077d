using System;
using System.Windows.Input;

namespace SolraBex.Common.Mvvm
{
    /// <summary>A command that runs an action; it can always execute.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action m_action;

        public RelayCommand(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            m_action = action;
        }

        /// <summary>
        /// CanExecute never changes, so handlers are discarded and the event never fires.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The parameter is ignored.
            m_action();
        }
    }
}
