/*
 * Base class that gives an object a fixed string ID set at construction.
 */
namespace RecommenderSystem.Infrastructure
{
    public class Identifiable
    {
        private string m_sID;

        public Identifiable(string sID)
        {
            m_sID = sID;
        }

        public string ID { get { return m_sID; } }
    }
}
