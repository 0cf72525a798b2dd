/*
 * A minimal dialog bound to its own Input property, which starts as the given text; OK only closes
 * it, and the caller reads Input afterward.
 */
using System.Windows;
using System.Windows.Controls;
using BrideBex;
using System.Data.SqlClient;
using Configurator;


namespace Configurator
{
    public partial class SimpleInputWindow : Window
    {

        public string Input { get; set; }
        public SimpleInputWindow(string instruction)
        {
            InitializeComponent();
            Input = instruction;
            this.DataContext = this;

        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
