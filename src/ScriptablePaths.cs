using System.Collections.Generic;
using NorroVel.DataManager;
using UnityEngine;

/// <summary>
/// Asset loaded by AppData from Resources "Configs/ScriptablePaths": the saves folder, the save
/// file names that Paths joins onto it, and the lockit sheet URLs.
/// </summary>
[CreateAssetMenu(fileName = "ScriptablePaths", menuName = "3rdNorroVel/Modules/ScriptablePaths", order = 0)]
public class ScriptablePaths : ScriptableObject, IScriptablePaths {
    [SerializeField] private string _mainFolder;
    [SerializeField] private string _savesSubfolder;
    [SerializeField] private string _lockitGoogleUrl;
    [SerializeField] private List<string> _additionalLockitGoogleUrlList;

    /// <summary>
    /// File names inside the saves folder, one per kind of progress.
    /// </summary>
    public string ProgressSaveHeroPath;
    public string ProgressSaveBagPath;
    public string ProgressSaveBuffPath;
    public string ProgressSaveEquipmentPath;
    public string ProgressSaveQuestPath;
    public string ProgressSaveQuestNpcMarkerPath;
    public string ProgressSaveSkillPath;
    public string ProgressSaveActionBarPath;
    public string ProgressSaveStatusPath;

    public string MainFolder => _mainFolder;
    public string SavesSubfolder => _savesSubfolder;
    public string LockitGoogleUrl => _lockitGoogleUrl;
    public List<string> AdditionalLockitGoogleUrlList => _additionalLockitGoogleUrlList;
}
