using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public static class ObjectUtilities {
    // Deep copy through the binary formatter: shared references inside the object (a DeckValue's majorityAbility
    // and its dictionary keys) stay shared in the copy
    public static T Copy<T>(T obj) {
        using (MemoryStream stream = new MemoryStream()) {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(stream, obj);
            stream.Position = 0;
            return (T)bf.Deserialize(stream);
        }
    }
}
