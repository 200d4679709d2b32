/*
 * Holds one definition group: Name is the fixed id set at construction, Description is the display
 * name, and Parent is the parent's id, empty for a top-level group.
 */
namespace NorriZo
{
    public class AgamaItemGroup
    {   
        private string m_sName = "";
        private string m_sDescription = "";
        private string m_sParent = "";

        public AgamaItemGroup(string sName)
        {
            m_sName = sName;
        }

        public string Name
        { get{ return m_sName; }}

        public string Description
        {
            get{ return m_sDescription; }
            set{ m_sDescription = value; }
        }

        public string Parent
        {
            get { return m_sParent; }
            set { m_sParent = value; }
        }
    }
}
