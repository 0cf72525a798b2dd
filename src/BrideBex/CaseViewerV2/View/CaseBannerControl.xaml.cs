/*
 * Backs a user control bound to a CaseModel whose two click handlers copy the case's CyvavikCaseId
 * or MRN to the system clipboard, showing a message box when the clipboard cannot be opened.
 */
using BrideBex.CaseViewerV2.Model;
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// Interaction logic for CaseBannerControl.xaml
    /// </summary>
    public partial class CaseBannerControl : UserControl
    {
        public CaseBannerControl()
        {
            InitializeComponent();
        }

        private void CopyCaseId_Click(object sender, RoutedEventArgs e)
        {
            // Returns quietly when the DataContext is not a CaseModel, for example before the
            // control is bound.
            var c = DataContext as CaseModel;
            if (c == null)
                return;

            try
            {
                Clipboard.SetText(c.CyvavikCaseId.ToString());
            }
            catch
            {
                MessageBox.Show("Unable to open the clipboard");
            }
        }

        private void CopyMrn_Click(object sender, RoutedEventArgs e)
        {
            var c = DataContext as CaseModel;
            if (c == null)
                return;

            // A null MRN gets a message instead of being copied.
            if (c.MRN == null)
            {
                MessageBox.Show("MRN not available");
            }
            else
            {
                try
                {
                    Clipboard.SetText(c.MRN.ToString());
                }
                catch
                {
                    MessageBox.Show("Unable to open the clipboard");
                }
            }
        }
    }
}
