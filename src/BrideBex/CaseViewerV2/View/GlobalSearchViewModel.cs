/*
 * Holds the state for searching one case's records and collecting chosen records into a cart.
 * Setting SearchString starts a one-shot 750 ms timer whose Elapsed handler runs SearchRecords,
 * which filters AllRecords by the typed terms and publishes the matches as DisplayedRecords after
 * ConvertRecords expands them and adds date separators. The cart methods change CartRecords in
 * place and then rebuild DisplayedCartRecords through the same ConvertRecords path. For undo,
 * callers call SaveUndoState before a cart change, and ApplyUndo restores the most recent
 * snapshot. Presets pairs labels with comma-joined number lists, the same separator SearchRecords
 * splits terms on.
 */
using BrideBex.CaseViewerV2.Model;
using BrideBex.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;

namespace BrideBex.CaseViewerV2.View
{
    public class GlobalSearchViewModel : NotificationObject
    {
        /// <summary>
        /// Selects which fields a search term is tested against; SearchRecords sets it per term
        /// from the term's prefix and uses All when there is no prefix.
        /// </summary>
        enum SearchType
        {
            All,
            CyvavikConcept,
            AimsVariable,
            Value
        }

        List<GenericRecord> _allRecords;
        public List<GenericRecord> AllRecords
        {
            get { return _allRecords; }
            set { _allRecords = value; RaisePropertyChanged("AllRecords"); }
        }

        /// <summary>
        /// Null until a search runs, and again whenever the search text is blank; otherwise it
        /// holds the converted matches, including DateRecord separators.
        /// </summary>
        List<GenericRecord> _displayedRecords;
        public List<GenericRecord> DisplayedRecords
        {
            get { return _displayedRecords; }
            set { _displayedRecords = value; RaisePropertyChanged("DisplayedRecords"); }
        }

        /// <summary>
        /// The cart methods mutate this list in place, so its own change notification fires only
        /// when the whole list is replaced, as ApplyUndo does.
        /// </summary>
        List<GenericRecord> _cartRecords;
        public List<GenericRecord> CartRecords
        {
            get { return _cartRecords; }
            set { _cartRecords = value; RaisePropertyChanged("CartRecords"); }
        }

        /// <summary>
        /// Display form of CartRecords, rebuilt on every cart change and every undo; it stays null
        /// until the first of these.
        /// </summary>
        List<GenericRecord> _displayedCartRecords;
        public List<GenericRecord> DisplayedCartRecords
        {
            get { return _displayedCartRecords; }
            set { _displayedCartRecords = value; RaisePropertyChanged("DisplayedCartRecords"); }
        }

        /// <summary>
        /// Snapshots of the cart, newest at Last; SaveUndoState pushes, ApplyUndo pops, and at most
        /// 20 are kept.
        /// </summary>
        LinkedList<List<GenericRecord>> UndoHistory = new LinkedList<List<GenericRecord>>();

