/*
 * Declares a MonoBehaviour whose Start and Update methods are empty, so attaching it to an object
 * adds no behaviour.
 */
using Game.Slot;
using PurrNet;
using UnityEngine;
using UnityEngine.UI;
using Client.VContainer;
using Cysharp.Threading.Tasks;
using Game.Bag;
using Game.Craft;
using Menu;
using SaveData;
using Newtonsoft.Json;
using UI.Message;
using Assets.Script.UI.Popups;
using UI.Popups;
using NorroVel.Localizations;

public class UIEquipGrid : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
