/*
 * Development panel driven by a toggle button and an item dropdown. Awake hides the toggle button
 * and destroys the main object through UnityProxy. Start then attaches the toggle handler and
 * fills the dropdown from the injected ItemData. Toggling only flips the canvas's enabled flag.
 */
using System.Collections.Generic;
using PurrNet;
using Game.Slot;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

public class DevelopController : MonoBehaviour
{
    [SerializeField] Button _openCloseButton;
    [SerializeField] GameObject _mainObject;
    [SerializeField] Canvas _mainCanvas;
    
    [Header("DevButtons")]
    [SerializeField] Button _testCrashButton;
    [SerializeField] Button _testNullRefButton;
    [SerializeField] Button _clearAllDataButton;
    [SerializeField] Button _saveLogButton;

    [Header("Gameplay")]
    [SerializeField] Button _addGoldButton;
    [SerializeField] Button _addExpButton;
    [SerializeField] Button _addItemButton;
    
    [SerializeField] TMP_Dropdown dropdown;
    /// <summary>
    /// Filled by VContainer injection, and FillDropdownFromItemData checks it for null.
    /// </summary>
    [Inject] public Menu.ItemData ItemData { get; set; }

    private bool _isPanelOpened = false;
    
    private void Awake()
    {
        _openCloseButton.gameObject.SetActive(false);
        UnityProxy.Destroy(_mainObject);
    }

    private void Start()
    {
        _openCloseButton.onClick.AddListener(OpenClosePanel);
        
        FillDropdownFromItemData();
    }

    public void OnDestroy()
    {
        _openCloseButton.onClick.RemoveListener(OpenClosePanel);
    }
    
    void OpenClosePanel()
    {
        // Starts false, so the first toggle enables the canvas.
        _isPanelOpened = !_isPanelOpened;
        
        _mainCanvas.enabled = _isPanelOpened;
    }

    private void FillDropdownFromItemData()
    {
        // Leaves the dropdown untouched when either dependency is missing.
        if (dropdown == null || ItemData == null)
        {
            return;
        }

        dropdown.ClearOptions();

        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        foreach (var item in ItemData.AllItems())
        {
            // Null items are skipped, so an option's index need not match the item's position in
            // AllItems.
            if (item == null) continue;
            // For example, an item with id 12 and name "Sword" becomes "12 - Sword".
            string text = $"{item.item_ID} - {item.item_Name}";
            options.Add(new TMP_Dropdown.OptionData(text));
        }

        dropdown.AddOptions(options);
    }
}
