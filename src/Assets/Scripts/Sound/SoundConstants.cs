/*
 * Holds fixed lookup tables from sound enum values to relative audio file paths. The static
 * constructor fills every table once, before any member of the class is first used. The tables are
 * public static fields, so all code in the assembly reads, and can replace or change, the same
 * shared dictionaries. A key present with an empty string still answers the indexer; only a key
 * missing from its initializer makes the indexer throw KeyNotFoundException.
 */
using System.Collections.Generic;
using Sound;

namespace Assets.Scripts.Sound
{
    static class SoundConstants
    {
        /// <summary>
        /// Ends with a slash, so appending a table value gives a full asset path: MusicPath +
        /// "SFXDrop/DropBottle.mp3" ends in Sounds/SFXDrop/DropBottle.mp3.
        /// </summary>
        public const string MusicPath = @"Assets/Client/Game/Runtime/Resources/Sounds/";
        /// <summary>
        /// The location table holds bare file names, so appending one here, as in
        /// MusicPathLocations + "Canyon.mp3", ends in Sounds/Locations/Canyon.mp3.
        /// </summary>
        public const string MusicPathLocations = @"Assets/Client/Game/Runtime/Resources/Sounds/Locations/";

        /// <summary>
        /// Neither list is assigned by the static constructor, so both hold null until other code
        /// sets them, and reading Count or iterating before that throws NullReferenceException.
        /// </summary>
        public static List<string> ListSoundPathTrackSelect;
        public static List<string> ListSoundPathGemDamage;

        /// <summary>
        /// Each dictionary is keyed by its own enum. Adding an enum member without an initializer
        /// entry gives a key that the indexer rejects and TryGetValue reports as absent.
        /// </summary>
        public static Dictionary<UIAudioClipTypes, string> ListSoundUi;
        public static Dictionary<SFXPlayerDamage, string> ListSoundPlayerDamage;
        public static Dictionary<SFXDamageEnemy, string> ListSoundEnemyDamage;
        public static Dictionary<SFXDamageHands, string> ListSoundPlayerDamageHands;
        public static Dictionary<SFXUsedBottle, string> ListSoundUsedBottle;
        public static Dictionary<SFXDropItem, string> ListSoundDropItem;
        public static Dictionary<SFXAction, string> ListSoundAction;
        public static Dictionary<SFXBackSoundLocation, string> ListSoundBackLocation;
        public static Dictionary<SFXCastSkill, string> ListSoundCast;
        public static Dictionary<SFXPlayerMiss, string> ListSoundMiss;
        public static Dictionary<SFXEnemyMiss, string> ListSoundEnemyMiss;

        /// <summary>
        /// The runtime runs this once, on first access to any static member. If an initializer
        /// throws, for example when a key appears twice, every later access to the class throws
        /// TypeInitializationException.
        /// </summary>
        static SoundConstants()
        {

            // Order does not matter because each call writes different fields. InitMiss fills two
            // tables, so all eleven dictionaries are set when this finishes.
            InitSoundUi();
            InitPlayerDamage();
            InitEnemyDamage();
            InitDamageHands();
            InitUsedBottle();
            InitDropItem();
            InitAction();
            InitBackLocation();
            InitCast();
            InitMiss();
        }


