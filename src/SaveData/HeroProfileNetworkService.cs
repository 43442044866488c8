/*
 * Runs hero roster operations (load, create, select, delete and name check) against the
 * authorization API and mirrors the returned roster into the injected HeroProgress. Roster calls
 * share one path: clear LastErrorMessage, validate input, fetch the session token, run the
 * request, then round-trip the returned heroes through JSON into HeroProgress.Heroes and raise
 * ChangeHeroes. Failures are not thrown to the caller; they return false and leave a message or
 * error code in LastErrorMessage.
 */
using System;
using Authentication;
using Cysharp.Threading.Tasks;
using Game.EventSystem;
using Game.Slot.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VContainer;
using SaveDataStorage = SaveData.DataStorage;

namespace SaveData
{
    public sealed class HeroProfileNetworkService : IHeroProfileService
    {
        [Inject] SaveDataStorage.HeroProgress HeroProgress { get; set; }
        [Inject] GameEventSystem E { get; set; }
        private readonly AuthApiClient _authApiClient = new AuthApiClient();
        private readonly AuthSessionStore _authSessionStore = new AuthSessionStore();
        /// <summary>
        /// Holds either readable text or a short code such as hero_name_taken or invalid_hero_name;
        /// null after a success or after input rejected without a message.
        /// </summary>
        public string LastErrorMessage { get; private set; }

        public async UniTask<bool> LoadRosterAsync()
        {
            LastErrorMessage = null;
            return await TryRunAuthRosterRequestAsync(token => _authApiClient.LoadHeroesAsync(token), "Unable to load heroes from the authorization service.");
        }

        public async UniTask<bool> IsHeroNameAvailableAsync(string heroName)
        {
            LastErrorMessage = null;
            // The trimmed name is both validated and sent, so "  Ann " is checked as "Ann".
            var normalizedName = heroName?.Trim();
            if (string.IsNullOrWhiteSpace(normalizedName))
            {
                LastErrorMessage = "invalid_hero_name";
                return false;
            }

            if (!_authSessionStore.TryGetToken(out var token))
            {
                LastErrorMessage = "Authorization session is missing. Please sign in again.";
                return false;
            }

            try
            {
                var result = await _authApiClient.CheckHeroNameAvailableAsync(token, normalizedName);
                if (result == null)
                {
                    LastErrorMessage = "Unable to check hero name availability.";
                    return false;
                }

                // An unavailable name returns false with a code, while a null result is treated as
                // a service failure.
                if (!result.Available)
                {
                    LastErrorMessage = "hero_name_taken";
                }

                return result.Available;
            }
            catch (AuthApiException ex)
            {
                // Both catch paths map the name-taken server code to the same code string, so
                // callers can test one value.
                LastErrorMessage = ex.HasErrorCode("hero_name_taken") ? "hero_name_taken" : ex.Message;
                return false;
            }
            catch (Exception)
            {
                LastErrorMessage = "Unable to check hero name availability.";
                return false;
            }
        }

        public async UniTask<bool> CreateHeroAsync(string heroName, ClassType classType)
        {
            LastErrorMessage = null;
            // Blank names return false without a message; the trimmed name is what gets sent.
            if (string.IsNullOrWhiteSpace(heroName))
            {
                return false;
            }

            return await TryRunAuthRosterRequestAsync(
                token => _authApiClient.CreateHeroAsync(token, heroName.Trim(), (int)classType),
                "Unable to create hero through the authorization service.");
        }

        public async UniTask<bool> SelectHeroAsync(int heroId, string heroToken)
        {
            LastErrorMessage = null;
            // Non-positive ids or a blank hero token are rejected locally without a message.
            if (heroId <= 0 || string.IsNullOrWhiteSpace(heroToken))
            {
                return false;
            }

            return await TryRunAuthRosterRequestAsync(
                token => _authApiClient.SelectHeroAsync(token, heroId, heroToken),
                "Unable to select hero through the authorization service.");
        }

        public async UniTask<bool> DeleteHeroAsync(int heroId)
        {
            LastErrorMessage = null;
            if (heroId <= 0)
            {
                return false;
            }

            return await TryRunAuthRosterRequestAsync(
                token => _authApiClient.DeleteHeroAsync(token, heroId),
                "Unable to delete hero through the authorization service.");
        }

        private async UniTask<bool> TryRunAuthRosterRequestAsync(
            Func<string, UniTask<HeroRosterResult>> request,
            string fallbackError)
        {
            if (!_authSessionStore.TryGetToken(out var authToken))
            {
                LastErrorMessage = "Authorization session is missing. Please sign in again.";
                return false;
            }

            try
            {
                var result = await request(authToken);
                // A result without a hero list counts as failure, using the server's error text
                // when present and the caller's fallback otherwise.
                if (result?.Heroes == null)
                {
                    LastErrorMessage = string.IsNullOrWhiteSpace(result?.Error) ? fallbackError : result.Error;
                    return false;
                }

                // Runs inside the try, so an exception while applying the roster also ends in the
                // fallback error and false.
                ApplyLocalHeroProgress(Serialize(result.Heroes));
                return true;
            }
            catch (AuthApiException ex)
            {
                LastErrorMessage = ex.HasErrorCode("hero_name_taken") ? "hero_name_taken" : ex.Message;
                return false;
            }
            catch (Exception)
            {
                LastErrorMessage = fallbackError;
                return false;
            }
        }

        public async UniTask<bool> SyncLocalHeroesToServerAsync()
        {
            LastErrorMessage = null;
            // Completes after one frame yield and reports success without any request.
            await UniTask.Yield();
            return true;
        }

        private void ApplyLocalHeroProgress(string payload)
        {
            var progress = Deserialize(payload);
            // Only the hero list is replaced on the injected instance; a null list becomes empty.
            HeroProgress.Heroes = progress.Heroes ?? new System.Collections.Generic.List<SaveDataStorage.Hero>();
            var currentHero = progress.GetCurrent();
            E?.OnChangeHeroes();
        }

        private static SaveDataStorage.HeroProgress Deserialize(string payload)
        {
            var normalizedPayload = NormalizePayload(payload);
            // Empty input produces a default-initialized HeroProgress, as does JSON whose Heroes
            // list is missing.
            if (string.IsNullOrWhiteSpace(normalizedPayload))
            {
                var emptyProgress = new SaveDataStorage.HeroProgress();
                emptyProgress.InitializeDefault();
                return emptyProgress;
            }

            var progress = JsonConvert.DeserializeObject<SaveDataStorage.HeroProgress>(normalizedPayload);
            if (progress?.Heroes == null)
            {
                progress ??= new SaveDataStorage.HeroProgress();
                progress.InitializeDefault();
            }

            return progress;
        }

        private static string Serialize(SaveDataStorage.HeroProgress progress)
        {
            var settings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            // Ignoring reference loops lets objects that point back at themselves serialize
            // instead of throwing.
            return JsonConvert.SerializeObject(progress, settings);
        }

        private static string NormalizePayload(string payload)
        {
            if (string.IsNullOrWhiteSpace(payload))
            {
                return payload;
            }

            try
            {
                var token = JToken.Parse(payload);
                // A payload that is itself a JSON string, such as a quoted and escaped object, is
                // unwrapped to its inner text; other JSON is re-emitted compactly.
                return token.Type == JTokenType.String
                    ? token.Value<string>()
                    : token.ToString(Formatting.None);
            }
            catch
            {
                // Text that is not JSON is passed on unchanged, leaving DeserializeObject to fail
                // on it.
                return payload;
            }
        }
    }
}
