namespace Voyager
{
    /// <summary>
    /// Passes the access to an ActionObject
    /// 
    /// Uses:
    /// 1- Allows ActionObjects to access their own GameObject
    /// 3- Access to the Multi-Party Actor (MPA) that stores the ActionObjects (MPA -> ActionObject)
    /// 4- Access to the upper ActionObject in the ActionGraph (ActionObject -> ActionObject)
    /// </summary>
    public struct Container
    {
        public MOActionObject rootMOActionObject;
        public ActionObject upperActionObject;
        public Container(MOActionObject p_root, ActionObject p_upper = null)
        {
            rootMOActionObject = p_root;
            upperActionObject = p_upper;
        }
    }
}
