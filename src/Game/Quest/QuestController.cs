/*
 * Quest enums: the kind of NPC contact (offer, progress talk, turn-in) and the kind of quest
 * condition (hunting, collect, find).
 */
using Game.Core;
using PurrNet;
using UnityEngine;

namespace Game.Quest
{
    public enum QuestNpcContactKind
    {
        StartOffer,
        ProgressTalk,
        TurnIn
    }

    public enum ConditionType
    {

        Hunting,

        Collect,

        Find,
    }
}
