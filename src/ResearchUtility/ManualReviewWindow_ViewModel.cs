using BrideBex;
using BrideBex.CaseViewerV2.View;
using BrideBex.ConnectionManagement;
using BrideBex.Helpers;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Threading;
using System.Windows;

namespace ResearchUtility
{
    /// <summary>
    /// Steps through the cases of one research table, one partition at a time. Every move first
    /// saves the current case, then warns about unanswered questions, and only then changes case. A
    /// separate viewer window shows the current case.
    /// </summary>
    public class ManualReviewWindow_ViewModel : NotificationObject
    {
        /// <summary>
        /// Counts only the completed cases of the current partition, as produced by
        /// CountCasesMapped.
        /// </summary>
        private int m_casesMapped;  // This is the number of cases that are completed, used for the progress bar
        private string m_currentPartition;
        private int m_currentCaseIndex;
        // This is the connection to query the database
        private CyvavikConnection m_researchConnection;
        private CyvavikConnection m_mainConnection;
        private CaseReviewTableInfo m_tableInfo;
        public MainWindow CaseViewerWindow
        {
            get;
            set;
        }
        /// <summary>
        /// The list of all cases for this specific table
        /// </summary>
        public List<CaseReviewItem> CaseList
        {
            get;
            set;
        }
        /// <summary>
        /// The list of all cases for the current partition
        /// </summary>
        public List<CaseReviewItem> DisplayedCaseList
        {
            get;
            set;
        }
        /// <summary>
        /// The total number of cases in the partition
        /// </summary>
        public int CasesInPartition
        {
            // Valid only after DisplayedCaseList is set, which the constructor does through
            // CurrentPartition.
            get { return DisplayedCaseList.Count; }
        }
        /// <summary>
        /// The total number of cases that are completed
        /// </summary>
        public int CasesMapped
        {
            get { return m_casesMapped; }
            set
            {
                m_casesMapped = value;
                RaisePropertyChanged("CasesMapped");
                RaisePropertyChanged("CasesMappedPercentage");
            }
        }
        /// <summary>
        /// Small wrapper to put both the current cases index and total number of cases in the same output
        /// </summary>
        public string DisplayIndex
        {
            // Shown 1-based, e.g. index 4 in a partition of 20 reads "5 / 20".
            get { return (m_currentCaseIndex + 1).ToString() + " / " + CasesInPartition.ToString(); }
        }
        /// <summary>
        /// Small wrapper to convert CasesMapped from a count to a percentage
        /// </summary>
        public string CasesMappedPercentage
        {
            // Rounded to three decimals, e.g. 1 of 3 mapped gives "33.333 %".
            get { return Math.Round(((double)CasesMapped / (double)CasesInPartition) * 100.0, 3).ToString() + " %"; }
        }
        /// <summary>
        /// List of all the partitions for this table
        /// </summary>
        public List<string> Partitions
        {
            get;
            set;
        }
        /// <summary>
        /// The current partition that is being mapped/looked at
        /// </summary>
        public string CurrentPartition
        {
            get { return m_currentPartition; }
            // Goes through ChangePartition. That may save, warn and refuse, and a refused value is
            // put back afterwards on the dispatcher.
            set { ChangePartition(value); }
        }
        /// <summary>
        /// The current case to display a case for
        /// </summary>
        public int CurrentCaseIndex
        {
            get { return m_currentCaseIndex; }
            // Raises no notification; OpenCurrentCase raises it after a move.
            set { m_currentCaseIndex = value; }
        }
        /// <summary>
        /// Just a wrapper to retrieve the list of questions for the current case
        /// </summary>
        public CaseReviewItem CurrentCase
        {
            // Every partition comes from at least one case, so DisplayedCaseList is never empty
            // once set.
            get { return DisplayedCaseList[CurrentCaseIndex]; }
        }
        /// <summary>
        /// This isn't needed at the moment, but may be needed to get rid of the m_tableInfo private varible
        /// </summary>
        public string ResearchTable
        {
            get { return m_tableInfo.SourceTable; }
        }


        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="mainConnection"></param>
        /// <param name="researchConnection"></param>
        public ManualReviewWindow_ViewModel(CyvavikConnection researchConnection, CyvavikConnection mainConnection, List<CaseReviewItem> caseList, CaseReviewTableInfo tableInfo)
        {
            m_researchConnection = researchConnection;
            m_mainConnection = mainConnection;
            CaseList = caseList;
            m_tableInfo = tableInfo;
            // Create a partition list
            Partitions = new List<string>();
            // Partitions are distinct, in first-seen order until sorted. An empty caseList leaves
            // this empty, and reading Partitions[0] below then throws.
            foreach (CaseReviewItem c in CaseList)
            {
                if (!Partitions.Contains(c.Partition))
                    Partitions.Add(c.Partition);
            }
            // Sort them alphabetically
            Partitions.Sort();
            // The viewer must exist before CurrentPartition is set, because ChangePartition opens
            // the first case in it.
            CheckViewerWindow();

            // Initialize the current case list to the first partition
            CurrentPartition = Partitions[0];

            CasesMapped = CountCasesMapped(CurrentPartition);
        }

