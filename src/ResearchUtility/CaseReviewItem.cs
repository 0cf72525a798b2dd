using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ResearchUtility
{
    /// <summary>
    /// A CaseReviewItem represents a single Patient Case that is being manually mapped
    /// </summary>
    public class CaseReviewItem
    {
        // The actual case to represent
        public Guid CyvavikCaseId { get; set; }
        // Which partition (CYVAVIK_Transfusion, CYVAVIK_ICUAdmissions, etc...) this case resides in
        public string Partition { get; set; }
        // All of the questions that need to be reviewed for this case
        public List<object> Questions { get; set; }

        // Determines if the user has reviewed all of the items for this case
        public bool IsCompleted
        {
            // Recomputed on every read by rescanning all questions; nothing is cached.
            get { return IsCompletedFunction(); }
        }
        // Determines which questions are incomplete, used for the warning box when switching cases in the middle of a partially completed one
        public List<string> IncompleteQuestions
        {
            get { return IncompleteQuestionsFunction(); }
        }
        // This is used for the CaseViewer listbox to display the list of partially/not/fully completed cases under each partition
        public string Header { get; set; }

        // Default Constructor
        public CaseReviewItem(Guid cyvavikCaseId, string partition, string header, List<object> questions = null)
        {
            this.CyvavikCaseId = cyvavikCaseId;
            this.Partition = partition;
            this.Questions = questions;
            this.Header = header;
            // Just in case someone passed in a null list of questions
            if (this.Questions == null)
                this.Questions = new List<object>();
        }

        // Creates the list of all of the incomplete Multi/Single select questions for this case
        private List<string> IncompleteQuestionsFunction()
        {
            // Temporary list of all of the incomplete indices for this Case
            // Item1 is the actual column name in the database, Item2 is the more readable version of the column name
            List<Tuple<string, string>> incompleteQuestionsTemp = new List<Tuple<string, string>>();
            // This is a dictionary of form <question, questionsList>
            //      This is used to keep track of the multiselect questions
            //      All multiselect questions of the same question/type (ie all ASA status multiselects) are in a list
            Dictionary<string, List<ReviewQuestionMultiSelect>> multiSelectGroups = new Dictionary<string, List<ReviewQuestionMultiSelect>>();


            // Runs over each list of questions to find the incomplete questions
            foreach (object singleQuestion in Questions)
            {
                // This needs to be a check on the data type to check if its a singleselect question
                if (singleQuestion is ReviewQuestionSingleSelect)
                {
                    // Since its a ReviewQuestionSingleSelect, it has AvailableAnswers and a SelectedAnswer
                    ReviewQuestionSingleSelect singleSelectQuestion = (ReviewQuestionSingleSelect)singleQuestion;
                    // if SelectedAnswer is null, that means its not filled out, and the Case is incomplete.
                    // Also, if the SelectedAnswer is set, but it has FreeText, and the field is empty, this question is incomplete
                    // The HasFreeText flag is only true of SelectedAnswer is set
                    if ((singleSelectQuestion.SelectedAnswer == null) ||
                        (singleSelectQuestion.SelectedAnswer != null && singleSelectQuestion.SelectedAnswer.HasFreeText &&
                        (singleSelectQuestion.FreeTextAnswer == null || singleSelectQuestion.FreeTextAnswer == "")))
                    {
                        // This question is incomplete, so add it to the list
                        incompleteQuestionsTemp.Add(new Tuple<string, string>(singleSelectQuestion.Question, singleSelectQuestion.DisplayQuestion));
                    }
                }
                else if (singleQuestion is ReviewQuestionMultiSelect)
                {
                    //The question needs to be cast to a MultiSelect so it can use the MultiSelect Members
                    ReviewQuestionMultiSelect multiSelectQuestion = (ReviewQuestionMultiSelect)singleQuestion;
                    //This is a poor method of determining question equality, but it'll work for now
                    string groupKey = multiSelectQuestion.Question.Substring(0, multiSelectQuestion.Question.IndexOf("_Multiselect_", multiSelectQuestion.Question.IndexOf("->")));
                    // The group key is the column name up to the first "_Multiselect_" that comes
                    // after "->", so both markers must be present. Trailing non-letters are then
                    // trimmed, e.g. "T->Status2_Multiselect_A" gives "T->Status2" and then
                    // "T->Status".
                    while (!Char.IsLetter(groupKey, groupKey.Length - 1))
                    {
                        groupKey = groupKey.Substring(0, groupKey.Length - 1);
                    }
                    // Answers that share a key form one group, because completeness is judged per
                    // group below rather than per answer.
                    if (!multiSelectGroups.ContainsKey(groupKey))
                    {
                        List<ReviewQuestionMultiSelect> L = new List<ReviewQuestionMultiSelect>();
                        L.Add(multiSelectQuestion);
                        multiSelectGroups.Add(groupKey, L);
                    }
                    else
                    {
                        multiSelectGroups[groupKey].Add(multiSelectQuestion);
                    }
                }
                else if (singleQuestion is ReviewEnabler)
                {
                    ReviewEnabler enabler = (ReviewEnabler)singleQuestion;
                    if (enabler.SelectedAnswer == null)
                    {
                        incompleteQuestionsTemp.Add(new Tuple<string, string>(enabler.Question, enabler.DisplayQuestion));
                    }
                    //Enabler says no, give an empty list to indicate success
                    else if(enabler.SelectedAnswer.Id == 0)
                    {
                        // An enabler answered with Id 0 ends the scan with an empty list. The case
                        // then counts as complete regardless of any other question, including ones
                        // already collected.
                        return new List<string>();
                    }
                }
                else
                {
                    // Any other object in Questions makes IncompleteQuestions, IsCompleted and the
                    // save all throw.
                    throw new Exception("Unknown question type");
                }
            }


            // All answers are converted into Multiselects in the database
            // This means that the singleselects need to be matched up and added to the incompleteQuestions list
            foreach (KeyValuePair<string, List<ReviewQuestionMultiSelect>> entry in multiSelectGroups)
            {
                // A group is incomplete when none of its answers is true. A true answer that needs
                // free text but has none is listed on its own.
                bool atLeastOne = false;
                foreach (ReviewQuestionMultiSelect q in entry.Value)
                {
                    if (q.AnswerIsTrue)
                    {
                        if (q.AvailableAnswer.HasFreeText && (q.FreeTextAnswer == null || q.FreeTextAnswer == ""))
                        {
                            incompleteQuestionsTemp.Add(new Tuple<string, string>(q.Question, q.DisplayQuestion));
                        }
                        atLeastOne = true;
                    }
                }
                if (!atLeastOne)
                {
                    // The first answer of the group stands for the whole group in the list.
                    incompleteQuestionsTemp.Add(new Tuple<string, string>(entry.Value[0].Question, entry.Value[0].DisplayQuestion));
                }
            }

            // Since this function finds the display questions in an arbitrary order, we should sort them, primarily for the warning box
            incompleteQuestionsTemp.Sort((t1, t2) => t1.Item2.CompareTo(t2.Item2));
            // Remove any duplicates from the sorted list
            for (int i = 1; i < incompleteQuestionsTemp.Count; )
            {
                // The list is sorted by display text, so equal entries are adjacent. Entries with
                // the same display text collapse to one, even when their column names differ. The
                // index only advances when nothing is removed, so runs of three or more are fully
                // reduced.
                if (incompleteQuestionsTemp[i].Item2 == incompleteQuestionsTemp[i - 1].Item2)
                {
                    incompleteQuestionsTemp.Remove(incompleteQuestionsTemp[i]);
                }
                else
                {
                    ++i;
                }
            }
            // Sort the remaining terms again, this time by column name
            incompleteQuestionsTemp.Sort((t1, t2) => t1.Item1.CompareTo(t2.Item1));

            // Copy the list of incomplete display questions to a List<string> object and return it
            List<string> output = new List<string>();
            // The final order is by column name, but only the display text is returned.
            foreach (Tuple<string, string> tup in incompleteQuestionsTemp)
            {
                output.Add(tup.Item2);
            }
            return output;
        }
        private bool IsCompletedFunction()
        {
            // Complete means nothing is reported as incomplete, which includes the enabler-Id-0
            // shortcut.
            if (IncompleteQuestions.Count == 0)
            {
                return true;
            }
            return false;
        }
    }
}