        object _selectedItem;
        public object SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; RaisePropertyChanged("SelectedItem"); }
        }

        object _previousItem;
        public object PreviousSelectedItem
        {
            get { return _previousItem; }
            set { _previousItem = value; RaisePropertyChanged("PreviousSelectedItem"); }
        }

        string _searchString;
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value;
                RaisePropertyChanged("SearchString");

                // Every assignment, even of the same text, starts the timer; it is one-shot
                // (AutoReset off), so it fires once and then stays stopped until the next
                // assignment.
                _timer.Start();
            }
        }

        /// <summary>
        /// Searches convert against this property, while cart conversions read the _caseDate field
        /// behind it; both give the same value.
        /// </summary>
        DateTime? _caseDate;
        public DateTime? CaseDate
        {
            get { return _caseDate; }
            set { _caseDate = value; RaisePropertyChanged("CaseDate"); }
        }

        private List<KeyValuePair<string, string>> _presets;
        public List<KeyValuePair<string, string>> Presets
        {
            get { return _presets; }
            set { _presets = value; RaisePropertyChanged("Presets"); }
        }

        private Timer _timer;
        
        public GlobalSearchViewModel(List<GenericRecord> input, DateTime? caseDate)
        {
            // The list is kept by reference, not copied, so each search reads whatever the list
            // holds when it runs.
            AllRecords = input;
            CaseDate = caseDate;

            CartRecords = new List<GenericRecord>();

            CreatePresets();
            
            // No search results exist until SearchString is set and the timer fires.
            DisplayedRecords = null;

            // The timer has to exist before SearchString is first assigned, because the setter
            // starts it.
            _timer = new Timer(750);
            _timer.Elapsed += _timer_Elapsed;
            _timer.AutoReset = false;
        }

        private void CreatePresets()
        {
            // Writes the backing field directly, so no Presets notification is raised; this runs
            // inside the constructor.
            _presets = new List<KeyValuePair<string, string>>();

            var predefinedValues = new List<int> { 2001, 2003, 2007, 2008, 2009, 2012, 2023, 2027, 3086, 3087, 3088, 3089, 10007, 10009, 10040, 10041, 10116, 10132, 10149, 10180, 10199, 10222, 10238, 10239, 10247, 10248, 10249, 10250, 10251, 10252, 10253, 10453, 10477, 10570, 10572, 10577, 10578, 10579, 10589, 10691, 10705, 10747, 50626, 10008, 10020, 10077, 10082, 10083, 10089, 10103, 10186, 10219, 10279, 10290, 10306, 10311, 10341, 10378, 10390, 10481, 10482, 10483, 10597, 11020, 11080, 11120, 11130, 11140, 50002, 50009, 100181 };

            var predefinedValues2 = new List<int> { 3006, 3007, 3008, 3225, 3250, 3255, 3260, 3265, 3270, 3275, 3280, 3285, 3290, 3295, 3297, 3298, 3299, 3300, 3503, 6008, 10008, 10020, 10035, 10077, 10079, 10080, 10081, 10082, 10083, 10103, 10147, 10160, 10164, 10169, 10186, 10187, 10208, 10210, 10219, 10257, 10258, 10279, 10290, 10296, 10297, 10306, 10335, 10341, 10373, 10374, 10377, 10378, 10399, 10400, 10408, 10414, 10439, 10453, 10475, 10476, 10478, 10479, 10481, 10482, 10483, 10486, 10488, 10503, 10518, 10519, 10522, 10534, 10536, 10554, 10572, 10577, 10578, 10579, 10583, 10584, 10585, 10597, 10603, 10611, 10620, 10633, 10635, 10639, 10642, 10643, 10644, 10646, 10648, 10649, 10651, 10654, 10669, 10711, 10719, 10804, 11040, 11120, 11130, 11140, 50002, 50005, 50006, 50007, 50008, 50009, 50010, 50012, 50016, 50066, 50067, 50068, 50069, 50219, 50227, 50304, 50379, 50420, 50636, 50642, 50706, 50734, 70000, 70040, 70050, 70071, 70080, 70099, 70102, 70109, 70115, 70117, 70123, 70125, 70126, 70127, 70128, 70160, 70161, 70162, 70225, 70232, 70249, 70263, 70301, 70302, 70314, 70338, 70339, 70413, 71040, 71041, 71100, 71110, 90009, 90010, 90371 };

            var predefinedValues3 = new List<int> { 10796, 10797, 3426, 3361, 3362, 3405, 5003, 5036, 10152, 10153, 10229, 10230, 10231, 10232, 10233, 10460, 10461, 10462, 10465, 10466, 10467, 10468, 10469, 10470, 10471, 10530, 10539, 10548, 10558, 10559, 10588, 10594, 10602, 10659, 10752, 50012, 50304, 6008, 50301, 50443, 50011, 50069, 50110, 50211, 10788, 50016 };

            var predefinedValues4 = new List<int> { 3033, 3330, 3485, 10043, 10129, 10170, 10315, 10344, 10393, 10446, 10739, 50127, 50145, 50202, 3486 };

            var predefinedValues5 = new List<int> { 3415, 3435, 3440, 3450, 5005, 5006, 5038, 5080, 5081, 10489, 10490, 10492, 10493, 10494, 10496, 10499, 10616, 10617, 10618, 10658, 10660, 10661, 10017, 10018, 10557, 10454, 10456, 10457, 10354, 10176, 10326, 10175, 10445, 10145, 3502, 3504, 3505, 3510 };

            var predefinedValues6 = new List<int> { 3031, 3050, 3051, 3052, 3053, 3054, 3055, 3056, 3057, 3058, 3059, 3060, 3061, 3062, 3263, 3264, 3533, 50037, 50127, 50138, 50145, 50174, 50191, 50192, 50202, 50320, 50321, 50322, 50323, 50324, 50325, 70142, 50003, 50004, 50005, 50006, 50007, 50008, 50202, 50038, 50008 };

            var predefinedValues7 = new List<int> { 3266, 3011, 3012, 3013, 3015, 3020, 3025, 3026, 3027, 3028, 3030, 3035, 3040, 3041, 3042, 3043, 3046, 3047, 3048, 3475, 3476, 3477, 50003, 50008, 50443, 50379 };

            var predefinedValues8 = new List<int> { 3419, 3427, 3396, 5011, 90201, 90202, 3392, 3397 };

            var predefinedValues9 = new List<int> { 5002, 3402, 3496, 10489, 10490, 10616, 10660, 10658, 10176, 10326, 10354, 10445, 10175, 10165, 10712 };

            var predefinedValues10 = new List<int> { 3185, 3190, 3192, 3210, 3212, 50121, 50122, 50123, 50124, 50125, 50126, 50202, 50205, 50501, 50502, 50671, 10473, 50005, 50004, 50006, 50202, 50007, 50003, 50008 };

            var predefinedValues11 = new List<int> { 3214, 3215, 3220, 3225, 3250, 3265, 3275, 3285, 50117, 50121, 50122, 50123, 50124, 50125, 50141, 50142, 50143, 50144, 50205, 50209, 50695, 50202, 50127, 50145, 50005, 50009 };

            var predefinedValues12 = new List<int> { 50012, 50011, 10301, 10154, 10272, 10721, 10771, 10700, 10770 };

            var predefinedValues13 = new List<int> { 50181, 50182, 50235, 50006, 10048, 10107, 10108, 10109, 10110, 10111, 10114, 10115, 10131, 10202, 10444, 10106, 10112, 10113, 50181, 50182, 50622, 70233, 70142, 515 };

            var predefinedValues14 = new List<int> { 50044, 50623, 50008, 50010, 50066, 50067, 50068, 50069, 50706, 50734, 50642 };

            var predefinedValues15 = new List<int> { 50141, 50142, 50143, 50144, 50145, 50209 };

            var predefinedValues16 = new List<int> { 50121, 50122, 50123, 50124, 50125, 50126, 50205, 50399, 50401, 50402, 50403, 50404, 50405, 50406, 50407, 50408, 50409, 50410, 50411, 50412, 50413, 50415, 50416, 50417, 50418, 50419, 50420, 50421, 50422, 50423, 50424, 50425, 50426, 50427, 50428, 50429, 50500, 50501, 50502, 50550, 50551, 50552, 50553, 50554, 50555, 50556, 50557, 50558, 50559, 50560, 50561, 50562, 50563, 50564, 50565, 50566, 50567, 50640, 50641, 50671, 50714, 50766, 50767 };

            var predefinedValues17 = new List<int> { 50130, 50131, 50132, 50133, 50134, 50160, 50187, 50197, 50202, 50207, 50208, 50311, 50334, 50653, 50669, 50670, 50688, 50695 };

            var predefinedValues18 = new List<int> { 10020, 10149, 10154, 10183, 10186, 10187, 10238, 10272, 10290, 10292, 10301, 10377, 10390, 10414, 10427, 10453, 10700, 50002, 50009, 10572, 10577, 10578, 10579 };

            var predefinedValues19 = new List<int> { 3181, 3188, 50003, 50006, 50007, 50049, 50050, 50051, 50052, 50189, 50235, 50357, 50358, 50359, 50360, 50361, 50362, 50369, 50373, 50374, 50443, 50596, 50628, 50002, 50009 };

            var predefinedValues20 = new List<int> { 50020, 50034, 50050, 50051, 50146, 50147, 50148, 50150, 50151, 50153, 50154, 50155, 50156, 50159, 50161, 50162, 50163, 50164, 50165, 50166, 50229, 50329, 50330, 50333, 50335, 50336, 50337, 50338, 50339, 50340, 50341, 50344, 50347, 50348, 50349, 50350, 50351, 50352, 50353, 50354, 50356, 50363, 50364, 50365, 50366, 50367, 50368, 50370, 50371, 50372, 50507, 50614, 50635, 50643, 50665, 50677, 50679, 50680, 50687, 50691, 50764, 90100, 90320, 100313, 50149, 50254 };

            _presets.Add(new KeyValuePair<string, string>("PAIN", ListToSearchString(predefinedValues)));
            _presets.Add(new KeyValuePair<string, string>("PONV", ListToSearchString(predefinedValues2)));
            _presets.Add(new KeyValuePair<string, string>("GLU", ListToSearchString(predefinedValues3)));
            _presets.Add(new KeyValuePair<string, string>("NMB", ListToSearchString(predefinedValues4)));
            _presets.Add(new KeyValuePair<string, string>("TRAN", ListToSearchString(predefinedValues5)));
            _presets.Add(new KeyValuePair<string, string>("TEMP", ListToSearchString(predefinedValues6)));
            _presets.Add(new KeyValuePair<string, string>("BP", ListToSearchString(predefinedValues7)));
            _presets.Add(new KeyValuePair<string, string>("CARD", ListToSearchString(predefinedValues8)));
            _presets.Add(new KeyValuePair<string, string>("AKI", ListToSearchString(predefinedValues9)));
            _presets.Add(new KeyValuePair<string, string>("PUL", ListToSearchString(predefinedValues10)));
            _presets.Add(new KeyValuePair<string, string>("SUS", ListToSearchString(predefinedValues11)));
            _presets.Add(new KeyValuePair<string, string>("BRAIN", ListToSearchString(predefinedValues12)));
            _presets.Add(new KeyValuePair<string, string>("ABX", ListToSearchString(predefinedValues13)));
            _presets.Add(new KeyValuePair<string, string>("TOC", ListToSearchString(predefinedValues14)));
            _presets.Add(new KeyValuePair<string, string>("LMA", ListToSearchString(predefinedValues15)));
            _presets.Add(new KeyValuePair<string, string>("ETT", ListToSearchString(predefinedValues16)));
            _presets.Add(new KeyValuePair<string, string>("General", ListToSearchString(predefinedValues17)));
            _presets.Add(new KeyValuePair<string, string>("Sedation", ListToSearchString(predefinedValues18)));
            _presets.Add(new KeyValuePair<string, string>("Obstetrics", ListToSearchString(predefinedValues19)));
            _presets.Add(new KeyValuePair<string, string>("Neuraxial", ListToSearchString(predefinedValues20)));
        }

        /// <summary>
        /// Appends each number followed by a comma and then trims the final comma: {3, 5} builds
        /// "3,5," and returns "3,5". An empty list returns an empty string because the trim is
        /// skipped when nothing was appended.
        /// </summary>
        private string ListToSearchString(List<int> concepts)
        {
            StringBuilder sb = new StringBuilder();

            foreach (int i in concepts)
            {
                sb.Append(i.ToString());
                sb.Append(",");
            }

            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        /// <summary>
        /// Must run before the cart is changed; the snapshot is a separate list because the add and
        /// remove methods edit CartRecords in place and would otherwise change the saved state as
        /// well.
        /// </summary>
        public void SaveUndoState()
        {
            // Need a copy b/c we're modifying the collection before the undo
            var copy = CartRecords.ToList();

            UndoHistory.AddLast(copy);

            // Clear out the oldest records
            if (UndoHistory.Count > 20)
            {
                // The 21st save drops the oldest snapshot, leaving 20 undo steps.
                UndoHistory.RemoveFirst();
            }
        }

        public void ApplyUndo()
        {
            // With no saved state, undo does nothing and the cart and its display stay as they
            // are.
            if (UndoHistory.Count > 0)
            {
                // The cart becomes a fresh copy of the newest snapshot, which is then discarded,
                // so repeated calls step back one save at a time.
                CartRecords = UndoHistory.Last.Value.ToList();
                UndoHistory.RemoveLast();

                // Replacing CartRecords raised its own notification, but the display list still
                // has to be rebuilt here.
                DisplayedCartRecords = ConvertRecords(CartRecords, _caseDate);
            }
        }

        public void AddRecordToCart(GenericRecord itemToAdd)
        {
            // Contains uses the record's equality, so adding a record already in the cart leaves
            // both lists unchanged.
            if (!CartRecords.Contains(itemToAdd))
            {
                CartRecords.Add(itemToAdd);
                DisplayedCartRecords = ConvertRecords(CartRecords, _caseDate);
            }
        }

        public void RemoveItemFromCart(GenericRecord itemToRemove)
        {
            // Removing a record that is not in the cart does nothing and does not rebuild the
            // display.
            if (CartRecords.Contains(itemToRemove))
            {
                CartRecords.Remove(itemToRemove);
                DisplayedCartRecords = ConvertRecords(CartRecords, _caseDate);
            }

            
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread when no SynchronizingObject
        /// is set, so SearchRecords and the notifications it raises run off the UI thread.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SearchRecords();
        }

        /// <summary>
        /// Expands each record through ConvertRecordForDisplay into zero or more display records
        /// and adds one DateRecord for each distinct calendar date it meets. It then sorts the
        /// whole list with GenericRecord's default comparison, so that comparison decides where the
        /// separators end up.
        /// </summary>
        internal List<GenericRecord> ConvertRecords(List<GenericRecord> input, DateTime? caseDate)
        {
            var ret = new List<GenericRecord>();
            // Shared across all input records, so three records on the same day produce one
            // DateRecord, not three.
            var dateCache = new HashSet<DateTime>();
            foreach (var rec in input)
            {
                var temp = rec.ConvertRecordForDisplay();

                foreach (var t in temp)
                {
                    //convert
                    DateTime? date;
                    // A record without a Time gets no separator and is added as it is.
                    if (t.Time == null)
                    {
                        date = null;
                    }
                    else
                    {
                        date = t.Time.Value.Date;
                    }

                    // Needs a non-null caseDate whenever any record has a Time, because a null
                    // case date makes the difference null and its .Value then throws.
                    if (date != null && !dateCache.Contains(date.Value))
                    {
                        //add a break in the displayed list
                        dateCache.Add(date.Value);
                        // SurgeryOffset is whole days from the case's date, whatever its time of
                        // day: a record two days after the case day gives 2 and one the day
                        // before gives -1.
                        ret.Add(new DateRecord
                        {
                            Time = date,
                            SurgeryOffset = (int)(date - caseDate?.Date).Value.TotalDays
                        });
                    }

                    ret.Add(t);
                }
            }

            //Re-sort
            ret.Sort();

            // The result holds both the converted records and the DateRecord separators, in sorted
            // order.
            return ret;
        }

        /// <summary>
        /// Terms are ORed: a record is listed once, on the first term that matches. A "cyvavik:",
        /// "aims:" or "value:" prefix limits which fields a term is checked against; without a
        /// prefix all fields are tried.
        /// </summary>
        public void SearchRecords()
        {
            var displayed = new List<GenericRecord>();

            // Blank or whitespace-only text sets the results to null, not to an empty list.
            if (string.IsNullOrWhiteSpace(SearchString))
            {
                DisplayedRecords = null;
            }
            else
            {
                // The text is lowercased once and split on both | and , with empty pieces dropped,
                // so "a,,b|" gives the terms "a" and "b".
                var substrings = SearchString.ToLower().Split(new char[] { '|', ','}, StringSplitOptions.RemoveEmptyEntries);

                foreach (var rec in AllRecords)
                {
                    // A null Value simply fails the value test below instead of throwing.
                    var lowerValue = rec.Value?.ToLower();

                    foreach (var s in substrings)
                    {
                        SearchType crit = SearchType.All;
                        // Prefixes are checked after trimming, so " aims: 3011" still counts:
                        // Substring(5) skips "aims:" and the second Trim leaves "3011".
                        var trimmed = s.Trim().ToLower();
                        if (trimmed.StartsWith("cyvavik:"))
                        {
                            trimmed = trimmed.Substring(8).Trim();
                            crit = SearchType.CyvavikConcept;
                        }
                        else if (trimmed.StartsWith("aims:"))
                        {
                            trimmed = trimmed.Substring(5).Trim();
                            crit = SearchType.AimsVariable;
                        }
                        else if (trimmed.StartsWith("value:"))
                        {
                            trimmed = trimmed.Substring(6).Trim();
                            crit = SearchType.Value;
                        }

                        // Value and ValueCode are substring tests, so "12" matches a value of
                        // "120"; the break stops trying terms once the record is listed, so no
                        // record is added twice.
                        if ((crit == SearchType.All || crit == SearchType.Value) && (lowerValue?.Contains(trimmed) ?? false))
                        {
                            displayed.Add(rec);
                            break;
                        }
                        else if ((crit == SearchType.All || crit == SearchType.Value) && (rec.ValueCode?.ToLower()?.Contains(trimmed)).GetValueOrDefault())
                        {
                            displayed.Add(rec);
                            break;
                        }
                        else if (rec is MappedGenericRecord)
                        {
                            var mapped = (MappedGenericRecord)rec;
                            foreach (var concept in mapped.Concepts)
                            {
                                var c = concept.MappedAs.ConceptName.ToLower();
                                var a = concept.MappedAs.Alias?.ToLower();
                                var id = concept.MappedAs.ConceptId.ToString();
                                var o = concept.OriginalVariableId?.ToLower();
                                var v = concept.OriginalVariableName?.ToLower();

                                if (crit == SearchType.All || crit == SearchType.CyvavikConcept)
                                {
                                    // Names and aliases match by substring, but the concept id
                                    // only by exact text: "301" matches id 301 and any name
                                    // containing "301", but not id 3011.
                                    if (c.Contains(trimmed) || (a?.Contains(trimmed) == true) || id == trimmed)
                                    {
                                        displayed.Add(rec);
                                        break;
                                    }
                                }
                                if (crit == SearchType.All || crit == SearchType.AimsVariable)
                                {
                                    // Here the original variable id must equal the term exactly,
                                    // while the variable name only needs to contain it.
                                    if (o == trimmed || v?.Contains(trimmed) == true)
                                    {
                                        displayed.Add(rec);
                                        break;
                                    }
                                }
                            }

                            // The breaks above leave only the concept loop, so this check is what
                            // stops trying further terms once the record is listed.
                            if (displayed.Contains(rec))
                            {
                                break;
                            }
                        }
                    }
                }

                // Matches are in AllRecords order until ConvertRecords expands them, adds date
                // separators and sorts them against CaseDate.
                DisplayedRecords = ConvertRecords(displayed, CaseDate);
            }
        }
    }
}
