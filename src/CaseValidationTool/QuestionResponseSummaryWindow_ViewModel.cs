/*
 * Holds a month's question summaries and the database connection for the summary window, along
 * with the summary and case response the user has selected. Summaries, Month and Connection are
 * set once by the constructor.
 */
using BrideBex.ConnectionManagement;
using BrideBex.Helpers;
using System;
using System.Collections.Generic;

namespace BrideBex.CaseValidator
{
    /// <summary>
    /// A month's question response summary: one row per question, and the case responses of the
    /// selected question.
    /// </summary>
    public class QuestionResponseSummaryWindow_ViewModel : NotificationObject
    {
        public List<QuestionSummary> Summaries { get; private set; }
        public DateTime Month { get; private set; }
        public CyvavikConnection Connection { get; private set; }

        QuestionSummary m_selectedSummary;
        public QuestionSummary SelectedSummary
        {
            get { return m_selectedSummary; }
            set
            {
                // Notifies on every set, even when the value has not changed.
                m_selectedSummary = value;
                RaisePropertyChanged("SelectedSummary");
            }
        }

        /// <summary>
        /// Raises no change notification; the window's double-click handler reads it to choose the
        /// case to open.
        /// </summary>
        public CaseQuestion SelectedCaseQuestion { get; set; }

        public QuestionResponseSummaryWindow_ViewModel(List<QuestionSummary> summaries, DateTime month, CyvavikConnection connection)
        {
            Summaries = summaries;
            Month = month;
            Connection = connection;
        }
    }
}