        /// <summary>
        /// Enemy sounds: five numbered generic hits, then a crit key and an idle key for each enemy
        /// kind, with files grouped in subfolders by kind.
        /// </summary>
        static void InitEnemyDamage()
        {
            // Several idle keys share one file: most plant idle keys point to
            // Plant/EnemyIdlePlant.mp3, adult raptors to Raptor/EnemyIdleRaptor.mp3 and young
            // raptors to Raptor/EnemyIdleYoungRaptor.mp3. Replacing one of those files therefore
            // changes the sound for every key that names it.
            ListSoundEnemyDamage = new Dictionary<SFXDamageEnemy, string>()
            {
                {SFXDamageEnemy.EnemyHit1, $"SFXEnemyDamage/EnemyHit1.mp3"},
                {SFXDamageEnemy.EnemyHit2, $"SFXEnemyDamage/EnemyHit2.mp3"},
                {SFXDamageEnemy.EnemyHit3, $"SFXEnemyDamage/EnemyHit3.mp3"},
                {SFXDamageEnemy.EnemyHit4, $"SFXEnemyDamage/EnemyHit4.mp3"},
                {SFXDamageEnemy.EnemyHit5, $"SFXEnemyDamage/EnemyHit5.mp3"},
                {SFXDamageEnemy.EnemyIdleBabyWolf, $"SFXEnemyDamage/BabyWolf/EnemyIdleBabyWolf.mp3"},
                {SFXDamageEnemy.EnemyCritBabyWolf, $"SFXEnemyDamage/BabyOrc/EnemyCritBabyWolf.mp3"},
                {SFXDamageEnemy.EnemyIdleBabyOrc, $"SFXEnemyDamage/BabyWolf/EnemyIdleBabyOrc.mp3"},
                {SFXDamageEnemy.EnemyCritBabyOrc, $"SFXEnemyDamage/BabyOrc/EnemyCritBabyOrc.mp3"},
                {SFXDamageEnemy.EnemyCritWeedPlant, $"SFXEnemyDamage/Plant/EnemyCritWeedPlant.mp3"},
                {SFXDamageEnemy.EnemyIdleWeedPlant, $"SFXEnemyDamage/Plant/EnemyIdlePlant.mp3"},
                {SFXDamageEnemy.EnemyCritWeedSprout, $"SFXEnemyDamage/Plant/EnemyCritWeedSprout.mp3"},
                {SFXDamageEnemy.EnemyIdleWeedSprout, $"SFXEnemyDamage/Plant/EnemyIdlePlant.mp3"},
                {SFXDamageEnemy.EnemyCritDangerousPlant, $"SFXEnemyDamage/Plant/EnemyCritDangerousPlant.mp3"},
                {SFXDamageEnemy.EnemyIdleDangerousPlant, $"SFXEnemyDamage/Plant/EnemyCritWeedSprout.mp3"},
                {SFXDamageEnemy.EnemyCritDangerousSprout, $"SFXEnemyDamage/Plant/EnemyCritDangerousSprout.mp3"},
                {SFXDamageEnemy.EnemyIdleDangerousSprout, $"SFXEnemyDamage/Plant/EnemyIdlePlant.mp3"},
                {SFXDamageEnemy.EnemyCritPoisonousPlant, $"SFXEnemyDamage/Plant/EnemyCritPoisonousPlant.mp3"},
                {SFXDamageEnemy.EnemyIdlePoisonousPlant, $"SFXEnemyDamage/Plant/EnemyIdlePlant.mp3"},
                {SFXDamageEnemy.EnemyCritPoisonousSprout, $"SFXEnemyDamage/Plant/EnemyCritPoisonousSprout.mp3"},
                {SFXDamageEnemy.EnemyIdlePoisonousSprout, $"SFXEnemyDamage/Plant/EnemyIdlePlant.mp3"},
                {SFXDamageEnemy.EnemyCritEvilSprout, $"SFXEnemyDamage/Plant/EnemyCritEvilSprout.mp3"},
                {SFXDamageEnemy.EnemyIdleEvilSprout, $"SFXEnemyDamage/Plant/EnemyIdlePlant.mp3"},
                {SFXDamageEnemy.EnemyCritEvilPlant, $"SFXEnemyDamage/Plant/EnemyCritEvilPlant.mp3"},
                {SFXDamageEnemy.EnemyIdleEvilPlant, $"SFXEnemyDamage/Plant/EnemyIdlePlant.mp3"},
                {SFXDamageEnemy.EnemyCritEarthenRaptor, $"SFXEnemyDamage/Raptor/EnemyCritEarthenRaptor.mp3"},
                {SFXDamageEnemy.EnemyIdleEarthenRaptor, $"SFXEnemyDamage/Raptor/EnemyIdleRaptor.mp3"},
                {SFXDamageEnemy.EnemyCritMountainRaptor, $"SFXEnemyDamage/Raptor/EnemyCritMountainRaptor.mp3"},
                {SFXDamageEnemy.EnemyIdleMountainRaptor, $"SFXEnemyDamage/Raptor/EnemyIdleRaptor.mp3"},
                {SFXDamageEnemy.EnemyCritForestRaptor, $"SFXEnemyDamage/Raptor/EnemyCritForestRaptor.mp3"},
                {SFXDamageEnemy.EnemyIdleForestRaptor, $"SFXEnemyDamage/Raptor/EnemyIdleRaptor.mp3"},
                {SFXDamageEnemy.EnemyCritYoungEarthenRaptor, $"SFXEnemyDamage/Raptor/EnemyCritYoungEarthenRaptor.mp3"},
                {SFXDamageEnemy.EnemyIdleYoungEarthenRaptor, $"SFXEnemyDamage/Raptor/EnemyIdleYoungRaptor.mp3"},
                {SFXDamageEnemy.EnemyCritYoungMountainRaptor, $"SFXEnemyDamage/Raptor/EnemyCritYoungMountainRaptor.mp3"},
                {SFXDamageEnemy.EnemyIdleYoungMountainRaptor, $"SFXEnemyDamage/Raptor/EnemyIdleYoungRaptor.mp3"},
                {SFXDamageEnemy.EnemyCritYoungForestRaptor, $"SFXEnemyDamage/Raptor/EnemyCritYoungForestRaptor.mp3"},
                {SFXDamageEnemy.EnemyIdleYoungForestRaptor, $"SFXEnemyDamage/Raptor/EnemyIdleYoungRaptor.mp3"},
                {SFXDamageEnemy.EnemyCritRedDragon, $"SFXEnemyDamage/Dragon/EnemyCritRedDragon.mp3"},
                {SFXDamageEnemy.EnemyIdleRedDragon, $"SFXEnemyDamage/Dragon/EnemyIdleRedDragon.mp3"},
                {SFXDamageEnemy.EnemyCritGhost, $"SFXEnemyDamage/Dragon/EnemyCritGhost.mp3"},
                {SFXDamageEnemy.EnemyIdleGhost, $"SFXEnemyDamage/Dragon/EnemyIdleGhost.mp3"},
                {SFXDamageEnemy.EnemyCritGolemBone, $"SFXEnemyDamage/Dragon/EnemyCritGolemBone.mp3"},
                {SFXDamageEnemy.EnemyIdleGolemBone, $"SFXEnemyDamage/Dragon/EnemyIdleGolemBone.mp3"},
                {SFXDamageEnemy.EnemyCritGolemClay, $"SFXEnemyDamage/Dragon/EnemyCritGolemClay.mp3"},
                {SFXDamageEnemy.EnemyIdleGolemClay, $"SFXEnemyDamage/Dragon/EnemyIdleGolemClay.mp3"},
                {SFXDamageEnemy.EnemyCritGolemStone, $"SFXEnemyDamage/Dragon/EnemyCritGolemStone.mp3"},
                {SFXDamageEnemy.EnemyIdleGolemStone, $"SFXEnemyDamage/Dragon/EnemyIdleGolemStone.mp3"},
            };
        }

