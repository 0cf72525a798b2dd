/*
 * Asks for the password that will protect the generated workbook, and starts generation only once
 * the password passes two checks. The view model comes from the caller, and an accepted password
 * goes straight to its GenerateSpreadsheet.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace BrideBex.BatchMRNLookup
{
    public partial class Password : Window
    {
        private MainWindow_ViewModel ViewModel;
        private List<string> CommonPasswords;

        public Password(MainWindow_ViewModel vm)
        {
            ViewModel = vm;
            InitializeComponent();
            // Focus is set after InitializeComponent has created the entry.
            PasswordEntry.Focus();

            // The entries are lower case and the check lowers the typed password first, so
            // "PassWord" is rejected as "password".
            CommonPasswords = new List<string>();
            CommonPasswords.Add("password");
            CommonPasswords.Add("12345678");
            CommonPasswords.Add("qwertyui");
            CommonPasswords.Add("football");
            CommonPasswords.Add("iloveyou");
            CommonPasswords.Add("passw0rd");
            CommonPasswords.Add("whatever");
            CommonPasswords.Add("qazwsxed");
            CommonPasswords.Add("trustno1");
            CommonPasswords.Add("87654321");
            CommonPasswords.Add("password1");
            CommonPasswords.Add("01234567");
            CommonPasswords.Add("76543210");
            CommonPasswords.Add("00000000");
            CommonPasswords.Add("11111111");
            CommonPasswords.Add("22222222");
            CommonPasswords.Add("33333333");
            CommonPasswords.Add("44444444");
            CommonPasswords.Add("55555555");
            CommonPasswords.Add("66666666");
            CommonPasswords.Add("77777777");
            CommonPasswords.Add("88888888");
            CommonPasswords.Add("99999999");
        }

        private void ValidatePassword(object sender, RoutedEventArgs e)
        {
            // Length counts characters without exposing the text, so this check needs no plain
            // copy.
            if (PasswordEntry.SecurePassword.Length < 8)
            {
                MessageBox.Show("Password must be at least 8 characters long.");
            }
            else if (CommonPasswords.Contains(PasswordEntry.SecurePassword.ConvertToUnsecureString().ToLower()))
            {
                MessageBox.Show("Chosen password is too common. Please choose a new password.");
            }
            else
            {
                // The dialog closes before generation starts, so generation's own message boxes
                // appear after it is gone.
                this.Close();
                ViewModel.GenerateSpreadsheet(PasswordEntry.SecurePassword);
            }
        }
    }
}
