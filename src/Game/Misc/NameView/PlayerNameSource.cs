/*
 * Adapts a hero's HeroIdentity and HeroController, both found in the parents, to the name, color,
 * chat speaker and trade title contracts used by the overhead label. The trade changed event is
 * re-raised from the identity while enabled, which lets the chat presenter refresh the trade
 * title. The player skill component is re-cached on start, enable and parent change, so teleport
 * cast progress follows reparenting.
 */
using System;
using NorroVel.Localizations;
using Player.Controller.HeroController;
using Server;
using Server.Trade;
using UnityEngine;

namespace Game.Misc.NameView
{
    /// <summary>
    /// Supplies player name, pvp ownership color and optional private-store title
    /// through a shared <see cref="HeroIdentity"/> view hierarchy.
    /// </summary>
    public sealed class PlayerNameSource : MonoBehaviour, INameSource, IChatSpeakerSource,
                                           ITradeOverheadSource, INameColorProvider
    {
        private HeroIdentity _identity;
        private Player.Controller.PlayerSkill.PlayerSkill _playerSkill;
        private HeroController _controller;
        public event Action TradePresentationChanged;

        /// <summary>
        /// Reports false with progress 0 when no PlayerSkill is cached or no cast is running.
        /// </summary>
        public bool TryGetTeleportCastProgress(out float progress)
        {
            progress = 0f;
            return _playerSkill != null && _playerSkill.TryGetTeleportCastProgress(out progress);
        }

        private HeroIdentity Identity
        {
            get
            {
                if (_identity == null)
                    _identity = GetComponentInParent<HeroIdentity>();
                return _identity;
            }
        }

        private HeroController Controller
        {
            get
            {
                if (_controller == null)
                    _controller = GetComponentInParent<HeroController>();
                return _controller;
            }
        }

        /// <summary>
        /// Uses the identity's PvP color, or white while the identity has not yet been cached; the
        /// alpha comes from the caller's fade value.
        /// </summary>
        public Color32 GetColor(float currentAlpha)
        {
            Color color = _identity != null ? _identity.PvpNameColor : Color.white;
            color.a = Mathf.Clamp01(currentAlpha);
            return color;
        }

        /// <summary>
        /// Prefers the identity's player name and falls back to the controller's name, which is
        /// null when neither is found.
        /// </summary>
        public string GetName()
        {
            return Identity != null && !string.IsNullOrEmpty(Identity.PlayerName)
                ? Identity.PlayerName
                : Controller?.Name;
        }

        /// <summary>
        /// When both the message and the identity carry a positive server hero id, only the ids are
        /// compared; otherwise a non-empty sender name is compared with GetName ignoring case.
        /// </summary>
        public bool MatchesChatSpeaker(int heroId, string playerName)
        {
            if (heroId > 0 && Identity != null && Identity.ServerHeroId > 0)
                return Identity.ServerHeroId == heroId;
            return !string.IsNullOrEmpty(playerName)
                   && string.Equals(GetName(), playerName, StringComparison.OrdinalIgnoreCase);
        }

        public bool TryGetTradePresentation(out PlayerTradeMode mode, out string title)
        {
            HeroIdentity identity = Identity;
            mode = identity != null ? identity.TradeMode : PlayerTradeMode.None;
            title = identity != null ? identity.TradeTitle : string.Empty;

            // This marker title is replaced by the localized default store name formatted with the
            // player's name, or with an empty name when none is known.
            if (title == "__DEFAULT_STORE_TITLE__")
            {
                string playerName = identity != null && !string.IsNullOrWhiteSpace(identity.PlayerName)
                    ? identity.PlayerName
                    : Controller?.Name;
                title = string.Format(
                    LocalizationManager.TranslateKey(LockitKey.private_store_name_deffault),
                    playerName ?? string.Empty);
            }
            // Only Sell and Buy modes with a non-blank title produce a trade line; every other
            // mode clears it.
            return (mode == PlayerTradeMode.Sell || mode == PlayerTradeMode.Buy) &&
                   !string.IsNullOrWhiteSpace(title);
        }

        private void Start()
        {
            CacheCastSource();
        }

        private void OnTransformParentChanged()
        {
            CacheCastSource();
        }

        private void CacheCastSource()
        {
            _playerSkill = GetComponentInParent<Player.Controller.PlayerSkill.PlayerSkill>();
        }

        private void OnEnable()
        {
            CacheCastSource();
            if (Identity != null) Identity.OnTradePresentationChanged += HandleTradePresentationChanged;
        }

        private void OnDisable()
        {
            // Uses the cached field rather than the property so disabling never triggers a parent
            // search; a handler is removed only from an identity that was already found.
            if (_identity != null) _identity.OnTradePresentationChanged -= HandleTradePresentationChanged;
        }

        private void HandleTradePresentationChanged()
        {
            TradePresentationChanged?.Invoke();
        }
    }
}
