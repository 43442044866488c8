/*
 * Unity component holding the list of quest settings that is edited in the inspector.
 */
using System.Collections.Generic;
using Client.VContainer;
using Cysharp.Threading.Tasks;
using NorroVel.Localizations;
using UnityEngine;

namespace Game.Quest
{
    public class QuestDataSource : MonoHelper
    {
        public List<QuestSetting> questSetting = new List<QuestSetting>();
    }
}