        static void InitDamageHands()
        {
            // These three files are also the values of MagicianDamage1–3 in ListSoundPlayerDamage,
            // so both tables point to identical audio for those entries.
            ListSoundPlayerDamageHands = new Dictionary<SFXDamageHands, string>()
            {
                {SFXDamageHands.DamageHands1, $"SFXPlayerDamage/DamageHands1.mp3"},
                {SFXDamageHands.DamageHands2, $"SFXPlayerDamage/DamageHands2.mp3"},
                {SFXDamageHands.DamageHands3, $"SFXPlayerDamage/DamageHands3.mp3"},
            };
        }

        /// <summary>
        /// Fills two tables in one call, so the static constructor needs only this single call for
        /// both miss tables.
        /// </summary>
        static void InitMiss()
        {
            // Player misses use SwordMiss1–5 files under SFXPlayerDamage, with the key number
            // matching the file number: AttackMiss3 maps to SwordMiss3.mp3.
            ListSoundMiss = new Dictionary<SFXPlayerMiss, string>()
            {
                {SFXPlayerMiss.AttackMiss1, $"SFXPlayerDamage/SwordMiss1.mp3"},
                {SFXPlayerMiss.AttackMiss2, $"SFXPlayerDamage/SwordMiss2.mp3"},
                {SFXPlayerMiss.AttackMiss3, $"SFXPlayerDamage/SwordMiss3.mp3"},
                {SFXPlayerMiss.AttackMiss4, $"SFXPlayerDamage/SwordMiss4.mp3"},
                {SFXPlayerMiss.AttackMiss5, $"SFXPlayerDamage/SwordMiss5.mp3"},
            };

            // Enemy misses are eight numbered variants stored directly in SFXEnemyDamage rather
            // than in a per-enemy subfolder.
            ListSoundEnemyMiss = new Dictionary<SFXEnemyMiss, string>()
            {
                {SFXEnemyMiss.EnemyMiss1, $"SFXEnemyDamage/EnemyMiss1.mp3"},
                {SFXEnemyMiss.EnemyMiss2, $"SFXEnemyDamage/EnemyMiss2.mp3"},
                {SFXEnemyMiss.EnemyMiss3, $"SFXEnemyDamage/EnemyMiss3.mp3"},
                {SFXEnemyMiss.EnemyMiss4, $"SFXEnemyDamage/EnemyMiss4.mp3"},
                {SFXEnemyMiss.EnemyMiss5, $"SFXEnemyDamage/EnemyMiss5.mp3"},
                {SFXEnemyMiss.EnemyMiss6, $"SFXEnemyDamage/EnemyMiss6.mp3"},
                {SFXEnemyMiss.EnemyMiss7, $"SFXEnemyDamage/EnemyMiss7.mp3"},
                {SFXEnemyMiss.EnemyMiss8, $"SFXEnemyDamage/EnemyMiss8.mp3"},
            };
        }

