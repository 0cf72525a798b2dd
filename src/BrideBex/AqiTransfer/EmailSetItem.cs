/*
 * Holds one notification contact's first name, last name and email address. The parameterless
 * constructor starts all three as empty strings rather than null, and the other constructor stores
 * the values as given.
 */
namespace BrideBex.AqiTransfer
{
    public class EmailSetItem
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }

        public EmailSetItem()
        {
            FirstName = "";
            LastName = "";
            Email = "";
        }

        public EmailSetItem(string firstName, string lastName, string email)
        {
            FirstName = firstName;
            LastName = lastName;
            Email = email;
        }
    }
}
