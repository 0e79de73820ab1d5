// Stand-in for the tk2d sprite collections (tk2dRuntime.TileMap): an atlas's textures and the UVs of its
// sprites, as the island art bundles hand them over.
using System;
using UnityEngine;

namespace tk2dRuntime.TileMap {
    public class tk2dSpriteCollectionData {
        public Texture[] textures;
        public tk2dSpriteDefinition[] spriteDefinitions;
        public tk2dSpriteDefinition GetSpriteDefinition(string name) => Array.Find(spriteDefinitions, definition => definition.name == name);
    }

    public class tk2dSpriteDefinition {
        public enum FlipMode { None, Tk2d, TPackerCW }

        public string name;
        public Vector2[] uvs;
        public FlipMode flipped;
    }
}