        /// <summary>
        /// Just a method to ensure that CaseViewerWindow gets initialized before any reference to it. 
        /// Has to be in a method due to name conflicts with MainWindow.xaml
        /// </summary>
        private void CheckViewerWindow()
        {
            // The viewer is recreated when it was never made or is no longer loaded.
            if (CaseViewerWindow == null || !(CaseViewerWindow.IsLoaded))
            {
                CaseViewerWindow = new MainWindow(m_mainConnection);
                CaseViewerWindow.Show();
            }
        }

        /// <summary>
        /// Moves the active partition to which ever is new
        /// </summary>
        /// <param name="newPartition">The new partition to switch to</param>
        public void ChangePartition(string newPartition)
        {
            // DisplayedCaseList is null only during construction, so the first call skips the save
            // and the warning.
            if (DisplayedCaseList != null)
            {
                // Have to save the mappings before asking if they want to continue if its incomplete,
                // In case they load a new case due to the incomplete case, when the case is loaded
                // it deletes all of the current answers from the screen to populate it with the new one.
                // This sequence of method calls ensures this is not the case.
                SaveCurrentCaseMappings();
                string oldPartition = m_currentPartition;
                
                // While the warning is open, CurrentPartition already reads the new value.
                m_currentPartition = newPartition;
                if(!IgnoreIncompleteCase())
                {
                    // If we run this immediately, the call to RaisePropertyChanged() causes a new listbox item to be selected,
                    // Which is in the middle of an event (in Window_CaseTypeSelectionChanged), so this explodes
                    //  This Dispatcher.BeginInvoke call with the lambda function queues the function to run after this current
                    // function completes. Once its run, all of the selected items should be updated
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                                        new Action(() => { m_currentPartition = oldPartition; RaisePropertyChanged("CurrentPartition"); }));
                    // Do not change the current item, and do not update the screen. Their choice was invalid, so stay where we are
                    return;
                } // else, the new Partition is valid, so finish out this function call
                
            }

            m_currentPartition = newPartition;
            // The list must be replaced before the index is reset and OpenCurrentCase reads
            // CurrentCase.
            DisplayedCaseList = SearchForPartition(CurrentPartition);
            CasesMapped = CountCasesMapped(CurrentPartition);
            CurrentCaseIndex = 0;
            OpenCurrentCase();
            // Raised last so bound controls see the new list and case together.
            RaisePropertyChanged("CurrentPartition");
            RaisePropertyChanged("CasesInPartition");
        }
        /// <summary>
        /// Moves to the previous case if there is one
        /// </summary>
        public void PreviousCase()
        {
            // Have to save the mappings before asking if they want to continue if its incomplete,
            // In case they load a new case due to the incomplete case, when the case is loaded
            // it deletes all of the current answers from the screen to populate it with the new one.
            // This sequence of method calls ensures this is not the case.
            SaveCurrentCaseMappings();
            // The save always happens, even when the user then refuses to move.
            if (!IgnoreIncompleteCase()) { return; }

            // At the first case the save and the warning still run, but nothing moves.
            if (CurrentCaseIndex == 0) return;
            CurrentCaseIndex--;
            OpenCurrentCase();
        }
        /// <summary>
        /// Moves to the next case if there is one
        /// </summary>
        public void NextCase()
        {
            // Have to save the mappings before asking if they want to continue if its incomplete,
            // In case they load a new case due to the incomplete case, when the case is loaded
            // it deletes all of the current answers from the screen to populate it with the new one.
            // This sequence of method calls ensures this is not the case.
            SaveCurrentCaseMappings();
            if (!IgnoreIncompleteCase()) { return; }

            // There is no wrap-around here, unlike FindNextUnmappedCase.
            if (CurrentCaseIndex == DisplayedCaseList.Count - 1) return;
            CurrentCaseIndex++;
            OpenCurrentCase();
        }

        public bool IgnoreIncompleteCase()
        {
            if (!CurrentCase.IsCompleted)
            {
                IncompleteQuestionsWarning warning = new IncompleteQuestionsWarning(this.CurrentCase.IncompleteQuestions);
                // True means the user chose to move on despite unanswered questions. A complete
                // case never shows the dialog.
                return warning.ShowDialog().Value;
            }
            return true;
        }

