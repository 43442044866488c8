/*
 * Wraps a GameObject chosen as a target: the constructor collects components from it or its
 * parents once, classifies it as Enemy, Hero or None, and later calls read only those cached
 * references. Distance helpers come in two styles, flat center distance minus both radii, and
 * body-edge distance that also counts height; both return float.MaxValue for a missing target so
 * range checks fail. Get/set methods and PurrEquals let PurrNet read, write and compare every
 * cached property.
 */
using Game.Combat;
using PurrNet;
using Server;
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using PurrNet.Packing;
namespace Game.Controller
{
    /// <summary>
    /// 타겟 정보를 래핑하는 클래스
    /// </summary>
    public class Target : IPurrEquatable<Target>
    {
        public GameObject TargetObject { get; private set; }
        public CharacterController Controller { get; private set; }
        public EnemyIdentity EnemyIdentity { get; private set; }             // 에너미 레거시 컴포넌트
        public EnemyController EnemyController { get; private set; }         // 에너미 레거시 컴포넌트
        public HeroIdentity HeroIdentity { get; private set; }
        public PlayerStatus PlayerStatus { get; private set; }
        public Player.Controller.HeroController.HeroController HeroController { get; private set; }
        /// <summary>
        /// Stays None when neither enemy nor hero components were found.
        /// </summary>
        public CombatTargetType CombatType { get; private set; }

        public bool IsCombatTarget => CombatType != CombatTargetType.None;
        /// <summary>
        /// Unity's implicit bool, so this turns false once the object is destroyed, even though the
        /// cached references remain.
        /// </summary>
        public bool IsValid => TargetObject;
        
        public Vector3 TargetPosition { 
            get {
                // Returns zero for a missing target, which cannot be told apart from a target at
                // the world origin.
                if (!TargetObject) {
                    return Vector3.zero;
                }
                return TargetObject.transform.position;
            }
        }

        /// <summary>
        /// 타겟 정보 생성하기(에너미, 영웅)
        /// </summary>
        /// <param name="target">대상 게임오브젝트</param>
        public Target(GameObject target)
        {
            // Stored even when null so IsValid reports false.
            TargetObject = target;
            if (!target)
            {
                return;
            }
            
            // GetComponentInParent also searches ancestors, so a child collider resolves to the
            // components on its character root.
            Controller = target.GetComponentInParent<CharacterController>();
            EnemyIdentity = target.GetComponentInParent<EnemyIdentity>();
            EnemyController = target.GetComponentInParent<EnemyController>();

            HeroIdentity = target.GetComponentInParent<HeroIdentity>();
            PlayerStatus = target.GetComponentInParent<PlayerStatus>();
            HeroController = target.GetComponentInParent<Player.Controller.HeroController.HeroController>();

            // An enemy identity takes priority; any one of the three hero components is enough for
            // Hero.
            if (EnemyIdentity != null)
            {
                CombatType = CombatTargetType.Enemy;
            }
            else if (HeroIdentity != null || PlayerStatus != null || HeroController != null)
            {
                CombatType = CombatTargetType.Hero;
            }

            _ = (bool)Controller;
        }

        /// <summary>
        /// 높이 무시 평면 상의 타겟 위치
        /// </summary>
        /// <returns></returns>
        public Vector3 GetFlatPosition()
        {
            if (!TargetObject)
            {
                return Vector3.zero;
            }
            var position = TargetObject.transform.position;
            // Height is set to 0 so distances between these points ignore vertical separation.
            return new Vector3(position.x, 0f, position.z);
        }

        /// <summary>
        /// 타겟의 반경 계산
        /// </summary>
        /// <returns>Controller 존재 여부 및 scale 적용</returns>
        public float GetRadius()
        {
            if (Controller == null)
            {
                return 0f;
            }
            
            // The larger of the x and z world scales is used and y is ignored; radius 0.5 with
            // scale (2, 1, 3) gives 1.5.
            return Controller.radius * Mathf.Max(Controller.transform.lossyScale.x, Controller.transform.lossyScale.z);
        }

        /// <summary>
        /// 기준 좌표와 반경을 body edge 기준으로 사용하는 전투 거리 계산.
        /// 에너미 3D 본체 경로와 추적 경로가 같은 공식을 쓰게 한다.
        /// </summary>
        public float GetCombatDistanceFrom(Vector3 origin, float originRadius)
        {
            if (!IsValid)
            {
                // An invalid target reports float.MaxValue so callers' range checks fail.
                return float.MaxValue;
            }

            // The height reference is the enemy identity transform, else the hero identity
            // transform, else the target object itself.
            Transform root = EnemyIdentity ? EnemyIdentity.transform
                : (HeroIdentity ? HeroIdentity.transform : TargetObject.transform);
            return GetCombatDistanceFrom(root, Controller, origin, originRadius);
        }

        public static float GetBodyRadius(CharacterController body)
        {
            // Same scaled radius as GetRadius, usable for any controller; null gives 0.
            return body != null
                ? body.radius * Mathf.Max(body.transform.lossyScale.x, body.transform.lossyScale.z)
                : 0f;
        }

