/*
 * Plain value type holding a signal's name, id and description strings, all set by its single
 * constructor.
 */
namespace Script.ViSuAPI
{
    public struct Signal
    {
        public string Name;
        public string Id;
        public string Description;
        
        public Signal(string name, string id, string description)
        {
            Name = name;
            Id = id;
            Description = description;
        }
    }
}
