/*
 * Extension helpers that search a GameObject and its children for components by type and name, or
 * switch every BoxCollider among them on or off.
 */
using UnityEngine;
using System.Linq;

namespace Assets.Scripts.Extensions
{
    public static class GameObjectExtension
    {
        public static T[] GetComponentsByTypeAndNamePart<T>(this GameObject obj, string namepart) where T : Component
        {
            // Contains is a case-sensitive substring test on the GameObject name, and inactive
            // children are skipped because no includeInactive argument is passed.
            return obj.GetComponentsInChildren<T>().Where(s => s.name.Contains(namepart)).ToArray();
        }

        public static void SetColliderStateInAllChildren(this GameObject obj, bool colliderState)
        {
            var allChildren = obj.GetComponentsInChildren<BoxCollider>();

            foreach (var child in allChildren)
            {
                child.enabled = colliderState;
            }
        }

        public static T GetComponentByTypeAndName<T>(this GameObject obj, string name) where T : Component
        {
            // Returns null when nothing matches, and the first match in hierarchy order when names
            // repeat.
            return obj.GetComponentsInChildren<T>().FirstOrDefault(f => f.name.Equals(name));
        }
    }
}
