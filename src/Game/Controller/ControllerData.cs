/*
 * Byte-backed combat target kinds (None 0, Enemy 1, Hero 2), plus a controller contract with a
 * settable id, level and name.
 */
namespace Game.Controller
{
    public enum CombatTargetType : byte
    {
        None = 0,
        Enemy = 1,
        Hero = 2
    }

    public interface IController
    {
        public int Id { get; set; }
        public int Level { get; set; }
        public string Name { get; set; }
    }
}
