using BrideBex.CaseValidator;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CaseValidationTool
{
    /// <summary>
    /// Contains a series of questions tagged with the same time range within the case
    /// </summary>
    public class QuestionModule
    {
        /// <summary>
        /// Name of the module
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Leftmost range bound
        /// </summary>
        public DateTime? RangeStart { get; set; }

        /// <summary>
        /// Rightmost range bound
        /// </summary>
        public DateTime? RangeEnd { get; set; }

        /// <summary>
        /// The type of range serving as the leftmost boundary, if any
        /// </summary>
        public string RangeStartType { get; set; }

        /// <summary>
        /// The type of range serving as the rightmost boundary, if any
        /// </summary>
        public string RangeEndType { get; set; }

        /// <summary>
        /// List of questions
        /// </summary>
        public List<Question> Questions { get; set; }

        /// <summary>
        /// Text description for user-feasible display
        /// </summary>
        public string RangeDisplayLabel
        {
            get
            {
                // This picks the same branch as RangeTooltip, but shows the range type names
                // instead of the actual times.
                if (RangeStart != null && RangeEnd != null)
                {
                    return String.Format("From {0} to {1}", RangeStartType, RangeEndType);
                }
                else if (RangeEnd != null)
                {
                    return String.Format("Anytime before {0}", RangeEndType);
                }
                else if (RangeStart != null)
                {
                    return String.Format("Anytime after {0}", RangeStartType);
                }
                else
                    return "No Time Restriction";

            }
        }

        public string RangeTooltip
        {
            get
            {
                if (RangeStart != null && RangeEnd != null)
                {
                    // The "g" format is short date plus short time in the current culture, for
                    // example "From 3/5/2016 7:30 AM to 3/5/2016 9:00 AM".
                    return String.Format("From {0:g} to {1:g}", RangeStart, RangeEnd);
                }
                else if (RangeEnd != null)
                {
                    return String.Format("Anytime before {0:g}", RangeEnd);
                }
                else if (RangeStart != null)
                {
                    return String.Format("Anytime after {0:g}", RangeStart);
                }
                else
                    return "No Time Restriction";

            }
        }
    }

    public class Question : INotifyPropertyChanged
    {
        /// <summary>
        /// Used when grouping questions together is desired, such as all the
        /// anesthesia conduct problems.  No grouping will occur if the field
        /// is null or an empty string.
        /// </summary>
        public string Group { get; set; }

        private string m_questionName;
        public string QuestionName
        {
            get { return m_questionName; }
            // QuestionName raises no change notification, so a binding shows the value present
            // when it first reads it.
            set { m_questionName = value; }
        }

        private string m_questionText;
        public string QuestionText
        {
            get { return m_questionText; }
            set
            {
                m_questionText = value;
                RaisePropertyChanged("QuestionText");
            }
        }

        private string m_questionText1;
        public string QuestionText1
        {
            get { return m_questionText1; }
            set
            {
                m_questionText1 = value;
                RaisePropertyChanged("QuestionText1");
            }
        }

        private string m_questionText2;
        public string QuestionText2
        {
            get { return m_questionText2; }
            set
            {
                m_questionText2 = value;
                RaisePropertyChanged("QuestionText2");
            }
        }

        private string m_questionText3;
        public string QuestionText3
        {
            get { return m_questionText3; }
            set
            {
                m_questionText3 = value;
                RaisePropertyChanged("QuestionText3");
            }
        }

        private bool m_questionFailed;
        public bool QuestionFailed
        {
            get { return m_questionFailed; }
            // QuestionFailed raises no change notification, and Answerable, which depends on it,
            // is never notified either.
            set { m_questionFailed = value; }
        }

        public string Tooltip { get; set; }

        /// <summary>
        /// A failed question counts as skipped and cannot be answered. A placeholder cannot be
        /// answered either.
        /// </summary>
        public bool Answerable { get { return !m_questionFailed && !IsPlaceholder; } } // If the question is skipped or it's just a placeholder, it may not be answered

        private bool _isPlaceholder = false;

        /// <summary>
        /// Used to indicate that a question is just a placeholder, so the user may put a comment in saying it was checked when nothing was found in the first place.
        /// </summary>
        public bool IsPlaceholder
        {
            get { return _isPlaceholder; }
            set { _isPlaceholder = value; }
        }

        /// <summary>
        /// The answer has three states: null means unanswered, true means yes and false means no.
        /// Answer and NegatedAnswer are two views of this one field.
        /// </summary>
        private bool? m_answer;
        public bool Answer
        {
            get { return (m_answer != null && m_answer.Value == true); }
            set
            {
                // Setting Answer to false clears the answer to null rather than storing no, so
                // unchecking one box never ticks the other.
                if (value)
                    m_answer = value;
                else
                    m_answer = null; // This matters not whether the question is answerable or not
                // Both notifications are raised because both properties are derived from the same
                // field.
                RaisePropertyChanged("NegatedAnswer");
                RaisePropertyChanged("Answer");
            }
        }

        public bool Answered { get { return m_answer != null; } }

        public bool NegatedAnswer
        {
            get { return (m_answer != null && m_answer.Value == false); }
            set
            {
                // Setting NegatedAnswer to true stores false, and setting it to false clears to
                // null.
                if (value)
                    m_answer = !value;
                else
                    m_answer = null; // This matters not whether the question is answerable or not
                RaisePropertyChanged("NegatedAnswer");
                RaisePropertyChanged("Answer");
            }
        }

        private string m_comments;
        public string Comments
        {
            get { return m_comments; }
            set
            {
                m_comments = value;
                RaisePropertyChanged("Comments");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void DiscardAnswer()
        {
            // No change notification is raised, so bound Answer and NegatedAnswer controls keep
            // showing the old state.
            m_answer = null;
         }
    }
}
