/*
 * Shows the client's party as up to seven pooled PartyMemberView rows. Awake creates and hides the
 * pool before the first snapshot is applied. OnEnable subscribes to PartyService and HeroIdentity
 * events and reapplies the current snapshot, so a re-enabled panel catches up. ApplySnapshot binds
 * members to rows in order and skips the local player, while vitals and presentation changes
 * refresh only the matching row. Assist results are applied to the local hero's target or reported
 * in the system chat.
 */
using System.Collections.Generic;
using Server;
using Server.Party;
using UnityEngine;
using UnityEngine.UI;
using UI.Message;
using PurrNet;

namespace UI.Party
{
    public sealed class PartyPanel : MonoBehaviour
    {
        /// <summary>
        /// This caps the number of rows, so members beyond this count, after the local player is
        /// skipped, are not shown.
        /// </summary>
        private const int MAX_VISIBLE_MEMBERS = 7;

        [SerializeField] private GameObject _membersRoot;
        [SerializeField] private PartyMemberView _memberPrefab;

        private readonly List<PartyMemberView> _memberViews = new List<PartyMemberView>(MAX_VISIBLE_MEMBERS);

        private void Awake()
        {
            for (int i = 0; i < MAX_VISIBLE_MEMBERS; i++)
            {
                var member = Instantiate(_memberPrefab, _membersRoot.transform);
                member.Release();
                _memberViews.Add(member);
            }

            // Unity runs Awake before the first OnEnable, so the snapshot is applied here and then
            // again immediately in OnEnable.
            ApplySnapshot(PartyService.ClientSnapshot);
        }

        private void OnEnable()
        {
            PartyService.OnPartySnapshotChanged += ApplySnapshot;
            PartyService.OnPartyMemberVitalsChanged += RefreshMember;
            PartyService.OnAssistResolved += ApplyAssistTarget;
            HeroIdentity.ClientPresentationChanged += RefreshMember;
            ApplySnapshot(PartyService.ClientSnapshot);
        }

        private void OnDisable()
        {
            PartyService.OnPartySnapshotChanged -= ApplySnapshot;
            PartyService.OnPartyMemberVitalsChanged -= RefreshMember;
            PartyService.OnAssistResolved -= ApplyAssistTarget;
            HeroIdentity.ClientPresentationChanged -= RefreshMember;
        }

        private void ApplySnapshot(PartyClientSnapshot snapshot)
        {
            var members = snapshot.Members;
            // Outside a client session, local stays at its default value and no member is skipped.
            var local = NetworkManager.main != null && NetworkManager.main.isClient
                ? NetworkManager.main.localPlayer
                : default;

            int visibleCount = 0;
            // A PartyId of 0 or a null member list binds nothing, so every row is released and the
            // root is hidden.
            if (snapshot.PartyId != 0 && members != null)
            {
                // For example, members [A, local, B] bind A to row 0 and B to row 1, each with its
                // leader flag, and rows 2 to 6 are then released.
                for (int i = 0; i < members.Length && visibleCount < _memberViews.Count; i++)
                {
                    var member = members[i];
                    if (NetworkManager.main != null && NetworkManager.main.isClient && member == local)
                    {
                        continue;
                    }

                    _memberViews[visibleCount].Bind(member, member == snapshot.Leader);
                    visibleCount++;
                }
            }

            _membersRoot.SetActive(visibleCount > 0);
            for (int i = visibleCount; i < _memberViews.Count; i++)
                _memberViews[i].Release();

            // After the rows are rebound, the local hero re-evaluates its party assist target, but
            // only while PartyId is non-zero.
            if (snapshot.PartyId != 0 && PlayerIdentity<HeroIdentity>.TryGetLocal(out var localHero) && localHero)
                localHero.HeroController?.RefreshPartyAssistTarget();
        }

        private static void ApplyAssistTarget(PartyAssistResult result, PartyAssistTargetType type,
            EnemyIdentity enemy, HeroIdentity hero)
        {
            // A Success result whose target the hero cannot apply also falls through and shows the
            // default no-target message.
            if (result == PartyAssistResult.Success &&
                PlayerIdentity<HeroIdentity>.TryGetLocal(out var localHero) && localHero &&
                localHero.HeroController != null &&
                localHero.HeroController.TryApplyPartyAssistTarget(type, enemy, hero))
            {
                return;
            }

            GLog.I?.AddMessages(GLogMessageType.System, ResolveAssistFailure(result), Color.yellow);
        }

        private static string ResolveAssistFailure(PartyAssistResult result) => result switch
        {
            PartyAssistResult.NotInSameParty => "Assist недоступен: игрок больше не состоит в вашей группе.",
            PartyAssistResult.MemberUnavailable => "Assist недоступен: участник группы вышел из игры.",
            PartyAssistResult.RateLimited => "Assist недоступен: слишком много запросов.",
            _ => "У участника группы нет доступной цели."
        };

        private void RefreshMember(PlayerID member)
        {
            for (int i = 0; i < _memberViews.Count; i++)
            {
                var view = _memberViews[i];
                // Only active rows are matched, and the search stops at the first match.
                if (view.gameObject.activeSelf && view.Member.Equals(member))
                {
                    view.Refresh();
                    return;
                }
            }
        }
    }
}