        /// <summary>
        /// Moves to the next case that has not been mapped yet
        /// </summary>
        public void FindNextUnmappedCase()
        {
            // Have to save the mappings before asking if they want to continue if its incomplete,
            // In case they load a new case due to the incomplete case, when the case is loaded
            // it deletes all of the current answers from the screen to populate it with the new one.
            // This sequence of method calls ensures this is not the case.
            SaveCurrentCaseMappings();
            if (!IgnoreIncompleteCase()) { return; }

            int index = CurrentCaseIndex;
            // This is a circular search that starts after the current case and stops on returning
            // to it. For example, with 5 cases and index 3 it checks 4, 0, 1, 2. With a single
            // case the loop does not run.
            for (int i = index + 1; i % DisplayedCaseList.Count != index; ++i)
            {
                if (!DisplayedCaseList[i % DisplayedCaseList.Count].IsCompleted)
                {
                    CurrentCaseIndex = i % DisplayedCaseList.Count;
                    break;
                }
            }
            // If every other case is complete the index is unchanged, so nothing is reopened.
            if (CurrentCaseIndex != index)
                OpenCurrentCase();
        }
        /// <summary>
        /// Opens the current case that is selected in the case viewer window
        /// </summary>
        public void OpenCurrentCase()
        {
            Guid currentID = CurrentCase.CyvavikCaseId;
            // ManualReviewWindow refuses to let the viewer close, so the viewer is expected to be
            // loaded here.
            CaseViewerWindow.OpenNewCase(currentID);
            RaisePropertyChanged("CurrentCaseIndex");
            RaisePropertyChanged("DisplayIndex");
            RaisePropertyChanged("CurrentCase");
            // Recounted after every move, because the case just left may have been saved as
            // complete.
            CasesMapped = CountCasesMapped(CurrentPartition);
        }
        /// <summary>
        /// Saves the changes to the database whenever a user switches cases, partitions, or tries to close the window
        /// </summary>
        public void SaveCurrentCaseMappings()
        {
            // Writes every question of the current case, answered or not, as one UPDATE per column
            // on the row with this case id. An unanswered single select or enabler writes NULL; a
            // multiselect writes 1 or 0. The updates share no transaction, so a failure part way
            // leaves earlier columns written.
            using (SqlConnection connection = new SqlConnection(m_researchConnection.BuildConnectionString()))
            {
                connection.Open();
                SqlCommand sqlCommand = connection.CreateCommand();
                foreach (object question in this.CurrentCase.Questions)
                {
                    if(question is ReviewQuestionSingleSelect)
                    {
                        ReviewQuestionSingleSelect singleSelectQ = (ReviewQuestionSingleSelect)question;
                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        object answerStatement = DBNull.Value;
                        if(singleSelectQ.SelectedAnswer != null)
                            answerStatement = singleSelectQ.SelectedAnswer.Id;
                        // One command is reused for every question, so its old parameters must go
                        // first.
                        sqlCommand.Parameters.Clear();
                        // The column name is bracketed with "]" doubled so names holding "->" or
                        // spaces are valid identifiers. SourceTable is inserted as given and must
                        // already be a valid table reference.
                        sqlCommand.CommandText = "UPDATE " + this.m_tableInfo.SourceTable + " SET [" + 
                            singleSelectQ.Question.Replace("]", "]]") + "] = @answer" +
                            " WHERE CYVAVIK_Case_ID = @cyvavikCaseID";
                        sqlCommand.Parameters.AddWithValue("@answer", answerStatement);
                        sqlCommand.Parameters.AddWithValue("@cyvavikCaseID", this.CurrentCase.CyvavikCaseId);
                        sqlCommand.ExecuteNonQuery();
                        if (singleSelectQ.SelectedAnswer != null)
                        {
                            // Free text is kept only when the selected answer allows it. With no
                            // selection the flag is false, so the column is written the same way
                            // as for an empty answer.
                            this.UpdateFreeTextColumn(singleSelectQ.Question, singleSelectQ.FreeTextAnswer != null ? singleSelectQ.FreeTextAnswer : "NULL", singleSelectQ.SelectedAnswer.HasFreeText);
                        }
                        else
                        {
                            this.UpdateFreeTextColumn(singleSelectQ.Question, singleSelectQ.FreeTextAnswer != null ? singleSelectQ.FreeTextAnswer : "NULL", false);
                        }
                    }
                    else if (question is ReviewQuestionMultiSelect)
                    {
                        ReviewQuestionMultiSelect multiSelectQ = (ReviewQuestionMultiSelect)question;
                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        int answerStatement;
                        if (multiSelectQ.AnswerIsTrue)
                        {
                            answerStatement = 1;
                        }
                        else 
                        {
                            answerStatement = 0;
                        }
                        sqlCommand.Parameters.Clear();
                        sqlCommand.CommandText = "UPDATE " + this.m_tableInfo.SourceTable + " SET [" +
                            multiSelectQ.Question.Replace("]", "]]") + "] = @answer" +
                            " WHERE CYVAVIK_Case_ID = @cyvavikCaseID";
                        sqlCommand.Parameters.AddWithValue("@answer", answerStatement);
                        sqlCommand.Parameters.AddWithValue("@cyvavikCaseID", this.CurrentCase.CyvavikCaseId);
                        sqlCommand.ExecuteNonQuery();
                        if (multiSelectQ.AnswerIsTrue)
                        {
                            this.UpdateFreeTextColumn(multiSelectQ.Question, multiSelectQ.FreeTextAnswer, multiSelectQ.AvailableAnswer.HasFreeText);
                        }
                        else
                        {
                            // A false multiselect clears its free text column the same way.
                            this.UpdateFreeTextColumn(multiSelectQ.Question, "NULL", multiSelectQ.AvailableAnswer.HasFreeText);
                        }
                    }
                    else if (question is ReviewEnabler)
                    {
                        ReviewEnabler enabler = (ReviewEnabler)question;
                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        object answerStatement = DBNull.Value;
                        if (enabler.SelectedAnswer != null)
                            answerStatement = enabler.SelectedAnswer.Id;
                        sqlCommand.Parameters.Clear();
                        sqlCommand.CommandText = "UPDATE " + this.m_tableInfo.SourceTable + " SET [" + 
                            enabler.Question.Replace("]", "]]") + "] = @answer" +
                            " WHERE CYVAVIK_Case_ID = @cyvavikCaseID";
                        sqlCommand.Parameters.AddWithValue("@answer", answerStatement);
                        sqlCommand.Parameters.AddWithValue("@cyvavikCaseID", this.CurrentCase.CyvavikCaseId);
                        // Enablers have no free text column.
                        sqlCommand.ExecuteNonQuery();
                    }
                    else
                    {
                        throw new Exception("Unknown question type");
                    }
                }
            }
        }

