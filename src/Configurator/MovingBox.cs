/*
 * Carries a source table name and a detail concept ID, starting as null and -1.
 */
namespace Configurator
{
    public class MovingBox
    {
        public string sourceTable;
        public int detailConceptID;

        public MovingBox()
        {
            sourceTable = null;
            detailConceptID = -1;
        }
    }

}
