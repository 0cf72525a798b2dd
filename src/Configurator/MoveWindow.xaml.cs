using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;

namespace Configurator
{
    /// <summary>
    /// Interaction logic for MoveWindow.xaml
    /// </summary>
    public partial class MoveWindow : Window
    {
        private MovingBox _box;
        /// <summary>
        /// Cancel sets sourceTable to null, so the caller can tell a cancelled dialog from an
        /// accepted one by that field alone.
        /// </summary>
        public MoveWindow(MovingBox box)
        {
            InitializeComponent();
            _box = box;


            input_sourceTable.Items.Add("flowdata");
            input_sourceTable.Items.Add("iopdata");
            input_sourceTable.Items.Add("iopdatadetails");
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(input_sourceTable.Text))
            {
                // sourceTable is written before the concept ID is checked; a rejected OK clears it
                // again so the box does not look accepted.
                _box.sourceTable = input_sourceTable.Text;
            }
            else
            {
                MessageBox.Show("Please select a source table.");
                return;
            }

            //For iopdatadetails as source table, there must be a concept chosen
            if (_box.sourceTable == "iopdatadetails")
            {
                // TryParse writes straight into the box and sets detailConceptID to 0 when the
                // text is not an integer.
                if (Int32.TryParse(input_detailConceptID.Text, out _box.detailConceptID) == false)
                {
                    MessageBox.Show("Please enter a integer for detail concept ID.");
                    _box.sourceTable = null;
                    return;
                }

                if (_box.detailConceptID <= 0)
                {
                    MessageBox.Show("For source table of 'iopdatadetails', a detail concept ID must be greater than zero.");
                    _box.sourceTable = null;
                    return;
                }
            }
            else
            {
                // -1 marks "no detail concept" for every source table other than iopdatadetails.
                _box.detailConceptID = -1;
            }

            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _box.sourceTable = null;
            Close();
        }
    }
}