        /// <summary>
        /// Opens its own connection while the caller's connection is still open. It reads
        /// CurrentCase, so it must run before the index moves.
        /// </summary>
        private void UpdateFreeTextColumn(string Question, string FreeTextAnswer, bool HasFreeText)
        {
            using (SqlConnection FreeTextConn = new SqlConnection(m_researchConnection.BuildConnectionString()))
            {
                FreeTextConn.Open();
                SqlCommand sqlCommand = FreeTextConn.CreateCommand();
                string freeTextAns = "NULL";
                // The text is sent only when non-empty and the answer allows free text; otherwise
                // the string "NULL" is passed to the procedure.
                if (FreeTextAnswer != null && FreeTextAnswer != "" && HasFreeText)
                {
                    freeTextAns = FreeTextAnswer;
                }
                sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                sqlCommand.Parameters.Clear();
                sqlCommand.CommandText = "UpdateFreeTextColumn";
                sqlCommand.Parameters.AddWithValue("@tableName", this.m_tableInfo.SourceTable);
                sqlCommand.Parameters.AddWithValue("@columnName", Question);
                sqlCommand.Parameters.AddWithValue("@answer", freeTextAns);
                sqlCommand.Parameters.AddWithValue("@cyvavikCaseID", this.CurrentCase.CyvavikCaseId);
                sqlCommand.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Determines the number of cases that are fully mapped.
        /// </summary>
        /// <param name="partition">The partition to count the number of mapped cases in</param>
        /// <returns>The number of cases that are fully mapped in this partition</returns>
        private int CountCasesMapped(string partition)
        {
            int count = 0;
            foreach (CaseReviewItem single in CaseList)
            {
                // Scans the whole CaseList but counts only cases in the given partition, and each
                // IsCompleted read rescans that case's questions.
                if (single.IsCompleted && single.Partition == partition)
                    count++;
            }
            return count;
        }
        /// <summary>
        /// Returns the list of all cases in the target partition
        /// </summary>
        /// <param name="partition">The partition to retrieve all cases in</param>
        /// <returns>The subset of the case list that only includes cases in the target partition</returns>
        private List<CaseReviewItem> SearchForPartition(string partition)
        {
            List<CaseReviewItem> output = new List<CaseReviewItem>();
            foreach (CaseReviewItem c in CaseList)
            {
                // Keeps CaseList order, so case indexes follow the input list.
                if (c.Partition == partition)
                    output.Add(c);
            }
            return output;

        }
    }
}
