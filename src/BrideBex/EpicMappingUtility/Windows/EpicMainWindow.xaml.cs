/*
 * Window that takes concept types and concepts already read and, after InitializeComponent, makes
 * a view model over them its DataContext.
 */
using System.Collections.Generic;
using System.Windows;

namespace BrideBex.EpicMappingUtility.Windows {
    /// <summary>
    /// Interaction logic for EpicMainWindow.xaml
    /// </summary>
    public partial class EpicMainWindow : Window {
        public EpicMainWindow(List<CyvavikConceptType> conceptTypes, List<CyvavikConcept> concepts) {
            InitializeComponent();
            DataContext = new EpicMainWindow_ViewModel(conceptTypes, concepts);
        }
    }
}
