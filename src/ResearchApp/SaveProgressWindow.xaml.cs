/*
 * Backs a save-progress window: the view model holds saved and total counts and derives a
 * completion percentage for binding. Each count setter also announces ProgressCompleted, so
 * bindings refresh whichever count changes.
 */
using BrideBex.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace ResearchApp
{
    /// <summary>
    /// Interaction logic for SaveProgressWindow.xaml
    /// </summary>
    public partial class SaveProgressWindow : Window
    {
        public SaveProgressWindow()
        {
            InitializeComponent();
        }
    }

    public class SaveProgressWindow_ViewModel : ViewModel
    {
        private int _savedCount;
        public int SavedCount
        {
            get { return _savedCount; }
            set 
            {
                _savedCount = value;
                RaisePropertyChanged("SavedCount");
                // ProgressCompleted is derived from both counts, so it must be re-announced here
                // or a bound progress display would go stale.
                RaisePropertyChanged("ProgressCompleted");
            }
        }
        private int _totalCount;
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
                RaisePropertyChanged("ProgressCompleted");
            }
        }
        public double ProgressCompleted
        {
            get
            {
                // A zero total returns 0 instead of dividing by zero.
                if (TotalCount == 0) return 0;
                // The cast forces floating-point division: 3 saved of 8 gives 37.5, where integer
                // division would give 0.
                return (double)SavedCount / TotalCount * 100.0;
            }
        }

        public SaveProgressWindow_ViewModel()
            : base()
        {
            _savedCount = 0;
            _totalCount = 0;
        }
        public void SaveProgressUpdated(int saved, int total)
        {
            // Listeners notified by this first assignment see the new saved count paired with the
            // old total until the next line runs.
            this.SavedCount = saved;
            this.TotalCount = total;
        }
    }
}
