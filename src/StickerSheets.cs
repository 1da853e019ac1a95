/*
 * Lists the sticker sheet of each room that the room display reports as unlocked, in the order the
 * rooms collection enumerates them. A room with no sheet adds null.
 */
using System;
using System.Collections.Generic;
using KindWords;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class StickerSheets : ModuleBase
{
    public StickerSheet[] prefabs;

    public override void Awake()
    {
        base.Awake();
    }

    public List<StickerSheet> GetUnlockedPrefabs()
    {
        var output = new List<StickerSheet>();
       
        foreach (var kvp in gm.roomDisplay.rooms)
        {
            if (gm.roomDisplay.IsUnlocked(kvp.Value))
            {
                output.Add(kvp.Value.stickerSheet);
            }
        }

        return output;
    }

}
