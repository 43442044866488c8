/*
 * Extension that injects a lifetime scope's container into a MonoBehaviour. It throws before
 * touching the container when the scope is null.
 */
using UnityEngine;
using VContainer.Unity;

namespace VContainer
{
    public static class MonoHelperExtensions
    {
        public static void InjectScope(this MonoBehaviour mono, LifetimeScope scope)
        {
            if (scope == null)
            {
                throw new System.Exception("Scope is null. Please check VContainer settings");
            }

            scope.Container.Inject(mono);
        }
    }
}
