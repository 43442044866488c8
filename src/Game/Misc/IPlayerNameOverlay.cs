/*
 * Small contracts for name display: a Color32 chosen from the current alpha, the name text, a
 * subtitle text, and a death event.
 */
using System;
using UnityEngine;

namespace Game.Misc
{
    public interface INameColorProvider
    {
        Color32 GetColor(float currentAlpha);
    }

    public interface INameSource
    {
        string GetName();
    }

    public interface ISubTitleSource
    {
        string GetSubTitle();
    }

    public interface IDeathNotifiable
    {
        event Action OnDeath;
    }
}
