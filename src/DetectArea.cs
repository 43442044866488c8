/*
 * Lets a wild enemy take a player inside this trigger as its aggro target, checking at once on
 * entry and then at most every 0.25 seconds while the player stays. A player found with no status
 * or zero hp is skipped until its collider exits. The target is given to the enemy's identity when
 * one exists, otherwise to the controller.
 */
using UnityEngine;

/// <summary>
/// 몬스터의 플레이어 감지 범위 컨트롤러
/// </summary>
public class DetectArea : MonoBehaviour
{
    private const float AggroRetryInterval = 0.25f;

    [SerializeField]
    private EnemyController controller;
    
    public bool drawGizmos;

    private float _nextAggroAttemptAt;
    private Server.HeroIdentity _ignoredAggroTargetUntilExit;

    private void OnTriggerEnter(Collider other)
    {
        TryAcquireTarget(other);
    }

    private void OnTriggerStay(Collider other)
    {
        if (Time.time < _nextAggroAttemptAt)
        {
            return;
        }

        // One timer serves all colliders, so with several players inside, only one stay call per
        // interval reaches the check.
        _nextAggroAttemptAt = Time.time + AggroRetryInterval;
        TryAcquireTarget(other);
    }

    private void TryAcquireTarget(Collider other)
    {
        if (controller == null ||
            !controller.CanAcquireAggro ||
            controller.nature != Enemy.EnemyHelper.EnemyNature.Wild ||
            controller.chaseTarget ||
            other == null ||
            !other.CompareTag("Player"))
        {
            return;
        }

        Server.HeroIdentity heroIdentity = other.GetComponentInParent<Server.HeroIdentity>();
        if (heroIdentity == null)
        {
            return;
        }

        // Only the last skipped hero is remembered; skipping another replaces it.
        if (heroIdentity == _ignoredAggroTargetUntilExit)
        {
            return;
        }

        PlayerStatus playerStatus = heroIdentity.PlayerStatus;
        if (playerStatus == null || playerStatus.statusCal == null || playerStatus.statusCal.hp <= 0)
        {
            _ignoredAggroTargetUntilExit = heroIdentity;
            return;
        }

        Server.EnemyIdentity enemyIdentity = controller.EnemyIdentity;
        if (enemyIdentity != null)
        {
            enemyIdentity.SetAggroTarget(heroIdentity);
            return;
        }

        controller.AcquireAggroTarget(other.gameObject);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == null || !other.CompareTag("Player"))
        {
            return;
        }

        // Entering again after this exit lets the hero be checked afresh.
        if (other.GetComponentInParent<Server.HeroIdentity>() == _ignoredAggroTargetUntilExit)
        {
            _ignoredAggroTargetUntilExit = null;
        }
    }
    /// <summary>
    /// 기즈모를 그려주는 메서드
    /// </summary>
    private void OnDrawGizmos()
    {
        if(drawGizmos == false)
            return;
        
        Gizmos.color = new Color(1f, 0f, 0f, 0.3f); // 반투명 빨간색
        Gizmos.DrawSphere(transform.position, GetComponent<SphereCollider>().radius);
    }
}
