/*
 * Holds one distinct raw source value, how many rows carry it and the category it is mapped to,
 * and tracks whether that mapping differs from the last accepted one. The constructor records the
 * starting category id as the baseline, ValueChanged compares the current category against it, and
 * AcceptChanges makes the current category the new baseline.
 */
using BrideBex.Helpers;

namespace ResearchUtility
{
    public class ResearchValue : NotificationObject
    {
        private string m_rawValue;
        private int m_count;
        private MappingCategory m_categoricalValue;
        /// <summary>
        /// Baseline category id: null means unmapped, and int.MinValue marks a value that started
        /// inconsistent, so it reads as changed until AcceptChanges runs.
        /// </summary>
        private int? m_originalValue;        
        

        public string RawValue { get { return m_rawValue; } }
        public int Count { get { return m_count; } }
        public MappingCategory CategoricalValue 
        { 
            get 
            { 
                return m_categoricalValue; 
            }
            set 
            {
                m_categoricalValue = value;
                RaisePropertyChanged("CategoricalValue");
                // IsMapped is derived from the category, so its change is announced together with
                // it.
                RaisePropertyChanged("IsMapped");
            }
        }
        public bool IsMapped
        {
            get
            {
                return (m_categoricalValue != null);
            }
        }
        public bool IsInconsistent { get; set; }
        public bool ValueChanged 
        { 
            get 
            {
                // Example: built with category Id 3 and then set to Id 5 gives true, and
                // AcceptChanges then makes it false; an inconsistent value starts with no category
                // and a baseline of int.MinValue, so it reports true.
                if ((m_originalValue == null && m_categoricalValue == null))
                    return false;
                else if ((m_originalValue == null && m_categoricalValue != null))
                    return true;
                else if ((m_originalValue != null && m_categoricalValue == null))
                    return true;
                else if (m_originalValue != m_categoricalValue.Id) 
                    return true;
                else
                    return false;
            }    
        }

        public ResearchValue(string rawValue, int count, MappingCategory categoricalValue = null, bool isInconsistent = false)
        {
            m_rawValue = rawValue;
            m_count = count;
            m_categoricalValue = categoricalValue;
            IsInconsistent = isInconsistent;

            if (isInconsistent)
            {
                m_originalValue = int.MinValue;
                m_categoricalValue = null;
            }
            else if (categoricalValue != null)
                m_originalValue = categoricalValue.Id;
        }
        public void AcceptChanges()
        {
            if (CategoricalValue == null)
                m_originalValue = null;
            else
                m_originalValue = CategoricalValue.Id;
        }
    }
}
