/*
 * Shows one party member as a reusable row. Bind assigns the PlayerID and leader marker, activates
 * the row and calls Refresh, and Release hides the row for reuse. Refresh fills in the name, class
 * icon and HP/MP bars, and it prefers vitals held by PartyService over the hero's local status.
 * The button selects the member as the local hero's target, and a left double-click asks
 * PartyService for an assist on that member.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PurrNet;
using Server;
using Game.Slot.Enum;
using Server.Party;

namespace UI.Party
{
    public sealed class PartyMemberView : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private TMP_Text _memberName;
        [SerializeField] private Slider _hpSlider;
        [SerializeField] private Slider _mpSlider;
        [SerializeField] private Sprite[] _classIcons = new Sprite[5];
        [SerializeField] private Image _classIcon;
        [SerializeField] private GameObject _leaderParty;
        [SerializeField] private Button _setTarget;
        public PlayerID Member { get; private set; }

        private void Awake()
        {
            // The listener is added once here and removed in OnDestroy, so a pooled row keeps a
            // single listener across Bind and Release cycles.
            _setTarget.onClick.AddListener(SelectMemberTarget);
        }

        public void Bind(PlayerID member, bool isLeader)
        {
            Member = member;
            _leaderParty.SetActive(isLeader);
            gameObject.SetActive(true);
            Refresh();
        }

        public void Release()
        {
            // Member is left unchanged here, and PartyPanel.RefreshMember skips inactive rows, so
            // a stale id on a released row is never refreshed.
            _leaderParty.SetActive(false);
            gameObject.SetActive(false);
        }

        private void SelectMemberTarget()
        {
            if (PlayerIdentity<HeroIdentity>.TryGetLocal(out var localHero) && localHero)
                localHero.HeroController?.TrySelectPartyMember(Member);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only a left-button click with a clickCount of 2 or more sends the request, and
            // nothing is sent when PartyService.Current is null.
            if (eventData.button != PointerEventData.InputButton.Left ||
                eventData.clickCount < 2 || PartyService.Current == null)
                return;

            PartyService.Current.RequestAssist(Member);
        }

        public void Refresh()
        {
            bool hasHero = PlayerIdentity<HeroIdentity>.TryGetPlayer(Member, out var hero) && hero;
            if (!hasHero)
            {
                _memberName.text = Member.ToString();
                _classIcon.enabled = false;
            }
            else
            {
                _memberName.text = string.IsNullOrWhiteSpace(hero.PlayerName)
                    ? Member.ToString()
                    : hero.PlayerName;
                // A missing HeroController becomes -1, which ApplyClassIcon treats as out of
                // range, so the icon is hidden.
                ApplyClassIcon((ClassType)(hero.HeroController != null ? (int)hero.HeroController.classType : -1));
            }

            // Vitals from PartyService take priority, and the hero's PlayerStatus is used only as
            // a fallback; with no hero and no vitals, both bars show 0.
            if (PartyService.TryGetClientMemberVitals(Member, out var vitals))
            {
                SetNormalizedValue(_hpSlider, vitals.CurrentHp, vitals.MaximumHp);
                SetNormalizedValue(_mpSlider, vitals.CurrentMp, vitals.MaximumMp);
                return;
            }

            var status = hasHero ? hero.PlayerStatus : null;
            SetNormalizedValue(_hpSlider, status != null ? status.statusCal.hp : 0, status != null ? status.hpMax : 0);
            SetNormalizedValue(_mpSlider, status != null ? status.statusCal.mp : 0, status != null ? status.mpMax : 0);
        }

        private void ApplyClassIcon(ClassType classType)
        {
            int index = (int)classType;
            // For example, index 2 with five sprites shows sprite 2 if it is assigned, while a
            // negative, too-large or unassigned entry disables the Image instead.
            bool hasIcon = index >= 0 && index < _classIcons.Length && _classIcons[index] != null;
            _classIcon.enabled = hasIcon;
            if (hasIcon)
                _classIcon.sprite = _classIcons[index];
        }

        private static void SetNormalizedValue(Slider slider, int current, int maximum)
        {
            // The ratio is clamped to 0..1, so 30/120 gives 0.25 and 150/100 gives 1, and a
            // maximum of 0 or less gives 0; SetValueWithoutNotify keeps onValueChanged from
            // firing.
            slider.SetValueWithoutNotify(maximum > 0 ? Mathf.Clamp01((float)current / maximum) : 0f);
        }

        private void OnDestroy()
        {
            _setTarget.onClick.RemoveListener(SelectMemberTarget);
        }
    }
}
