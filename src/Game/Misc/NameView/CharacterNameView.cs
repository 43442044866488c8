/*
 * Shows a world-space name label for a character, plus an optional subtitle, info line and
 * progress bar, fading them out with distance. On Awake it looks up the optional source components
 * on the same GameObject and, if the name source can speak in chat, attaches a
 * ChatOverheadPresenter that owns the info text. Each LateUpdate retries the one-time name and
 * subtitle fill and drives the teleport cast bar. Alpha and name color are refreshed on a
 * throttled timer. A death event stops all per-frame work and fades the texts out over one second.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Misc.NameView
{
    /// <summary>
    /// Renders a 3D name label above a character, resolving its identity and
    /// color through lightweight source components.
    /// </summary>
    public sealed class CharacterNameView : MonoBehaviour
    {
        private const float DefaultVisualsUpdateInterval = 0.15f;
        /// <summary>
        /// Used three ways: as the smallest update interval, as the smallest fade span, and as the
        /// alpha change below which a text color is not rewritten.
        /// </summary>
        private const float AlphaEpsilon = 0.01f;

        [Header("Texts")] [SerializeField] private TMP_Text text;
        [SerializeField] private TMP_Text subTitleText;
        [SerializeField] private TMP_Text infoText;
        [SerializeField] private ObjectInfoBackground infoBackground;

        /// <summary>
        /// Distances in world units from this transform to GameManager.I's transform: fully opaque
        /// at or under the start distance, invisible at or beyond the end distance.
        /// </summary>
        [Header("Distance Fade")]
        [SerializeField] private float fadeStartDistance = 5f;
        [SerializeField] private float fadeEndDistance = 8f;

        /// <summary>
        /// Alpha, name color and bar alpha are recomputed at most once per this many unscaled
        /// seconds; the cast bar and name fill still run every frame.
        /// </summary>
        [SerializeField] private float visualsUpdateInterval = DefaultVisualsUpdateInterval;
        [SerializeField] private NameViewProgressBar _progressBar;


        private INameSource _nameSource;
        private ISubTitleSource _subTitleSource;
        private INameColorProvider _colorProvider;
        private IDeathNotifiable _deathNotifiable;

        /// <summary>
        /// Set once by OnDeath; after that LateUpdate returns immediately.
        /// </summary>
        private bool _isDead;
        /// <summary>
        /// Stays false until the name source returns a non-empty name, so the fill is retried each
        /// frame until then, and it is cleared on every enable.
        /// </summary>
        private bool _nameApplied;
        private float _nextVisualsUpdateTime;

        /// <summary>
        /// Squared copies let ResolveDistanceAlpha compare against sqrMagnitude without a square
        /// root in the two common cases.
        /// </summary>
        private float _fadeStartDistanceSqr;
        private float _fadeEndDistanceSqr;

        private Color32 _currentNameColor;
        /// <summary>
        /// Distinguishes "no color written yet" from a cached color that happens to equal the
        /// default Color32.
        /// </summary>
        private bool _hasNameColor;
        /// <summary>
        /// Set when new name text is applied so the mesh is rebuilt in the same LateUpdate.
        /// </summary>
        private bool _forceNameMeshUpdate;

        public NameViewProgressBar ProgressBar => _progressBar;

        /// <summary>
        /// BindInterfaces must run before CreateChatPresenter, which needs the name source; Awake
        /// also runs before the first OnEnable, so the death source is bound before it is
        /// subscribed.
        /// </summary>
        private void Awake()
        {
            AdjustScaleRelativeToParent();
            BindInterfaces();
            CreateChatPresenter();
            CacheFadeDistances();
        }

        private void OnValidate()
        {
            CacheFadeDistances();
        }

        /// <summary>
        /// Resetting the flags makes a re-enabled label re-read its name and rewrite its color, and
        /// a zero next-update time forces a visuals pass on the first LateUpdate.
        /// </summary>
        private void OnEnable()
        {
            if (_deathNotifiable != null)
                _deathNotifiable.OnDeath += OnDeath;
            _nameApplied = false;
            _hasNameColor = false;
            _nextVisualsUpdateTime = 0f;
            TryApplyStaticData();
        }

        private void OnDisable()
        {
            if (_progressBar != null) _progressBar.HideProgress();
            if (_deathNotifiable != null)
                _deathNotifiable.OnDeath -= OnDeath;
        }

        /// <summary>
        /// Cast progress and name fill run every frame. The fade and color pass runs at most once
        /// per interval: with 0.15, a LateUpdate at 10.00 s sets the next pass to 10.15 s.
        /// </summary>
        private void LateUpdate()
        {
            if (_isDead) return;
            UpdateTeleportCastProgress();
            TryApplyStaticData();
            ForceNameMeshUpdateIfNeeded();
            if (Time.unscaledTime < _nextVisualsUpdateTime)
                return;
            _nextVisualsUpdateTime = Time.unscaledTime + Mathf.Max(AlphaEpsilon, visualsUpdateInterval);
            UpdateVisuals();
        }

        /// <summary>
        /// Only a PlayerNameSource can report a teleport cast; for any other source, or when no
        /// cast is running, a visible bar is hidden.
        /// </summary>
        private void UpdateTeleportCastProgress()
        {
            if (_progressBar == null) return;
            PlayerNameSource playerSource = _nameSource as PlayerNameSource;
            if (playerSource != null
                && playerSource.TryGetTeleportCastProgress(out float normalizedProgress))
            {
                _progressBar.ShowProgress(normalizedProgress);
                return;
            }
            if (_progressBar.IsVisible) _progressBar.HideProgress();
        }

        private void BindInterfaces()
        {
            _nameSource = GetComponent<INameSource>();
            _subTitleSource = GetComponent<ISubTitleSource>();
            _colorProvider = GetComponent<INameColorProvider>();
            _deathNotifiable = GetComponent<IDeathNotifiable>();
        }

        /// <summary>
        /// The presenter is added only when an info text is assigned and the name source implements
        /// IChatSpeakerSource; the trade source passed along is null when the name source does not
        /// implement ITradeOverheadSource.
        /// </summary>
        private void CreateChatPresenter()
        {
            if (infoText == null
                || _nameSource is not IChatSpeakerSource speakerSource
               )
            {
                return;
            }

            gameObject.AddComponent<ChatOverheadPresenter>
                    ()
                .Initialize(infoText, speakerSource, _nameSource as ITradeOverheadSource);
        }

        /// <summary>
        /// The subtitle is rewritten on every attempt, but the name only counts as applied once it
        /// is non-empty, so a name that arrives late is still picked up.
        /// </summary>
        private void TryApplyStaticData()
        {
            if (_nameApplied || _nameSource == null || text == null) return;

            string name = _nameSource.GetName();
            if (_subTitleSource != null)
                subTitleText.text = _subTitleSource.GetSubTitle();

            if (string.IsNullOrEmpty(name)) return;

            text.SetText(name);
            _nameApplied = true;
            _forceNameMeshUpdate = true;
        }

        private void ForceNameMeshUpdateIfNeeded()
        {
            if (!_forceNameMeshUpdate || text == null) return;
            text.ForceMeshUpdate(false, true);
            _forceNameMeshUpdate = false;
        }

        private void UpdateVisuals()
        {
            float alpha = ResolveDistanceAlpha();

            ApplyAlphaIfChanged(text, alpha);
            ApplyAlphaIfChanged(subTitleText, alpha);
            ApplyAlphaIfChanged(infoText, alpha);
            infoBackground?.SetAlpha(alpha);

            ApplyDynamicData(alpha);
            if (_progressBar != null) _progressBar.SetAlpha(alpha);
        }

        /// <summary>
        /// The provider's color keeps its RGB, but its alpha byte is replaced by the fade alpha;
        /// for example, alpha 0.5 gives round(127.5) = 128. The text color is written only when the
        /// resulting Color32 differs from the last one written.
        /// </summary>
        private void ApplyDynamicData(float alpha)
        {
            if (_colorProvider == null || text == null) return;
            Color32 color = _colorProvider.GetColor(alpha);
            color.a = (byte)Mathf.RoundToInt(Mathf.Clamp01(alpha) * 255f);
            if (_hasNameColor && _currentNameColor.Equals(color)) return;
            text.color = color;
            _currentNameColor = color;
            _hasNameColor = true;
        }

        /// <summary>
        /// Guarded so repeated death events do not start more fade sequences; the tween fades the
        /// name, subtitle and info texts to zero over one second together.
        /// </summary>
        private void OnDeath()
        {
            if (_isDead) return;
            _isDead = true;
            if (_progressBar != null) _progressBar.HideProgress();

            _ = DOTween.Sequence()
                .Append(text.DOFade(0f, 1))
                .Join(subTitleText.DOFade(0f, 1))
                .Join(infoText.DOFade(0f, 1));
        }

        // ---------------------------------------------------------------
        // Distance fade
        // ---------------------------------------------------------------
        private float ResolveDistanceAlpha()
        {
            // With no GameManager the label stays fully opaque.
            if (GameManager.I == null) return 1f;
            Transform cameraTransform = GameManager.I.transform;
            if (cameraTransform == null) return 1f;

            Vector3 delta = cameraTransform.position - transform.position;
            float distanceSqr = delta.sqrMagnitude;

            if (distanceSqr >= _fadeEndDistanceSqr) return 0f;
            if (distanceSqr <= _fadeStartDistanceSqr) return 1f;

            // Linear fade between the two distances: with start 5 and end 8, a squared distance of
            // 42.25 lies between 25 and 64, so the distance is 6.5 and alpha = 1 - 1.5 / 3 = 0.5.
            float distance = Mathf.Sqrt(distanceSqr);
            return 1f - (distance - fadeStartDistance) /
                Mathf.Max(AlphaEpsilon, fadeEndDistance - fadeStartDistance);
        }

        /// <summary>
        /// Clamps the start to be non-negative and keeps the end at least 0.01 beyond it; for
        /// example, start 5 and end 3 become end 5.01. It then refreshes the squared caches,
        /// including after Inspector edits through OnValidate.
        /// </summary>
        private void CacheFadeDistances()
        {
            fadeStartDistance = Mathf.Max(0f, fadeStartDistance);
            fadeEndDistance = Mathf.Max(fadeStartDistance + AlphaEpsilon, fadeEndDistance);
            _fadeStartDistanceSqr = fadeStartDistance * fadeStartDistance;
            _fadeEndDistanceSqr = fadeEndDistance * fadeEndDistance;
        }

        /// <summary>
        /// A null text is skipped. A change of 0.01 or less leaves the color unassigned, so static
        /// labels are not rewritten on each pass.
        /// </summary>
        private static void ApplyAlphaIfChanged(TMP_Text t, float alpha)
        {
            if (t == null) return;
            Color c = t.color;
            if (Mathf.Abs(c.a - alpha) <= AlphaEpsilon) return;
            c.a = alpha;
            t.color = c;
        }

        private void AdjustScaleRelativeToParent()
        {
        }
    }
}
