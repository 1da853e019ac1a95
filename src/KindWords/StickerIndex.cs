/*
 * Loads sticker definitions from the Resources text asset "Stickers/stickers" and indexes them by
 * id. Each sticker's sprite is resolved at load time by name from a sprite sheet, and each sheet
 * is loaded once and cached by its name. IsValid checks an id quietly, while Get logs an error and
 * returns null for an empty or unknown id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KindWords
{
    [Serializable]
    public class StickerIndex : ModuleBase
    {
        [Serializable]
        public class Stickers
        {
            public List<StickerMeta> stickers = new List<StickerMeta>();

            public override string ToString()
            {
                return "[Stickers] count: " + stickers.Count;
            }

        }
        [Serializable]
        public class StickerMeta : ISerializationCallbackReceiver
        {
            public string id;
            public string name;
            public string roomID;
            public string blurb;
            public int minRequiredApiVersion;
            /// <summary>
            /// Filled in Awake from spriteSheet and spriteName.
            /// </summary>
            public Sprite sprite;
            public string spriteSheet;
            public string spriteName;

            public void OnBeforeSerialize()
            {
            }
            public void OnAfterDeserialize()
            {
            }
        }

        public Stickers stickers = new Stickers();
        private Dictionary<string, StickerMeta> all = new Dictionary<string, StickerMeta>();

        public override void Awake()
        {
            string txt = Resources.Load<TextAsset>("Stickers/stickers").text;
            // Replaces the initial empty instance.
            stickers = JsonUtility.FromJson<Stickers>(txt);
            foreach (StickerMeta sticker in this.stickers.stickers)
            {
                // The sprite may be null if the sheet or name is missing; the sticker is indexed
                // anyway.
                sticker.sprite = this.GetSpriteFromSheet(sticker.spriteName, sticker.spriteSheet);
                // A duplicate id makes Dictionary.Add throw.
                this.all.Add(sticker.id, sticker);
            }
            base.Awake();
        }

        public bool IsValid(string id)
        {
            if (id == null || id.Length == 0)
            {
                return false;
            }
            return this.all.ContainsKey(id);
        }

        public StickerMeta Get(string id)
        {
            if (id == null || id.Length == 0)
            {
                Debug.LogError("Tried to look up a null or empty sticker id");
                return null;
            }
            if (this.all.ContainsKey(id))
            {
                return this.all[id];
            }
            else
            {
                Debug.LogError("Sticker id not in index: " + id);
                return null;
            }
        }

        Sprite GetSpriteFromSheet(string spriteName, string sheetName)
        {
            if (!this.sheetCache.ContainsKey(sheetName))
            {
                // A failed sheet is not cached, so every sticker naming it retries the load and
                // logs again.
                Sprite[] sheetSprites = Resources.LoadAll<Sprite>(sheetName);
                if (sheetSprites != null && sheetSprites.Length > 0)
                {
                    this.sheetCache.Add(sheetName, sheetSprites);
                }
                else
                {
                    Debug.LogError("Error loading sprite sheet: " + sheetName);
                    return null;
                }
            }
            if (this.sheetCache.ContainsKey(sheetName))
            {
                // Linear search by name; the first sprite with a matching name wins.
                foreach (Sprite sprite in this.sheetCache[sheetName])
                {
                    if (sprite.name == spriteName)
                    {
                        return sprite;
                    }
                }
                Debug.LogError("Could not find sprite " + spriteName + " in " + sheetName);
            }
            else
            {
                Debug.LogError("No such sheet: " + sheetName);
            }

            return null;
        }

        /// <summary>
        /// Initialized at construction, so it exists before Awake uses it.
        /// </summary>
        private Dictionary<string, Sprite[]> sheetCache = new Dictionary<string, Sprite[]>();
    }
}
