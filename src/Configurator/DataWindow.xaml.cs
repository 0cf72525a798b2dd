using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using BrideBex.ConnectionManagement;

namespace Configurator
{
    /// <summary>
    /// Interaction logic for DataWindow.xaml
    /// </summary>
    public partial class DataWindow : Window
    {
        /// <summary>
        /// Runs procedureName as a stored procedure with aimsID as its @AIMS_Concept_ID parameter and
        /// shows its first result set. The grid's columns come from whatever the procedure returns.
        /// </summary>
        public DataWindow(CyvavikConnection configConnection, string procedureName, decimal aimsID)
        {
            InitializeComponent();

            var table = new DataTable();
            using (var conn = new SqlConnection(configConnection.BuildConnectionString()))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = procedureName;
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AIMS_Concept_ID", aimsID);

                    var reader = cmd.ExecuteReader();
                    table.Load(reader);
                }
            }
            DetailsGrid.ItemsSource = table.DefaultView;
        }
    }
}
