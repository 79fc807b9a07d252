// Stand-in for the Unity engine (not the engine itself): base objects, components and asset loading.
using System;
using System.IO;

namespace UnityEngine
{
    public class Object
    {
        // The engine would release the native side of the object; here there is none, so the garbage collector does it all.
        public static void Destroy(Object obj) { }
    }

    public class MonoBehaviour : Object { }

    public class GameObject : Object { }

    public class Sprite : Object { }

    public class TextAsset : Object { }

    public static class Resources
    {
        // Looks the asset up in the Resources folder beside the running build; null when it isn't there, as the engine does.
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            return File.Exists(file) ? (T)Activator.CreateInstance(typeof(T)) : null;
        }
    }
}
