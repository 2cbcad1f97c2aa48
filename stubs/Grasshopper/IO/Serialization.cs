// Stand-in for GH_IO, Grasshopper's file archive: the interfaces that selreTo's Write and Read
// overrides take, with the members they call.
using System;

namespace GH_IO
{
    public interface GH_ISerializable
    {
        bool Write(Serialization.GH_IWriter writer);
        bool Read(Serialization.GH_IReader reader);
    }
}

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetBoolean(string itemName, bool itemValue);
        void SetInt32(string itemName, int itemValue);
        void SetGuid(string itemName, Guid itemValue);
    }

    public interface GH_IReader
    {
        bool GetBoolean(string itemName);
        int GetInt32(string itemName);
        bool TryGetBoolean(string itemName, ref bool value);
        bool TryGetGuid(string itemName, ref Guid value);
    }
}
