// Stand-in of AYellowpaper.SerializedCollections: a dictionary Unity can serialize.
using System;
using System.Collections.Generic;

namespace AYellowpaper.SerializedCollections
{
    [Serializable]
    public partial class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
