/*
 * A dialog for adding or editing a concept that edits the CyvavikConcept passed in, in place. A
 * ConceptId other than -1 on entry selects edit mode and locks the ID box. For a new concept, an
 * ID is proposed from the highest existing ID of the selected type. Lost-focus handlers check
 * typed IDs and descriptions against the model's CyvavikConcepts rows and colour the box red,
 * yellow or white. OK stores the type ID and sets ApplyChanges, which the caller reads after the
 * window closes; values typed before Cancel remain written to the concept.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
/// <summary>
/// A pop-up window for adding a new concept or editing an existing record in Config_MCN table.
/// </summary>
namespace Configurator
{
    public partial class NewConceptWindow : Window
    {
        private Model _model;
        private CyvavikConcept _concept;
        /// <summary>
        /// Concept types offered by the combo box, without the "(All Concepts)" filter entry.
        /// </summary>
        public List<string> _conceptTypes { get; set; }
        public string SelectedConceptType { get; set; }
        /// <summary>
        /// Fixed in the constructor; in edit mode the ID is neither re-proposed, re-checked nor
        /// overwritten.
        /// </summary>
        private bool _editMode;
        /// <summary>
        /// Read by the caller after the window closes; only OK sets it true.
        /// </summary>
        public bool ApplyChanges { get; set; }

        public NewConceptWindow(Model model, CyvavikConcept concept, string selectedConceptType)
        {
            InitializeComponent();
            _model = model;
            _concept = concept;
            ApplyChanges = false;
            SelectedConceptType = selectedConceptType;

            //Find ID
            if (concept.ConceptId != decimal.MinusOne)
            {
                _editMode = true;
                ConceptIdTextBox.IsReadOnly = true;
                ConceptIdTextBox.IsEnabled = false;
                ConceptIdTextBox.Text = concept.ConceptId.ToString();
                ConceptDescriptionTextbox.Text = concept.Description;
            }
            else //A new row
            {
                // "(All Concepts)" is a filter entry rather than a type, so no ID is proposed for
                // it and ConceptId stays -1 until the user types one or picks a type.
                if (SelectedConceptType != null && SelectedConceptType != "(All Concepts)")
                {
                    _concept.ConceptId = FindAvailableID(SelectedConceptType);
                    ConceptIdTextBox.Text = _concept.ConceptId.ToString();
                }
            }

            // Capacity covers the full list, including the one filter entry left out.
            _conceptTypes = new List<string>(_model.CyvavikConceptTypes.Count);
            foreach (string conceptType in _model.CyvavikConceptTypes)
            {
                if (conceptType != "(All Concepts)")
                {
                    _conceptTypes.Add(conceptType);
                }
            }
            // Set last: these properties raise no change notification, so bindings must read them filled.
            this.DataContext = this;
        }

        //concept already exists
        private bool ConceptIdExists(decimal newConceptId)
        {
            // Scans every row regardless of type, so an ID counts as used if any concept type
            // already has it.
            for (int i = 0; i < _model.CyvavikConcepts.Rows.Count; i++)
            {
                if (newConceptId == _model.CyvavikConcepts.Rows[i].Field<decimal>("CYVAVIK ID"))
                {
                    return true;
                }
            }
            return false;
        }

        //We may need to resuse CYVAVIK ID due to delete operations.
        private decimal FindAvailableID(string CyvavikConceptType)
        {
            // Finds the highest ID among rows whose type description matches. It then tries max+10
            // through max+19 and returns the first one that no row of any type uses. For example,
            // with a maximum of 1750 it tries 1760, 1761 and so on. It returns -1 when the type
            // has no rows or all ten candidates are taken.
            decimal maxCyvavikId = decimal.MinusOne;
            for (int i = 0; i < _model.CyvavikConcepts.Rows.Count; i++)
            {
                if (maxCyvavikId < _model.CyvavikConcepts.Rows[i].Field<decimal>("CYVAVIK ID") && //to find the max id
                    CyvavikConceptType == _model.CyvavikConcepts.Rows[i].Field<string>("CYVAVIK Type Desc")) //for a similar type
                {
                    maxCyvavikId = _model.CyvavikConcepts.Rows[i].Field<decimal>("CYVAVIK ID");
                }
            }
            // No row of this type exists, so there is no base to add to.
            if (maxCyvavikId < decimal.Zero)
                return decimal.MinusOne;

            //Check ID's in increment valus (incremnet by 10, (e.g., 1750 -> 1760)
            for (int i = 0; i < 10; i++)
            {
                if (!ConceptIdExists(maxCyvavikId + (new decimal(10) + i)))
                {
                    return maxCyvavikId + (new decimal(10) + i);
                }
            }

            return decimal.MinusOne;
        }

        //User has entered the ID for the concept
        private void ConceptIdBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!_editMode)
            {
                decimal newConceptId;
                // Uses decimal parsing, so 12.7 passes and is truncated to 12 before the duplicate
                // check.
                if (decimal.TryParse((sender as TextBox).Text, out newConceptId))
                {
                    newConceptId = decimal.Truncate(newConceptId);

                    //Check if the entered id doesn't already exist
                    if (ConceptIdExists(newConceptId))
                    {
                        (sender as TextBox).Background = new SolidColorBrush(Colors.Red);
                        // A duplicate ID is still stored below; the red background and the
                        // message flag it, and OK refuses it.
                        MessageBox.Show("The id you entered already exists.");
                    }
                    else
                    {
                        (sender as TextBox).Background = new SolidColorBrush(Colors.White);
                    }

                    //Store the id value
                    _concept.ConceptId = newConceptId;
                }
                else
                {
                    (sender as TextBox).Background = new SolidColorBrush(Colors.Red);
                    MessageBox.Show("The number you entered is not formatted properly.");
                    //Clean up the value in the window if formatting is incorrect
                    _concept.ConceptId = decimal.Zero;
                }
            }
        }

        //User entered a description for the concept
        private void DescriptionBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Matches descriptions by exact, case-sensitive string equality. A match within the
            // same type turns the box red and keeps the previous description. Matches only in
            // other types turn it yellow, list those types, and still store the text.
            string newConceptDescription = (sender as TextBox).Text;
            string CyvavikConceptType = SelectedConceptType;
            bool isExist = false;

            List<string> existConcepts = new List<string>();
            //Check if the entered description doesn't already exist
            for (int i = 0; i < _model.CyvavikConcepts.Rows.Count; i++)
            {
                if (newConceptDescription == _model.CyvavikConcepts.Rows[i].Field<string>("CYVAVIK Desc"))
                {
                    string existConcept = _model.CyvavikConcepts.Rows[i].Field<string>("CYVAVIK Type Desc") + " " + _model.CyvavikConcepts.Rows[i].Field<string>("CYVAVIK Desc");
                    if (CyvavikConceptType == _model.CyvavikConcepts.Rows[i].Field<string>("CYVAVIK Type Desc"))
                    {
                        isExist = true;
                        break;
                    }
                    else
                        existConcepts.Add(_model.CyvavikConcepts.Rows[i].Field<string>("CYVAVIK Type Desc") + " - " + _model.CyvavikConcepts.Rows[i].Field<string>("CYVAVIK Desc"));
                }                    
            }
            if (isExist)
            {
                (sender as TextBox).Background = new SolidColorBrush(Colors.Red);
                MessageBox.Show("The description you have entered already exists for the same CYVAVIK concept type.", "Invalid Input", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (existConcepts.Count > 0)
            {
                (sender as TextBox).Background = new SolidColorBrush(Colors.Yellow);
                // Each conflicting "type - description" pair goes on its own line under the
                // warning text.
                string conceptMsg = "";
                for (int j = 0; j < existConcepts.Count; j++)
                {
                    conceptMsg = conceptMsg + "\n" + existConcepts[j];
                }
                MessageBox.Show("The description you have entered already exists for differnent CYVAVIK concept type(s).\n" + conceptMsg, "Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                _concept.Description = newConceptDescription;
            }
            else
            {
                (sender as TextBox).Background = new SolidColorBrush(Colors.White);
                //Store the description
                _concept.Description = newConceptDescription;
            }
        }

        //User clicked an "OK" button
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Stays -1 when no type is selected, which makes OK refuse to close.
            decimal typeID = decimal.MinusOne;

            if (!String.IsNullOrEmpty(SelectedConceptType))
            {
                typeID = _model.GetTypeId(SelectedConceptType);
            }

            // Edit mode skips this check, because the locked ID is the concept's own and would
            // always be found in the table.
            if (!_editMode && (_concept.ConceptId == decimal.MinusOne || ConceptIdExists(_concept.ConceptId)))
            {
                MessageBox.Show("Please enter a concept ID that is not already in use.");
                return;
            }

            if (typeID != decimal.MinusOne)
            {
                _concept.TypeId = typeID;

                // Set only after TypeId is written, so a caller that sees true gets a concept
                // carrying its type ID.
                ApplyChanges = true;
                Close();
            }
            else
            {
                MessageBox.Show("There is something wrong with the selected concept type.");
            }
        }

        //user clicked cancel button
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges = false;
            Close();
        }

        /// <summary>
        /// For a new concept, every type change replaces any typed ID with a newly proposed one for
        /// that type.
        /// </summary>
        private void ConceptType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_editMode)
            {
                _concept.ConceptId = FindAvailableID(SelectedConceptType);
                ConceptIdTextBox.Text = _concept.ConceptId.ToString();
            }
        }
    }

    /// <summary>
    /// A class to represent the concept to be added to the Config_MCN table.
    /// </summary>
    public class CyvavikConcept
    {
        /// <summary>
        /// Filled through the dialog's handlers; a ConceptId of -1 marks a concept that has not
        /// been stored yet.
        /// </summary>
        public string Description{ get; set; }
        public decimal ConceptId { get; set; }
        public decimal TypeId { get; set; }
    }

}
