/*
 * Code-behind for a small spinner user control; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace SolraBex.Controls.UsereControls
{
    /// <summary>Interaction logic for CtrlSpinnerSmall.xaml</summary>
    public partial class CtrlSpinnerSmall : UserControl
    {
        /// <summary>Constructor</summary>
        public CtrlSpinnerSmall()
        {
            // Builds the XAML-defined content; without this call the control renders empty.
            InitializeComponent();
        }
    }
}
