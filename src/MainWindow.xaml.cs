/*
 * Sets a new view model as the window's DataContext and turns its four removal delegates into
 * dialogs and cursor changes. A confirmation request becomes a Yes/No box, an error becomes an
 * error box, a start sets the wait cursor, and an end restores the arrow cursor and shows a
 * completion box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TTCleanStates.Model;
using TTCleanStates.ViewModel;

namespace TTCleanStates
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainViewModel ViewModel
        {
            get
            {
                return this.DataContext as MainViewModel;
            }
        }

        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = new MainViewModel();

            if (ViewModel != null)
            {
                // The view model treats a missing confirmation handler as a refusal, so removals
                // and repairs can go ahead only once these are assigned.
                ViewModel.StatesRemoveConfirmEvent += OnStatesRemoveConfirmEvent;
                ViewModel.StatesRemoveErrorEvent += OnStatesRemoveErrorEvent;
                ViewModel.StatesRemoveStartEvent += OnStatesRemoveStartEvent;
                ViewModel.StatesRemoveEndEvent += OnStatesRemoveEndEvent;
            }
        }

        private bool OnStatesRemoveConfirmEvent(string message)
        {
            // Only Yes returns true; any other result counts as declining.
            if (MessageBox.Show(message, "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }
        private void OnStatesRemoveErrorEvent(string error)
        {
            MessageBox.Show(error, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        /// <summary>
        /// The wait cursor is set on start and reset in the end handler, which a removal that throws
        /// raises too.
        /// </summary>
        private void OnStatesRemoveStartEvent()
        {
            this.Cursor = Cursors.Wait;
        }
        private void OnStatesRemoveEndEvent()
        {
            this.Cursor = Cursors.Arrow;
            // Because the view model's catch path also raises the end notice, this box appears
            // after the error box when a removal fails.
            MessageBox.Show("Done !", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