        static void InitCast()
        {
            // Ten keys per class, each class in its own subfolder, with key and file numbers in
            // step: MagicianCast7 maps to Magician/MagicanSkillCast7.mp3 and SwordmanCast7 to
            // Swordman/SwordmanSkillCast7.mp3.
            ListSoundCast = new Dictionary<SFXCastSkill, string>()
            {
                {SFXCastSkill.MagicianCast1, $"SFXPlayerDamage/Magician/MagicanSkillCast1.mp3"},
                {SFXCastSkill.MagicianCast2, $"SFXPlayerDamage/Magician/MagicanSkillCast2.mp3"},
                {SFXCastSkill.MagicianCast3, $"SFXPlayerDamage/Magician/MagicanSkillCast3.mp3"},
                {SFXCastSkill.MagicianCast4, $"SFXPlayerDamage/Magician/MagicanSkillCast4.mp3"},
                {SFXCastSkill.MagicianCast5, $"SFXPlayerDamage/Magician/MagicanSkillCast5.mp3"},
                {SFXCastSkill.MagicianCast6, $"SFXPlayerDamage/Magician/MagicanSkillCast6.mp3"},
                {SFXCastSkill.MagicianCast7, $"SFXPlayerDamage/Magician/MagicanSkillCast7.mp3"},
                {SFXCastSkill.MagicianCast8, $"SFXPlayerDamage/Magician/MagicanSkillCast8.mp3"},
                {SFXCastSkill.MagicianCast9, $"SFXPlayerDamage/Magician/MagicanSkillCast9.mp3"},
                {SFXCastSkill.MagicianCast10, $"SFXPlayerDamage/Magician/MagicanSkillCast10.mp3"},
                {SFXCastSkill.SwordmanCast1, $"SFXPlayerDamage/Swordman/SwordmanSkillCast1.mp3"},
                {SFXCastSkill.SwordmanCast2, $"SFXPlayerDamage/Swordman/SwordmanSkillCast2.mp3"},
                {SFXCastSkill.SwordmanCast3, $"SFXPlayerDamage/Swordman/SwordmanSkillCast3.mp3"},
                {SFXCastSkill.SwordmanCast4, $"SFXPlayerDamage/Swordman/SwordmanSkillCast4.mp3"},
                {SFXCastSkill.SwordmanCast5, $"SFXPlayerDamage/Swordman/SwordmanSkillCast5.mp3"},
                {SFXCastSkill.SwordmanCast6, $"SFXPlayerDamage/Swordman/SwordmanSkillCast6.mp3"},
                {SFXCastSkill.SwordmanCast7, $"SFXPlayerDamage/Swordman/SwordmanSkillCast7.mp3"},
                {SFXCastSkill.SwordmanCast8, $"SFXPlayerDamage/Swordman/SwordmanSkillCast8.mp3"},
                {SFXCastSkill.SwordmanCast9, $"SFXPlayerDamage/Swordman/SwordmanSkillCast9.mp3"},
                {SFXCastSkill.SwordmanCast10, $"SFXPlayerDamage/Swordman/SwordmanSkillCast10.mp3"},
            };
        }


        static void InitSoundUi()
        {
            // All three keys are present with empty strings, so the indexer returns an empty
            // string for them rather than throwing.
            ListSoundUi = new Dictionary<UIAudioClipTypes, string>()
            {
                {UIAudioClipTypes.EquipItem, $""},
                {UIAudioClipTypes.PickupItem, $""},
                {UIAudioClipTypes.UnEqupItem, $""},
            };
        }

