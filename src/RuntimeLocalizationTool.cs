/*
 * Downloads localization tables from the URLs in IScriptablePaths, merges the additional tables
 * into the main one, and writes the result into the shared LockitContainer for each language in
 * Langs. SetupFilePathAndUrl must run before UpdateLockitByServer, or the update does nothing.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using NorroVel;
using NorroVel.DataManager;
using NorroVel.DataManager.Provider;
using NorroVel.Localizations;
using UnityEngine;

public class RuntimeLocalizationTool
{
    public bool IsInitialized { get; private set; }

    /// <summary>
    /// Static, so each new instance replaces the container for every instance.
    /// </summary>
    private static LockitContainer _lockit;

    /// <summary>
    /// Only these languages are copied from downloaded tables; other languages in the data are
    /// ignored.
    /// </summary>
    public static readonly LocalizationLanguage[] Langs =
    {
        LocalizationLanguage.English,
        LocalizationLanguage.Russian,
    };

    private IScriptablePaths _scriptablePaths;

    public RuntimeLocalizationTool(LockitContainer lockit)
    {
        _lockit = lockit;
    }

    public void SetupFilePathAndUrl(IScriptablePaths scriptablePaths)
    {
        _scriptablePaths = scriptablePaths;
        IsInitialized = true;
    }

    /// <summary>
    /// Fire-and-forget, so callers cannot await it. Additional URLs are fetched one after another,
    /// tables with no entries are skipped, and the merged result is applied once at the end.
    /// </summary>
    public async UniTaskVoid UpdateLockitByServer()
    {
        if (!IsInitialized) return;
        
        if (string.IsNullOrEmpty(_scriptablePaths.LockitGoogleUrl)) return;       
        
        var jdonStr = await GetJsonStringByUrl(_scriptablePaths.LockitGoogleUrl);
        var mainLockit = jdonStr.GenerateLockitDictionary();
        var count = mainLockit.Count;
        if (_scriptablePaths.AdditionalLockitGoogleUrlList is { Count: > 0 })
        {
            foreach (var newLockitURl in _scriptablePaths.AdditionalLockitGoogleUrlList)
            {
                var str = await GetJsonStringByUrl(newLockitURl);
                var newLockit = str.GenerateLockitDictionary();
                var newCount = newLockit.Count;
                if (newCount >= 1)
                {
                    mainLockit.MergeLockitDictionaries(newLockit);
                }
            }
        }

        UpdateLockit(mainLockit);
    }


    /// <summary>
    /// Turns the callback-based load into an await by polling a flag until the callback stores the
    /// result.
    /// </summary>
    private async UniTask<string> GetJsonStringByUrl(string url)
    {
        var requestParams = new ServerRequestParams(url, ServerPathType.Clear);
        var requestControl = new ServerRequestControl();
        bool waitRequest = true;
        string result = string.Empty;

        DM.Server.LoadStringAsync(requestParams, requestControl,
            (resultJson) =>
            {
                result = resultJson;
                waitRequest = false;
            });

        await UniTask.WaitWhile(() => waitRequest);

        return result;
    }

    /// <summary>
    /// A language missing from the container gets all downloaded keys. For a language already
    /// present, only existing keys are overwritten, so new keys are dropped.
    /// </summary>
    private static void UpdateLockit(Dictionary<string, Dictionary<string, string>> mainLockit)
    {
        if (mainLockit is null || mainLockit.Count < 1)
            return;
            
        for (int i = 0; i < Langs.Length; i++)
        {
            var languageKey = LocalizationManager.GetLanguageKey(Langs[i]);
            // The container is keyed by the language enum's integer value.
            var langId = (int)Langs[i];
            var langContainMainLockit = mainLockit.ContainsKey(languageKey) ? mainLockit[languageKey] : null;
            if (langContainMainLockit is not null)
            {
                if (!_lockit.Container.ContainsKey(langId))
                {
                    var newLangContainer = new LockitLangContainer();
                    foreach (var item in langContainMainLockit)
                    {
                        // Each downloaded key is converted with ToLockitKey and cast to int to
                        // form the entry key.
                        newLangContainer.LangContainer.Add((int)item.Key.ToLockitKey(),item.Value);
                    }
                    _lockit.Container.Add(langId,newLangContainer);
                }
                else
                {
                    foreach (var item in langContainMainLockit)
                    {
                        int itemKey = (int)item.Key.ToLockitKey();
                        if (_lockit.Container[langId].LangContainer.ContainsKey(itemKey))
                        {
                            _lockit.Container[langId].LangContainer[itemKey] = item.Value;
                        }
                    }
                }
            }
        }
    }
}
