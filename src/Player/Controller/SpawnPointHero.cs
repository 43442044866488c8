/*
 * Selects a hero prefab by using the class type as an index into HeroObject, optionally swapping
 * it through the injected WorldContent. It then instantiates the prefab at a position with the
 * prefab's local scale. Init does this for the saved current hero, copies its id, name and class
 * onto the instance, and links the minimap and main cameras to it.
 */
using System.Collections.Generic;
using Client.VContainer;
using Game.Content;
using Game.Slot.Enum;
using PurrNet;
using SaveData.DataStorage;
using Server;
using UnityEngine;
using Object = UnityEngine.Object;
using VContainer;
using Player.Camera;

namespace Player.Controller {
    public class SpawnPointHero : MonoHelper {
        private HeroController.HeroController _hero;

        [Inject]
        public HeroProgress HeroProgress { get; set; }

        [Inject]
        private WorldContent Content { get; set; }

        /// <summary>
        /// Tao ra nhan vat.
        /// </summary>
        public void Init(Vector3 position) {
            // Without a current hero nothing is spawned.
            Hero currentHero = HeroProgress.GetCurrent();
            if (currentHero == null) {
                return;
            }
            // _hero briefly holds the prefab and is replaced by the instance a few lines below.
            if (!TryGetHeroPrefab(currentHero.classType, out _hero)) {
                return;
            }
            if (!_hero) {
                return;
            }

            _hero = CreateHeroInstanceFromPrefab(_hero, position);
            _hero.Id = currentHero.id;
            _hero.Name = currentHero.name;
            _hero.classType = currentHero.classType;
            MinimapCamera.SetHeroLink(_hero.gameObject);
            WowCamera.SetHeroLink(_hero.gameObject);
        }


        public bool TryGetHeroPrefab(ClassType classType, out HeroController.HeroController heroPrefab) {
            // The enum value is the list index, so a class with value 2 selects HeroObject[2].
            // Negative or too-large values return false.
            int index = (int)classType;
            if (index < 0 || index >= HeroObject.Count) {
                heroPrefab = null;
                return false;
            }

            HeroController.HeroController preparedPrefab = HeroObject[index];
            // Falls back to the listed prefab when Content is missing or resolves to null.
            heroPrefab = Content?.ResolveHero(preparedPrefab) ?? preparedPrefab;
            return heroPrefab != null;
        }

        public List<HeroController.HeroController> HeroObject;
        /// <summary>
        /// Unlike Init, this only instantiates: it sets no id or name and links no cameras.
        /// </summary>
        public bool TryCreateHeroInstance(ClassType classType, Vector3 position, out HeroController.HeroController hero) {
            if (!TryGetHeroPrefab(classType, out HeroController.HeroController heroPrefab)) {
                hero = null;
                return false;
            }

            hero = CreateHeroInstanceFromPrefab(heroPrefab, position);
            return hero != null;
        }

        public static HeroController.HeroController CreateHeroInstanceFromPrefab(HeroController.HeroController heroPrefab, Vector3 position) {
            // The prefab's local scale is read before instantiating and reapplied, so the instance
            // ends with exactly that scale.
            Vector3 originalLocalScale = heroPrefab.transform.localScale;
            HeroController.HeroController hero = UnityProxy.Instantiate(heroPrefab, position, Quaternion.identity);
            hero.transform.localScale = originalLocalScale;
            return hero;
        }
    }
}