        static void InitPlayerDamage()
        {
            // Magician hits reuse the DamageHands files, swordman hits use SwordHit1–5, and crits
            // use SwordCrit1–5 and StaffCrit1–4. The ten MagicianSkill keys point into the
            // Magician subfolder, while the ten SwordmanSkill keys hold empty strings.
            ListSoundPlayerDamage = new Dictionary<SFXPlayerDamage, string>()
            {
                {SFXPlayerDamage.MagicianDamage1, $"SFXPlayerDamage/DamageHands1.mp3"},
                {SFXPlayerDamage.MagicianDamage2, $"SFXPlayerDamage/DamageHands2.mp3"},
                {SFXPlayerDamage.MagicianDamage3, $"SFXPlayerDamage/DamageHands3.mp3"},
                {SFXPlayerDamage.MagicianSkill1, $"SFXPlayerDamage/Magician/MagicanSkill1.mp3"},
                {SFXPlayerDamage.MagicianSkill2, $"SFXPlayerDamage/Magician/MagicanSkill2.mp3"},
                {SFXPlayerDamage.MagicianSkill3, $"SFXPlayerDamage/Magician/MagicanSkill3.mp3"},
                {SFXPlayerDamage.MagicianSkill4, $"SFXPlayerDamage/Magician/MagicanSkill4.mp3"},
                {SFXPlayerDamage.MagicianSkill5, $"SFXPlayerDamage/Magician/MagicanSkill5.mp3"},
                {SFXPlayerDamage.MagicianSkill6, $"SFXPlayerDamage/Magician/MagicanSkill6.mp3"},
                {SFXPlayerDamage.MagicianSkill7, $"SFXPlayerDamage/Magician/MagicanSkill7.mp3"},
                {SFXPlayerDamage.MagicianSkill8, $"SFXPlayerDamage/Magician/MagicanSkill8.mp3"},
                {SFXPlayerDamage.MagicianSkill9, $"SFXPlayerDamage/Magician/MagicanSkill9.mp3"},
                {SFXPlayerDamage.MagicianSkill10, $"SFXPlayerDamage/Magician/MagicanSkill10.mp3"},
                {SFXPlayerDamage.SwordmanDamage1, $"SFXPlayerDamage/SwordHit1.mp3"},
                {SFXPlayerDamage.SwordmanDamage2, $"SFXPlayerDamage/SwordHit2.mp3"},
                {SFXPlayerDamage.SwordmanDamage3, $"SFXPlayerDamage/SwordHit3.mp3"},
                {SFXPlayerDamage.SwordmanDamage4, $"SFXPlayerDamage/SwordHit4.mp3"},
                {SFXPlayerDamage.SwordmanDamage5, $"SFXPlayerDamage/SwordHit5.mp3"},
                {SFXPlayerDamage.SwordmanSkill1, $""},
                {SFXPlayerDamage.SwordmanSkill2, $""},
                {SFXPlayerDamage.SwordmanSkill3, $""},
                {SFXPlayerDamage.SwordmanSkill4, $""},
                {SFXPlayerDamage.SwordmanSkill5, $""},
                {SFXPlayerDamage.SwordmanSkill6, $""},
                {SFXPlayerDamage.SwordmanSkill7, $""},
                {SFXPlayerDamage.SwordmanSkill8, $""},
                {SFXPlayerDamage.SwordmanSkill9, $""},
                {SFXPlayerDamage.SwordmanSkill10, $""},
                {SFXPlayerDamage.SwordmanDamageCrit1, $"SFXPlayerDamage/SwordCrit1.mp3"},
                {SFXPlayerDamage.SwordmanDamageCrit2, $"SFXPlayerDamage/SwordCrit2.mp3"},
                {SFXPlayerDamage.SwordmanDamageCrit3, $"SFXPlayerDamage/SwordCrit3.mp3"},
                {SFXPlayerDamage.SwordmanDamageCrit4, $"SFXPlayerDamage/SwordCrit4.mp3"},
                {SFXPlayerDamage.SwordmanDamageCrit5, $"SFXPlayerDamage/SwordCrit5.mp3"},
                {SFXPlayerDamage.MagicianDamageCrit1, $"SFXPlayerDamage/StaffCrit1.mp3"},
                {SFXPlayerDamage.MagicianDamageCrit2, $"SFXPlayerDamage/StaffCrit2.mp3"},
                {SFXPlayerDamage.MagicianDamageCrit3, $"SFXPlayerDamage/StaffCrit3.mp3"},
                {SFXPlayerDamage.MagicianDamageCrit4, $"SFXPlayerDamage/StaffCrit4.mp3"},
            };
        }

