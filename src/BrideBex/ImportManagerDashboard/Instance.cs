/*
 * Pairs an instance ID with its name and displays as the name followed by the ID, e.g. "X (ID:
 * 3)".
 */
namespace BrideBex.ImportManagerDashboard
{
    class Instance
    {
        public int ID;
        public string Name;

        public Instance(int id, string name)
        {
            ID = id;
            Name = name;
        }

        public override string ToString()
        {
            return Name + " (ID: " + ID + ")";
        }
    }
}
