// Stand-in for Dravevio.Tools.Common.Localization: texts looked up by key in the string resources that modules register.
using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace Dravevio.Tools.Common.Localization
{
    /// <summary>
    /// Registers the string resources of an assembly for LocalizationManager.
    /// </summary>
    public static class ResourceRegistry
    {
        internal static readonly List<ResourceManager> Managers = new List<ResourceManager>();

        /// <summary>
        /// Records every string resource (manifest resource "*.resources", not the WPF "*.g.resources") of the assembly.
        /// </summary>
        public static void RegisterAssembly(Assembly assembly)
        {
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.EndsWith(".resources") && !name.EndsWith(".g.resources"))
                {
                    lock (Managers)
                    {
                        Managers.Add(new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gives the text of a key: the first registered resource that has it, else the key itself.
    /// </summary>
    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        public string this[string key] => GetString(null, key);

        public string this[object owner, string key] => GetString(owner, key);

        /// <summary>
        /// Text of a key in a resource set; the set name is not needed as keys are looked up in all registered resources.
        /// </summary>
        public string this[string resourceSet, string key] => GetString(null, key);

        /// <summary>
        /// Text of a numbered key "Text{id}".
        /// </summary>
        public string this[int id] => GetString(null, "Text" + id);

        public string GetString(object owner, string key)
        {
            lock (ResourceRegistry.Managers)
            {
                foreach (ResourceManager manager in ResourceRegistry.Managers)
                {
                    string text = manager.GetString(key);

                    if (text != null)
                    {
                        return text;
                    }
                }
            }

            return key;
        }
    }
}