        static void InitUsedBottle()
        {
            // Every bottle key is present with an empty string, so lookups succeed and return an
            // empty string.
            ListSoundUsedBottle = new Dictionary<SFXUsedBottle, string>()
            {
                {SFXUsedBottle.BottleBig, $""},
                {SFXUsedBottle.BottleMedium, $""},
                {SFXUsedBottle.BottleSmall, $""},
            };
        }

        static void InitDropItem()
        {
            // One to three numbered variants per item kind, all stored directly in SFXDrop.
            ListSoundDropItem = new Dictionary<SFXDropItem, string>()
            {
                {SFXDropItem.DropAccessories1, $"SFXDrop/DropAccessories1.mp3"},
                {SFXDropItem.DropAccessories2, $"SFXDrop/DropAccessories2.mp3"},
                {SFXDropItem.DropAccessories3, $"SFXDrop/DropAccessories3.mp3"},
                {SFXDropItem.DropArmor1, $"SFXDrop/DropArmor1.mp3"},
                {SFXDropItem.DropArmor2, $"SFXDrop/DropArmor2.mp3"},
                {SFXDropItem.DropBottle, $"SFXDrop/DropBottle.mp3"},
                {SFXDropItem.DropItem1, $"SFXDrop/DropItem1.mp3"},
                {SFXDropItem.DropItem2, $"SFXDrop/DropItem2.mp3"},
                {SFXDropItem.DropMoney1, $"SFXDrop/DropMoney1.mp3"},
                {SFXDropItem.DropMoney2, $"SFXDrop/DropMoney2.mp3"},
                {SFXDropItem.DropWeapon1, $"SFXDrop/DropWeapon1.mp3"},
                {SFXDropItem.DropWeapon2, $"SFXDrop/DropWeapon2.mp3"}
            };
        }

        static void InitAction()
        {
            // All seven keys are present with empty strings. SFXAction is a separate enum from
            // UIAudioClipTypes, so the equip and pickup entries here and in ListSoundUi are
            // separate values that must be changed separately.
            ListSoundAction = new Dictionary<SFXAction, string>()
            {
                {SFXAction.EquipItem, $""},
                {SFXAction.DeathPlayer, $""},
                {SFXAction.DropItem, $""},
                {SFXAction.NextDialog, $""},
                {SFXAction.PickUpItem, $""},
                {SFXAction.UnEquipItem, $""},
                {SFXAction.LevelUp, $""},
            };
        }

        static void InitBackLocation()
        {
            // Values are bare file names with no folder. Several locations share one file: SeaPort
            // and Village both give Village.mp3, LakesOfForester and Water give Water.mp3, and
            // RoadToSaePort gives HouseOfForester.mp3.
            ListSoundBackLocation = new Dictionary<SFXBackSoundLocation, string>()
            {
                {SFXBackSoundLocation.TalkingIsland_Village, $"Village.mp3"},
                {SFXBackSoundLocation.TalkingIsland_HouseOfForester, $"HouseOfForester.mp3"},
                {SFXBackSoundLocation.TalkingIsland_FieldOfFear, $"FeildOfFear.mp3"},
                {SFXBackSoundLocation.TalkingIsland_ForgottenGarden, $"ForgottenGarden.mp3"},
                {SFXBackSoundLocation.TalkingIsland_LakesOfForester, $"Water.mp3"},
                {SFXBackSoundLocation.TalkingIsland_RoadToSaePort, $"HouseOfForester.mp3"},
                {SFXBackSoundLocation.TalkingIsland_SandVillage, $"SandVillage.mp3"},
                {SFXBackSoundLocation.TalkingIsland_SeaPort, $"Village.mp3"},
                {SFXBackSoundLocation.TalkingIsland_Water, $"Water.mp3"},
                {SFXBackSoundLocation.TalkingIsland_Volcano, $"Volcano.mp3"},
                {SFXBackSoundLocation.TalkingIsland_Canyon, $"Canyon.mp3"},
                {SFXBackSoundLocation.TalkingIsland_Ocean, $"Ocean.mp3"},
            };
        }
    }
}
