/*
 * Pairs enum states with components. An element equals a state when CompareTo returns 0. The list
 * returns the component for a state, falling back to the entry for the given none value, and
 * returns null if neither exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class ChangeResourcesViewElement<T, C> where T : Enum where C : class
{
    public T State;
    public C StateComponent;

    public C ReturnCompontent()
    {
        return StateComponent;
    }

    /// <summary>
    /// Compares only State; StateComponent plays no part in equality.
    /// </summary>
    public static bool operator ==(ChangeResourcesViewElement<T, C> firstElement, T secondEnum)
    {
        return firstElement.State.CompareTo(secondEnum) == 0;
    }

    public static bool operator !=(ChangeResourcesViewElement<T, C> firstEnum, T secondEnum)
    {
        return !(firstEnum == secondEnum);
    }
}

[Serializable]
public class ChangeResourcesViewElements<T, C> where T : Enum where C : class
{
    public List<ChangeResourcesViewElement<T,C>> Components;
    public bool ShouldDisable;

    //None = Base Icon
    public C ReturnResource(T state, T noneEnumValue)
    {
        // The first matching entry wins when states are duplicated.
        foreach (var component in Components)
        {
            if (component == state)
            {
                return component.StateComponent;
            }
        }

        var baseIcon = Components.FirstOrDefault(component => component == noneEnumValue);
        
        return baseIcon != null ? baseIcon.StateComponent : default;
    }

    /// <summary>
    /// True only when ShouldDisable is set and the state has no entry of its own; a fallback none
    /// entry does not count.
    /// </summary>
    public bool DisableComponent(T state)
    {
        return !HasState(state) && ShouldDisable;
    }

    public bool HasState(T state)
    {
        var hasState = false;

        foreach (var component in Components)
        {
            if (component == state)
            {
                return true;
            }
        }

        return hasState;
    }
}
