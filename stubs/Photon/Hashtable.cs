// Stand-in for Photon's ExitGames.Client.Photon.Hashtable: the dictionary Photon sends properties in.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Reading a missing key gives null instead of throwing.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }

        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }
}
