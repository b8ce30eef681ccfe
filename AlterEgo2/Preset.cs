using SpriteEngine;

namespace AlterEgo2
{
    // An object kind as the level editor offers it (Level.AddObject)
    public class Preset
    {
        public Sprite sprite;
        public GameObject.GameObjectKind kind;
        public int depth;
        public int tileSet;

        /// <summary>
        /// Values are stored as given, with no range check on depth or tileSet.
        /// </summary>
        public Preset(Sprite sprite, GameObject.GameObjectKind kind, int depth, int tileSet)
        {
            this.sprite = sprite;
            this.kind = kind;
            this.depth = depth;
            this.tileSet = tileSet;
        }
    }
}
