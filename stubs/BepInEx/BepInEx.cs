// Stand-in for the BepInEx plugin loader: only what a plugin uses. BepInEx finds the class
// marked BepInPlugin and adds it as a component, whose Awake then starts the mod.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour { }
}
