// Stands in for the room prefabs under Resources/Rooms and their sticker sheets, built from the stickers file.
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using KindWords;
using UnityEngine;
using UnityEngine.UI;
using static Builder;

/// <summary>
/// Builds the room and sticker-sheet templates in code and registers them as prefabs for the game
/// to load by path.
/// </summary>
public static class Rooms
{
    /// <summary>
    /// Sheets stays empty until Register runs, and Register then leaves it as it is.
    /// </summary>
    public static StickerSheet[] Sheets = new StickerSheet[0];

    // One room per roomID of Stickers/stickers.json: a RoomObject per sticker (its model with the click animation, and
    // beside the model its camera, which stays on when the model is hidden),
    // the kid, the deer, the stereo, and a sticker sheet whose stickers point at the room's objects.
    public static void Register()
    {
        // A second call returns at once, so templates are never registered twice.
        if (Sheets.Length > 0) return;
        var index = JsonUtility.FromJson<StickerIndex.Stickers>(Resources.Load<TextAsset>("Stickers/stickers").text);
        var sheets = new List<StickerSheet>();
        // GroupBy keeps the order in which room IDs first appear, so the first room gets the first
        // background color.
        foreach (var stickers in index.stickers.GroupBy(s => s.roomID))
        {
            // The sheet's name is the last path segment of the first sticker's spriteSheet. That
            // name gives the room, its template paths and its stickers their names.
            string sheetName = stickers.First().spriteSheet.Split('/').Last();
            var go = new GameObject("Room " + sheetName);
            // Templates stay inactive, so their scripts don't wake until a copy is activated.
            go.SetActive(false);
            var room = go.AddComponent<Room>();
            room.id = stickers.Key;
            room.shortName = sheetName;
            room.blurb = "The " + sheetName.ToLower() + ", where letters get written.";
            room.cameraBackgroundColor = sheets.Count == 0 ? new Color(0.1f, 0.1f, 0.2f, 1f) : new Color(0.1f, 0.2f, 0.1f, 1f);
            room.vignetteColor = new Color(0f, 0f, 0f, 1f);
            Add<Animator>("Kid", go.transform).gameObject.AddComponent<PlayerAnimationStates>();
            room.deer = Add<Animator>("Deer", go.transform);
            // The deer's idle logic is pointed at the deer's own animator.
            room.deer.gameObject.AddComponent<IdleDecider>().thisAnimator = room.deer;
            Obj("Stereo", go.transform).AddComponent<StereoClickListener>();
            room.musicCamera = Add<CinemachineVirtualCamera>("Stereo.cam", go.transform);
            room.followCameraParent = Obj("FollowCamera", go.transform);
            Add<ParticleSystem>("Dust", room.followCameraParent.transform);

            var sheetGo = new GameObject("StickerSheet " + sheetName);
            sheetGo.SetActive(false);
            var sheet = sheetGo.AddComponent<StickerSheet>();
            sheet.canvasGroup = sheetGo.AddComponent<CanvasGroup>();
            sheet.canvasGroup.alpha = 0f;
            // Every sticker in the room takes its sprite from the first sticker's sheet. A
            // spriteName missing from that sheet leaves the sprite null.
            var sprites = Resources.LoadAll<Sprite>(stickers.First().spriteSheet);
            int n = 0;
            foreach (var meta in stickers)
            {
                var obj = Obj(meta.id, go.transform).AddComponent<RoomObject>();
                obj.id = meta.id;
                obj.parent = Obj(meta.id + ".model", obj.transform);
                // Only the first two stickers of each room can be granted to a new user.
                obj.canBeGrantedToNewUser = n++ < 2;
                obj.cam = Add<CinemachineVirtualCamera>(meta.id + ".cam", obj.transform);
                var click = obj.parent.AddComponent<AnimateOnMouseClick>();
                click.thisAnim = obj.parent.AddComponent<Animator>();
                click.scaleObject = true;

                // The sticker button gets no listener here, and its Image from Button serves as
                // the sticker's image.
                var s = Button(sheetName + "." + meta.id, sheetGo.transform, null).gameObject.AddComponent<StickerSheetSticker>();
                s.stickerSheet = sheet;
                // The sticker points at the object inside this room's template.
                s.roomObjectPrefab = obj;
                s.image = s.GetComponent<Image>();
                s.image.sprite = sprites.FirstOrDefault(p => p.name == meta.spriteName);
            }
            room.stickerSheet = sheet;
            // The sheet is registered under StickerSheets/ and the room under Rooms/, each by
            // name.
            EngineHost.RegisterPrefab("StickerSheets/" + sheetName, sheetGo);
            EngineHost.RegisterPrefab("Rooms/" + go.name, go);
            sheets.Add(sheet);
        }
        Sheets = sheets.ToArray();
    }
}