        /// <summary>
        /// Body-edge distance: horizontal gap between the body center and origin after subtracting
        /// both radii, combined with the height difference. Example: origin (0,0,0) radius 0.5,
        /// body center (3,1,4) radius 1, root y 2: gap 5 − 1 − 0.5 = 3.5, result √(3.5² + 2²) ≈
        /// 4.03.
        /// </summary>
        public static float GetCombatDistanceFrom(
            Transform root,
            CharacterController body,
            Vector3 origin,
            float originRadius)
        {
            if (root == null)
            {
                return float.MaxValue;
            }

            Vector3 rootPosition = root.position;
            // TransformPoint turns the controller's local center offset into a world position;
            // with no controller the root position is used.
            Vector3 bodyCenter = body != null ? body.transform.TransformPoint(body.center) : rootPosition;
            Vector3 horizontalDelta = bodyCenter - origin;
            float horizontalDistance = Mathf.Sqrt(
                horizontalDelta.x * horizontalDelta.x + horizontalDelta.z * horizontalDelta.z);
            // Overlapping bodies give a gap of 0, leaving only the height difference; a negative
            // origin radius counts as 0.
            float horizontalGap = Mathf.Max(0f, horizontalDistance - GetBodyRadius(body) - Mathf.Max(0f, originRadius));
            // Height is measured from the root, not the body center, so the center's own vertical
            // offset does not add distance.
            float verticalDelta = rootPosition.y - origin.y;
            return Mathf.Sqrt(horizontalGap * horizontalGap + verticalDelta * verticalDelta);
        }
        
        /// <summary>
        /// 다른 타겟과의 거리 계산
        /// </summary>
        /// <param name="other">다른 타겟</param>
        /// <returns></returns>
        public float GetDistanceTo(Target other)
        {
            if (other == null || other.TargetObject == null)
            {
                // Unity's overloaded == also catches a destroyed other object.
                return float.MaxValue;
            }

            // 2D 거리 계산 (Y축 제외)
            var distance = Vector3.Distance(GetFlatPosition(), other.GetFlatPosition());
            
            // 자의 반경과 상대의 반경을 반영
            var radius = GetRadius() + other.GetRadius();
            // Example: flat distance 5 with radii 1 and 0.5 gives 3.5; overlapping circles would
            // go negative and are returned as 0.
            var adjustedDistance = distance - radius;

            // 음수 방지
            return Mathf.Max(0f, adjustedDistance);
        }

        /// <summary>
        /// 거리 내에 타겟 유무
        /// </summary>
        /// <param name="other">다른 타겟</param>
        /// <param name="distanceThreshold">거리</param>
        /// <returns></returns>
        public bool IsInRange(Target other, float distanceThreshold)
        {
            // The threshold is inclusive; float.MaxValue from a missing target fails for any
            // smaller threshold.
            return GetDistanceTo(other) <= distanceThreshold;
        }
        
        // === PURRNET GENERATED ===
        public global::UnityEngine.GameObject Purrnet_Get__TargetObject_k__BackingField() { return TargetObject; }
        /// <summary>
        /// Each cached property has a Purrnet_Get and Purrnet_Set pair that reads or writes it
        /// directly, so outside code can fill a Target without running the constructor's component
        /// lookup.
        /// </summary>
        public global::UnityEngine.CharacterController Purrnet_Get__Controller_k__BackingField() { return Controller; }
        public global::Server.EnemyIdentity Purrnet_Get__EnemyIdentity_k__BackingField() { return EnemyIdentity; }
        public EnemyController Purrnet_Get__EnemyController_k__BackingField() { return EnemyController; }
        public global::Server.HeroIdentity Purrnet_Get__HeroIdentity_k__BackingField() { return HeroIdentity; }
        public PlayerStatus Purrnet_Get__PlayerStatus_k__BackingField() { return PlayerStatus; }
        public Player.Controller.HeroController.HeroController Purrnet_Get__HeroController_k__BackingField() { return HeroController; }
        public CombatTargetType Purrnet_Get__CombatType_k__BackingField() { return CombatType; }
        public void Purrnet_Set__TargetObject_k__BackingField(global::UnityEngine.GameObject value) { TargetObject = value; }
        public void Purrnet_Set__Controller_k__BackingField(global::UnityEngine.CharacterController value) { Controller = value; }
        public void Purrnet_Set__EnemyIdentity_k__BackingField(global::Server.EnemyIdentity value) { EnemyIdentity = value; }
        public void Purrnet_Set__EnemyController_k__BackingField(EnemyController value) { EnemyController = value; }
        public void Purrnet_Set__HeroIdentity_k__BackingField(global::Server.HeroIdentity value) { HeroIdentity = value; }
        public void Purrnet_Set__PlayerStatus_k__BackingField(PlayerStatus value) { PlayerStatus = value; }
        public void Purrnet_Set__HeroController_k__BackingField(Player.Controller.HeroController.HeroController value) { HeroController = value; }
        public void Purrnet_Set__CombatType_k__BackingField(CombatTargetType value) { CombatType = value; }

        /// <summary>
        /// Equal only when all eight properties match under PurrEquality; two targets made from
        /// different child objects of the same character differ because TargetObject differs.
        /// </summary>
        public bool PurrEquals(global::Game.Controller.Target other) =>
            global::PurrNet.Packing.PurrEquality<global::UnityEngine.GameObject>.Equals(other.TargetObject, TargetObject) &&
            global::PurrNet.Packing.PurrEquality<global::UnityEngine.CharacterController>.Equals(other.Controller, Controller) &&
            global::PurrNet.Packing.PurrEquality<global::Server.EnemyIdentity>.Equals(other.EnemyIdentity, EnemyIdentity) &&
            global::PurrNet.Packing.PurrEquality<EnemyController>.Equals(other.EnemyController, EnemyController) &&
            global::PurrNet.Packing.PurrEquality<global::Server.HeroIdentity>.Equals(other.HeroIdentity, HeroIdentity) &&
            global::PurrNet.Packing.PurrEquality<PlayerStatus>.Equals(other.PlayerStatus, PlayerStatus) &&
            global::PurrNet.Packing.PurrEquality<Player.Controller.HeroController.HeroController>.Equals(other.HeroController, HeroController) &&
            global::PurrNet.Packing.PurrEquality<CombatTargetType>.Equals(other.CombatType, CombatType);
        // === END PURRNET GENERATED ===
    }
}
