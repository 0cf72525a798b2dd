using BrideBex.CaseViewerV2.View;
using BrideBex.ConnectionManagement;
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CaseValidationTool
{
    /// <summary>
    /// Interaction logic for QuestionWindow.xaml
    /// </summary>
    public partial class QuestionWindow : Window
    {
        QuestionWindow_ViewModel m_vm;
        CyvavikConnection m_connection;

        /// <summary>
        /// DataContext is set before InitializeComponent so bindings resolve against the view model
        /// when the XAML first loads.
        /// </summary>
        public QuestionWindow(CyvavikConnection connection, QuestionWindow_ViewModel viewModel)
        {
            m_vm = viewModel;
            this.DataContext = m_vm;

            InitializeComponent();

            m_connection = connection;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Only answerable questions count here, so an unanswered question that is not
            // answerable never triggers this prompt.
            if (!m_vm.AllQuestionsAnswered())
            {
                MessageBoxResult result = MessageBox.Show("Not all questions were answered. Do you still want to submit this report.", "Incomplete Report.", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                if (result == MessageBoxResult.No)
                    return;
            }

            // Commit writes to the database before the next window opens; if it throws, this
            // window stays open and no selection window is created.
            m_vm.Commit();
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The original case selection time is handed back so the selection window
                // continues from when this case was picked.
                CaseSelectionWindow caseSelectionWindow = new CaseSelectionWindow(m_connection, m_vm.CaseSelectionTime);
                caseSelectionWindow.Show();
            }
            finally
            {
                // Reset in finally so a failing window constructor does not leave the wait cursor
                // in place.
                Mouse.OverrideCursor = null;
            }
            // IsCommitted is already true here, so Window_Closing lets the close through without
            // prompting.
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing prompts whenever uncommitted answers exist; a committed or untouched form
            // closes silently.
            if(m_vm.IsCommitted)
            {
                // Fine to close
            }
            else if(m_vm.AnyQuestionsAnswered())
            {
                MessageBoxResult result = MessageBox.Show("You have uncommitted responses. Are you sure you want to leave this window and discard these answers?", "Unsaved Responses", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);

                if (result == MessageBoxResult.Cancel)
                {
                    // Cancelling the close event keeps the window open with its answers intact.
                    e.Cancel = true;
                    return;
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Like Window_Closing, this prompts whenever any answer exists, even if all are
            // answered.
            if (m_vm.AnyQuestionsAnswered())
            {
                MessageBoxResult result = MessageBox.Show("You have uncommitted responses. Are you sure you want to leave this window and discard these answers?", "Unsaved Responses", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);

                if (result == MessageBoxResult.Cancel)
                    return;

                // Answers are cleared before Close, so Window_Closing sees nothing answered and
                // does not prompt a second time.
                m_vm.DiscardAnswers();
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                CaseSelectionWindow caseSelectionWindow = new CaseSelectionWindow(m_connection, m_vm.CaseSelectionTime);
                caseSelectionWindow.Show();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the case record alongside this window; this window stays open.
            MainWindow caseViewer = new MainWindow(m_connection, m_vm.CyvavikCaseId);
            caseViewer.Show();
        }

        // Save a copy of the rendered questions (this is a bit of a hacky way to do this, it would be better to produce a list
        // of the questions and pass that along to the report generator)
        private void RenderQuestionsToFile(string location)
        {
            // The first module is taken out of the shared collection so it is left out of the
            // image, and put back at index 0 once the file is written.
            QuestionModule tempModule = m_vm.QuestionModules[0];
            m_vm.QuestionModules.RemoveAt(0);

            // This window is never shown; it shares the same view model and is only used as a
            // layout host for rendering.
            QuestionWindow newWindow = new QuestionWindow(m_connection, m_vm);
            ItemsControl target = newWindow.QuestionDataGrid;

            // Measuring with unbounded size gives the full content height rather than the
            // on-screen height.
            target.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            target.Arrange(new Rect(0, 0, 1000, 2000));
            target.UpdateLayout();

            // At 96 dpi one pixel equals one layout unit; a desired height of 1534.6 gives a
            // 1534-pixel-tall bitmap, 1000 pixels wide.
            RenderTargetBitmap bmp = new RenderTargetBitmap(
                            1000, (int)target.DesiredSize.Height, 96d, 96d, PixelFormats.Pbgra32);

            bmp.Render(target);

            // Parent of this DirectoryInfo is the folder that will hold the file.
            DirectoryInfo dir = new DirectoryInfo(location);

            // Create any missing folders in the path
            if (!dir.Parent.Exists)
                dir.Parent.Create();

            // FileMode.Create overwrites an existing file at the chosen path.
            FileStream fileStream = new FileStream(location, FileMode.Create);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));

            encoder.Save(fileStream);
            fileStream.Close();

            m_vm.QuestionModules.Insert(0, tempModule);

            // Relayout so the visible list reflects the module that was put back.
            MainLayoutGrid.UpdateLayout();
            QuestionScrollViewer.UpdateLayout();
        }

        private void CopyMrn_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(m_vm.Mrn);
        }

        private void Image_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();

            // Default file name
            dialog.FileName = m_vm.CyvavikCaseId.ToString();

            // Default file extension
            dialog.DefaultExt = ".png";

            // Available file extensions
            dialog.Filter = "Image files (*.png)|*.png|All files (*.*)|*.*";

            // ShowDialog returns a nullable bool; only an explicit true saves.
            if (dialog.ShowDialog() == true)
            {
                RenderQuestionsToFile(dialog.FileName);
            }
        }

        // Hack: Translate into bold run where the file answer contains <b> formatting.
        // In the future we could instead make a custom converter that takes the answer and
        // translates it into a list of Blocks which could be applied to the TextBlock
        private void TextBlock_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            TextBlock textBlock = (TextBlock)sender;
            string s = textBlock.Text;

            // Only the first <b>...</b> pair is made bold; 3 and 4 are the lengths of "<b>" and
            // "</b>". "Age <b>over 80</b> years" becomes "Age ", bold "over 80", " years".
            if(s.Contains("<b>"))
            {
                // Clearing Text removes the existing content so the three runs replace it rather
                // than append to it.
                textBlock.Text = "";
                int startIdx = s.IndexOf("<b>");
                int endIdx = s.IndexOf("</b>");
                textBlock.Inlines.Add(new Run(s.Substring(0, startIdx)));
                textBlock.Inlines.Add(new Bold(new Run(s.Substring(startIdx + 3, endIdx - (startIdx + 3)))));
                textBlock.Inlines.Add(new Run(s.Substring(endIdx + 4)));
            }
        }
    }
}
