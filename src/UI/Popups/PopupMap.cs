/*
 * Shows the world map texture for the current location in a scrollable, zoomable view, with a
 * rotating hero marker and markers for up to seven other party members. OnStartShow restores the
 * saved zoom, wires the zoom buttons and the source's background-change event, then calls
 * RefreshMap, which sizes the scroll content to texture size times zoom and flags a recenter.
 * LateUpdate then repositions the markers every frame and recenters once the hero marker is
 * placed. Markers are placed by setting their anchors to a UV point. OnStartHide and OnDestroy
 * undo the subscriptions and save pending zoom, and a help panel slides in and out with DOTween
 * sequences.
 */
using DG.Tweening;
using Game.Locations;
using NorroVel.DataManager;
using Server.Party;
using UnityEngine;
using UnityEngine.UI;
using Windows;

namespace UI.Popups
{
    public class PopupMap : BaseWindowAnimatedAlphaMoved
    {
        [SerializeField] private RawImage _mapImage;
        [SerializeField] private ScrollRect _scrollRect;
        /// <summary>
        /// Zoom used when nothing is saved yet or the saved value is NaN or infinite; the Min
        /// attribute keeps it at 0.1 or more in the inspector.
        /// </summary>
        [SerializeField][Min(0.1f)] private float _textureScale = 1f;
        [SerializeField] private Texture2D _talkingIslandWorldMap;
        [SerializeField] private Texture2D _gludinWorldMap;
        [SerializeField] private Texture2D _gludinDandeonWorldMap;
        /// <summary>
        /// UV rectangle handed to the map source when converting world positions to map UV for this
        /// location; the default spans the whole 0..1 range.
        /// </summary>
        [SerializeField] private Rect _talkingIslandMapUvRect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] private Rect _gludinMapUvRect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] private Rect _gludinDandeonMapUvRect = new Rect(0f, 0f, 1f, 1f);

        [Header("Player Marker / Baked Terrain UV Bounds")]
        [SerializeField] private RectTransform _playerMarker;
        [SerializeField] private RawImage _partyMarkerTemplate;
        [SerializeField] private Texture2D _partyMarkerTexture;
        /// <summary>
        /// Lazily created pool; slots are filled in order each frame, so a slot has no fixed tie to
        /// a party member.
        /// </summary>
        private readonly RectTransform[] _partyMarkers = new RectTransform[7];
        /// <summary>
        /// True only between OnStartShow and OnStartHide, and gates all work in LateUpdate.
        /// </summary>
        private bool _trackPlayer;
        /// <summary>
        /// Set by RefreshMap and cleared only by a successful CenterOnPlayer, so the view jumps to
        /// the hero once per refresh instead of following every frame.
        /// </summary>
        private bool _centerOnPlayerPending;

        [SerializeField] private Button _zoomInButton;
        [SerializeField] private Button _zoomOutButton;
        private const string ZOOM_PREFS_KEY = "Window_PopupMap_Zoom";
        private ComplexPrefsFloat _savedZoom;
        /// <summary>
        /// Marks a zoom change not yet written out; FlushSavedZoom calls PlayerPrefs.Save only when
        /// this is set.
        /// </summary>
        private bool _zoomDirty;
        /// <summary>
        /// Zoom runs from 0.5 to 4 in steps of 0.5, so from 1.0 there are one step out and six
        /// steps in.
        /// </summary>
        private const float MIN_ZOOM = 0.5f;
        private const float MAX_ZOOM = 4f;
        private const float ZOOM_STEP = 0.5f;
        private float _currentScale;
        private MinimapCamera _mapSource;

        [Header("Help Info")]
        [SerializeField] private Button _helpButton;
        [SerializeField] private RectTransform _helpInfoRoot;
        [SerializeField] private CanvasGroup _helpInfoCanvasGroup;
        [SerializeField] private Button _helpInfoCloseButton;
        /// <summary>
        /// Running help-panel tween; its complete and kill callbacks null it, so
        /// KillHelpInfoSequence only acts on a live sequence.
        /// </summary>
        private Sequence _helpInfoSequence;
        private bool _isHelpInfoVisible;
        private const float HELP_INFO_ANIMATION_DURATION = 0.25f;

        public void Init(MinimapCamera mapSource)
        {
            // Detaches RefreshMap from the previous source first, so switching sources leaves no
            // handler on the old one.
            UnsubscribeMap();
            _mapSource = mapSource;
        }

        public override void OnStartShow()
        {
            base.OnStartShow();
            _trackPlayer = true;
            EnsurePartyMarkers();

            SetupHelpInfo(true);

            // The stored value is clamped to the zoom range: a saved 6 becomes 4, and NaN falls
            // back to _textureScale before clamping.
            _savedZoom = new ComplexPrefsFloat(ZOOM_PREFS_KEY, _textureScale);
            var saved = _savedZoom.GetValue();
            _currentScale = Mathf.Clamp(
                float.IsNaN(saved) || float.IsInfinity(saved) ? _textureScale : saved,
                MIN_ZOOM, MAX_ZOOM);

            // Removing before adding keeps repeated shows from stacking duplicate click handlers.
            RemoveZoomListeners();
            _zoomInButton.onClick.AddListener(ZoomIn);
            _zoomOutButton.onClick.AddListener(ZoomOut);

            if (_mapSource != null)
            {
                // Unsubscribing first means a second show without a hide still leaves exactly one
                // subscription.
                _mapSource.OnTerrainBackgroundChanged -= RefreshMap;
                _mapSource.OnTerrainBackgroundChanged += RefreshMap;
            }

            RefreshMap();
        }

        public override void OnStartHide()
        {
            _trackPlayer = false;
            _centerOnPlayerPending = false;
            SetPlayerMarkerVisible(false);
            HidePartyMarkers();
            FlushSavedZoom();
            UnsubscribeMap();
            RemoveZoomListeners();
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
            // Snaps the help panel to its hidden state after its tween is killed, so the next show
            // starts from a known position.
            SetHelpInfoStateInstant(false);
            base.OnStartHide();
        }

        private void UnsubscribeMap()
        {
            if (_mapSource != null)
                _mapSource.OnTerrainBackgroundChanged -= RefreshMap;
        }

        private void RefreshMap()
        {
            // Centering is deferred to LateUpdate because it needs the hero marker's anchors,
            // which UpdatePlayerMarker sets.
            _centerOnPlayerPending = true;
            var map = _mapSource != null ? _mapSource.CurrentLocation switch
            {
                LocationsType.TalkingIsland => _talkingIslandWorldMap,
                LocationsType.GludinIsland => _gludinWorldMap,
                LocationsType.GludinDandeon => _gludinDandeonWorldMap,
                _ => null
            } : null;

            // Cancels leftover scroll inertia so it does not carry over onto the new content.
            _scrollRect.StopMovement();
            _mapImage.texture = map;
            // For an unknown location or missing source the image is hidden and the early return
            // below leaves the content size untouched.
            _mapImage.enabled = map != null;
            UpdateZoomButtons();
            UpdatePlayerMarker();
            if (map == null)
                return;

            var content = _scrollRect.content;
            // Centered anchors and pivot make a zero anchoredPosition center the map on its
            // parent; a 2048x1024 texture at zoom 1.5 gives 3072x1536 content.
            content.anchorMin = new Vector2(0.5f, 0.5f);
            content.anchorMax = new Vector2(0.5f, 0.5f);
            content.pivot = new Vector2(0.5f, 0.5f);
            content.sizeDelta = new Vector2(map.width, map.height) * _currentScale;
            content.anchoredPosition = Vector2.zero;
            _scrollRect.normalizedPosition = new Vector2(0.5f, 0.5f);
        }

        private void LateUpdate()
        {
            if (!_trackPlayer)
                return;

            UpdatePlayerMarker();
            // Runs after UpdatePlayerMarker so centering uses this frame's marker anchors.
            if (_centerOnPlayerPending)
                CenterOnPlayer();
        }

        private void CenterOnPlayer()
        {
            // If the hero cannot be placed the marker is inactive and the pending flag stays set,
            // so centering is retried on later frames.
            if (_playerMarker == null ||
                !_playerMarker.gameObject.activeSelf ||
                _mapImage.texture == null)
            {
                return;
            }

            // Forces layout so content.rect and viewport.rect reflect any sizeDelta set earlier
            // this frame.
            Canvas.ForceUpdateCanvases();

            var content = _scrollRect.content;
            // With a centered pivot, shifting the content by (0.5 - uv) times its size brings that
            // UV point to the center; uv (0.75, 0.5) on 2000x1000 content gives (-500, 0).
            var markerPoint = Vector2.Scale(
                new Vector2(0.5f, 0.5f) - _playerMarker.anchorMin,
                content.rect.size);
            // Half of the content's overflow beyond the viewport, floored at zero: 2000 wide
            // content in an 800 viewport allows x from -600 to 600, and content smaller than the
            // viewport stays centered.
            var maxOffset = Vector2.Max(
                Vector2.zero,
                (content.rect.size - _scrollRect.viewport.rect.size) * 0.5f);

            _scrollRect.StopMovement();
            content.anchoredPosition = new Vector2(
                Mathf.Clamp(markerPoint.x, -maxOffset.x, maxOffset.x),
                Mathf.Clamp(markerPoint.y, -maxOffset.y, maxOffset.y));
            _centerOnPlayerPending = false;
        }

        private void UpdatePlayerMarker()
        {
            if (_playerMarker == null)
                return;

            // An unknown location yields an empty default Rect.
            var uvBounds = GetMapUvBounds();
            if (_mapImage.texture == null ||
                _mapSource == null ||
                !_mapSource.TryGetHeroWorldMapUv(uvBounds, out var uv))
            {
                // When the hero cannot be mapped, party markers are hidden too, so they never show
                // without the hero marker.
                SetPlayerMarkerVisible(false);
                HidePartyMarkers();
                return;
            }

            SetPlayerMarkerVisible(true);
            SetMarkerPosition(_playerMarker, uv);
            var mapForward = _mapSource.GetWorldMapDirection(
                MinimapCamera.Target.forward, uvBounds);
            // Scales the UV direction by the content size so the angle matches the on-screen
            // aspect of a non-square map.
            mapForward = Vector2.Scale(mapForward, _scrollRect.content.rect.size);
            if (mapForward.sqrMagnitude > 0f)
            {
                // Atan2(x, y) gives the clockwise angle from map up, negated because a positive z
                // rotation turns counterclockwise; facing map right (1, 0) yields -90 degrees.
                _playerMarker.localRotation = Quaternion.Euler(
                    0f, 0f, -Mathf.Atan2(mapForward.x, mapForward.y) * Mathf.Rad2Deg);
            }

            UpdatePartyMarkers(uvBounds);
        }

        private Rect GetMapUvBounds() =>
            _mapSource != null ? _mapSource.CurrentLocation switch
            {
                LocationsType.TalkingIsland => _talkingIslandMapUvRect,
                LocationsType.GludinIsland => _gludinMapUvRect,
                LocationsType.GludinDandeon => _gludinDandeonMapUvRect,
                _ => default
            } : default;

        /// <summary>
        /// Collapsing both anchors to the UV point pins the marker at that fraction of its parent,
        /// and a zero anchoredPosition puts its pivot exactly there; unchanged anchors are skipped.
        /// </summary>
        private static void SetMarkerPosition(RectTransform marker, Vector2 uv)
        {
            if (marker.anchorMin == uv && marker.anchorMax == uv)
                return;
            marker.anchorMin = uv;
            marker.anchorMax = uv;
            marker.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Fills only empty slots, so repeated shows reuse markers; if any of the three references
        /// is missing no markers exist and the update loop skips the null slots.
        /// </summary>
        private void EnsurePartyMarkers()
        {
            if (_playerMarker == null ||
                _partyMarkerTemplate == null ||
                _partyMarkerTexture == null)
            {
                return;
            }

            for (var i = 0; i < _partyMarkers.Length; i++)
            {
                if (_partyMarkers[i] != null)
                    continue;

                var marker = Instantiate(_partyMarkerTemplate, _playerMarker.parent);
                marker.texture = _partyMarkerTexture;
                marker.color = new Color(0.3f, 1f, 0.3f, 1f);
                marker.raycastTarget = false;
                var tr = marker.rectTransform;
                tr.localRotation = Quaternion.identity;
                // Party markers are three quarters of the hero marker's size and start inactive.
                tr.sizeDelta = _playerMarker.sizeDelta * 0.75f;
                tr.gameObject.SetActive(false);
                _partyMarkers[i] = tr;
            }

            // Keeps the hero marker drawn above the party markers it shares a parent with.
            _playerMarker.SetAsLastSibling();
        }

        private void UpdatePartyMarkers(Rect bounds)
        {
            var snapshot = PartyService.ClientSnapshot;
            var net = PurrNet.NetworkManager.main;
            var shown = 0;

            // Party markers appear only for a nonzero party id on a running client.
            if (snapshot.PartyId != 0 &&
                snapshot.Members != null &&
                net != null &&
                net.isClient)
            {
                // Scans at most eight member entries and fills at most seven markers; the local
                // player is skipped.
                for (var i = 0; i < snapshot.Members.Length && i < 8 && shown < _partyMarkers.Length; i++)
                {
                    var memberId = snapshot.Members[i];
                    if (memberId == net.localPlayer)
                        continue;
                    // A member is skipped if it cannot be resolved, is not spawned or active, has
                    // no controller, or its position cannot be mapped to UV.
                    if (!PurrNet.PlayerIdentity<Server.HeroIdentity>.TryGetPlayer(memberId, out var hero) ||
                        hero == null ||
                        !hero.isSpawned ||
                        !hero.gameObject.activeInHierarchy ||
                        hero.HeroController == null ||
                        !_mapSource.TryGetWorldMapUv(
                            hero.HeroController.transform.position, bounds, out var uv))
                    {
                        continue;
                    }

                    // The index is consumed before the null check, so a missing slot still uses up
                    // one of the seven places.
                    var marker = _partyMarkers[shown++];
                    if (marker == null)
                        continue;
                    SetMarkerPosition(marker, uv);
                    if (!marker.gameObject.activeSelf)
                        marker.gameObject.SetActive(true);
                }
            }

            // Hides slots left over from members who left, despawned or moved off the map this
            // frame.
            for (var i = shown; i < _partyMarkers.Length; i++)
            {
                var marker = _partyMarkers[i];
                if (marker != null && marker.gameObject.activeSelf)
                    marker.gameObject.SetActive(false);
            }
        }

        private void HidePartyMarkers()
        {
            for (var i = 0; i < _partyMarkers.Length; i++)
            {
                var marker = _partyMarkers[i];
                if (marker != null && marker.gameObject.activeSelf)
                    marker.gameObject.SetActive(false);
            }
        }

        private void SetPlayerMarkerVisible(bool visible)
        {
            if (_playerMarker != null && _playerMarker.gameObject.activeSelf != visible)
                _playerMarker.gameObject.SetActive(visible);
        }

        private void ZoomIn()  => SetZoom(_currentScale + ZOOM_STEP);
        private void ZoomOut() => SetZoom(_currentScale - ZOOM_STEP);

        private void SetZoom(float scale)
        {
            // Without a texture zoom does nothing; the zoom buttons are also disabled in that
            // case.
            if (_mapImage.texture == null)
                return;

            var clamped = Mathf.Clamp(scale, MIN_ZOOM, MAX_ZOOM);
            // Stops repeated clicks at a limit from redoing the layout.
            if (Mathf.Approximately(clamped, _currentScale))
                return;

            var ratio = clamped / _currentScale;
            var content = _scrollRect.content;
            // Scaling the offset by the zoom ratio keeps the same map point at the center: going
            // from 1.0 to 1.5 turns (-200, 100) into (-300, 150).
            var before = content.anchoredPosition * ratio;

            _scrollRect.StopMovement();
            _currentScale = clamped;
            // The PlayerPrefs.Save call is deferred to FlushSavedZoom on hide or destroy.
            _savedZoom.Set(clamped, true);
            _zoomDirty = true;
            content.sizeDelta = new Vector2(_mapImage.texture.width, _mapImage.texture.height) * clamped;

            // Uses sizeDelta rather than rect because no layout pass has run; with anchors
            // collapsed in RefreshMap the two are equal.
            var maxOffset = Vector2.Max(
                Vector2.zero,
                (content.sizeDelta - _scrollRect.viewport.rect.size) * 0.5f);
            content.anchoredPosition = new Vector2(
                Mathf.Clamp(before.x, -maxOffset.x, maxOffset.x),
                Mathf.Clamp(before.y, -maxOffset.y, maxOffset.y));

            UpdateZoomButtons();
        }

        private void FlushSavedZoom()
        {
            if (!_zoomDirty)
                return;

            PlayerPrefs.Save();
            _zoomDirty = false;
        }

        private void UpdateZoomButtons()
        {
            var canZoom = _mapImage.texture != null;
            _zoomInButton.interactable  = canZoom && _currentScale < MAX_ZOOM;
            _zoomOutButton.interactable = canZoom && _currentScale > MIN_ZOOM;
        }

        private void RemoveZoomListeners()
        {
            if (_zoomInButton  != null) _zoomInButton.onClick.RemoveListener(ZoomIn);
            if (_zoomOutButton != null) _zoomOutButton.onClick.RemoveListener(ZoomOut);
        }

        /// <summary>
        /// resetState is passed only on show, so re-adding listeners from ShowHelpInfo does not
        /// reset an open panel.
        /// </summary>
        private void SetupHelpInfo(bool resetState = false)
        {
            if (_helpButton != null)
            {
                _helpButton.onClick.RemoveListener(ToggleHelpInfo);
                _helpButton.onClick.AddListener(ToggleHelpInfo);
            }

            if (_helpInfoCloseButton != null)
            {
                _helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
                _helpInfoCloseButton.onClick.AddListener(HideHelpInfo);
            }

            if (resetState)
                SetHelpInfoStateInstant(false);
        }

        private void RemoveHelpInfoButtonListeners()
        {
            if (_helpButton != null)
                _helpButton.onClick.RemoveListener(ToggleHelpInfo);

            if (_helpInfoCloseButton != null)
                _helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
        }

        private void ToggleHelpInfo()
        {
            if (_isHelpInfoVisible)
            {
                HideHelpInfo();
                return;
            }

            ShowHelpInfo();
        }

        private void ShowHelpInfo()
        {
            SetupHelpInfo();
            if (_helpInfoRoot == null || _helpInfoCanvasGroup == null)
                return;

            // Already shown: only input is restored, without restarting the slide.
            if (_isHelpInfoVisible)
            {
                _helpInfoCanvasGroup.interactable = true;
                _helpInfoCanvasGroup.blocksRaycasts = true;
                return;
            }

            KillHelpInfoSequence();
            // Input is enabled at the start, so the panel is clickable while it slides in.
            _helpInfoCanvasGroup.interactable = true;
            _helpInfoCanvasGroup.blocksRaycasts = true;
            _isHelpInfoVisible = true;
            _helpInfoSequence = DOTween.Sequence()
                .Append(_helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(true), HELP_INFO_ANIMATION_DURATION)
                    .SetEase(Ease.OutCubic))
                .Join(_helpInfoCanvasGroup.DOFade(1f, HELP_INFO_ANIMATION_DURATION)
                    .SetEase(Ease.OutQuad))
                .OnComplete(() => _helpInfoSequence = null)
                .OnKill(() => _helpInfoSequence = null);
        }

        private void HideHelpInfo()
        {
            HideHelpInfoInternal();
        }

        /// <summary>
        /// Missing references invoke the callback at once, an already hidden panel is snapped
        /// hidden, and otherwise input is disabled before the panel snaps or animates out.
        /// </summary>
        private void HideHelpInfoInternal(bool animate = true, TweenCallback onComplete = null)
        {
            if (_helpInfoRoot == null || _helpInfoCanvasGroup == null)
            {
                onComplete?.Invoke();
                return;
            }

            if (!_isHelpInfoVisible)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            KillHelpInfoSequence();
            _helpInfoCanvasGroup.interactable = false;
            _helpInfoCanvasGroup.blocksRaycasts = false;

            if (!animate)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            // The flag clears when the slide-out starts, so a toggle during the animation shows
            // the panel again; if the sequence is killed first, onComplete is not invoked.
            _isHelpInfoVisible = false;
            _helpInfoSequence = DOTween.Sequence()
                .Append(_helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(false), HELP_INFO_ANIMATION_DURATION)
                    .SetEase(Ease.InCubic))
                .Join(_helpInfoCanvasGroup.DOFade(0f, HELP_INFO_ANIMATION_DURATION)
                    .SetEase(Ease.InQuad))
                .OnComplete(() =>
                {
                    _helpInfoSequence = null;
                    onComplete?.Invoke();
                })
                .OnKill(() => _helpInfoSequence = null);
        }

        private void SetHelpInfoStateInstant(bool isVisible)
        {
            if (_helpInfoRoot == null || _helpInfoCanvasGroup == null)
                return;

            _helpInfoRoot.anchoredPosition = new Vector2(
                GetHelpInfoAnchoredX(isVisible),
                _helpInfoRoot.anchoredPosition.y);
            _helpInfoCanvasGroup.alpha = isVisible ? 1f : 0f;
            _helpInfoCanvasGroup.interactable = isVisible;
            _helpInfoCanvasGroup.blocksRaycasts = isVisible;
            _isHelpInfoVisible = isVisible;
        }

        private float GetHelpInfoAnchoredX(bool isVisible)
        {
            if (_helpInfoRoot == null)
                return 0f;

            // Hidden means shifted right by the panel's own width from its visible x of 0.
            return isVisible ? 0f : _helpInfoRoot.rect.width;
        }

        private void KillHelpInfoSequence()
        {
            if (_helpInfoSequence == null)
                return;

            // Kill(false) stops the tween where it is without jumping to its end values, so
            // callers follow it with a new tween or an instant state.
            _helpInfoSequence.Kill(false);
            _helpInfoSequence = null;
        }

        protected override void OnCloseButtonClicked()
        {
            if (_isHelpInfoVisible)
            {
                // With help open, the window closes only after the panel has finished sliding out.
                HideHelpInfoInternal(true, () => Close());
                return;
            }

            Close();
        }

        private void OnDestroy()
        {
            // Repeats the OnStartHide cleanup so a window destroyed while shown still saves a
            // pending zoom and drops its event handlers.
            FlushSavedZoom();
            UnsubscribeMap();
            RemoveZoomListeners();
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
        }
    }
}
