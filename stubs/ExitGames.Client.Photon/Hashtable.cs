// Stand-in for ExitGames.Client.Photon.Hashtable (the Photon client library is not here): the property
// table of rooms and players. A key that is not there reads as null.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }
}
