// Stands in for the AssetPath attribute plug-in: [AssetPath.Attribute(typeof(T))] marks a string
// field as holding the path of an asset of type T. It only affects the editor's inspector, so it
// holds the type and does nothing else.
using System;

public static class AssetPath
{
    [AttributeUsage(AttributeTargets.Field)]
    public class Attribute : System.Attribute
    {
        public Type Type { get; }

        public Attribute(Type type)
        {
            Type = type;
        }
    }
}
