/*
 * Builds full save file paths by joining one base directory with each relative name held in a
 * ScriptablePaths asset, and compares two instances field by field for PurrNet equality. The
 * constructor only stores its two inputs. The public path fields stay null until InitializePaths
 * runs, so callers must call it before reading them.
 */
using System.IO;
using PurrNet.Packing;

public class Paths : IPurrEquatable<Paths> {
    public string ProgressSaveHeroPath;

    public string ProgressSaveBagPath;

    public string ProgressSaveBuffPath;
    
    public string ProgressSaveEquipmentPath;
    
    public string ProgressSaveQuestPath;
    public string ProgressSaveQuestNpcMarkerPath;

    public string ProgressSaveSkillPath;

    public string ProgressSaveActionBarPath;
    
    public string ProgressSaveStatusPath;
    private string _savesPath;
    private ScriptablePaths _filePaths;

    public Paths(string savesPath, ScriptablePaths filePaths) {
        _savesPath = savesPath;
        _filePaths = filePaths;
    }
    /// <summary>
    /// Each field is rebuilt from the stored inputs, so calling this again overwrites earlier
    /// values. For example, base "Saves" and "hero.json" give "Saves/hero.json" on a forward-slash
    /// platform.
    /// </summary>
    public void InitializePaths() {
        ProgressSaveHeroPath = Path.Combine(_savesPath, _filePaths.ProgressSaveHeroPath);
        ProgressSaveBagPath = Path.Combine(_savesPath, _filePaths.ProgressSaveBagPath);
        ProgressSaveBuffPath = Path.Combine(_savesPath, _filePaths.ProgressSaveBuffPath);
        ProgressSaveEquipmentPath = Path.Combine(_savesPath, _filePaths.ProgressSaveEquipmentPath);
        ProgressSaveQuestPath = Path.Combine(_savesPath, _filePaths.ProgressSaveQuestPath);
        ProgressSaveQuestNpcMarkerPath = Path.Combine(_savesPath, _filePaths.ProgressSaveQuestNpcMarkerPath);
        ProgressSaveSkillPath = Path.Combine(_savesPath, _filePaths.ProgressSaveSkillPath);
        ProgressSaveActionBarPath = Path.Combine(_savesPath, _filePaths.ProgressSaveActionBarPath);
        ProgressSaveStatusPath = Path.Combine(_savesPath, _filePaths.ProgressSaveStatusPath);
    }

    /// <summary>
    /// Strings are compared by value. The stored base directory and asset are checked as well, so
    /// two instances count as equal only if their inputs match, not just their combined paths.
    /// </summary>
    public bool PurrEquals(Paths other) {
        return other.ProgressSaveHeroPath == ProgressSaveHeroPath &&
               other.ProgressSaveBagPath == ProgressSaveBagPath &&
               other.ProgressSaveBuffPath == ProgressSaveBuffPath &&
               other.ProgressSaveEquipmentPath == ProgressSaveEquipmentPath &&
               other.ProgressSaveQuestPath == ProgressSaveQuestPath &&
               other.ProgressSaveQuestNpcMarkerPath == ProgressSaveQuestNpcMarkerPath &&
               other.ProgressSaveSkillPath == ProgressSaveSkillPath &&
               other.ProgressSaveActionBarPath == ProgressSaveActionBarPath &&
               other.ProgressSaveStatusPath == ProgressSaveStatusPath &&
               other._savesPath == _savesPath &&
               PurrEquality<ScriptablePaths>.Equals(other._filePaths, _filePaths);
    }
}
