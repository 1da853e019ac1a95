using KindWords;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Instantiates every room under Resources/Rooms once, keeps them inactive, and activates only the
/// current one.
/// </summary>
[System.Serializable]
public class RoomDisplay : ModuleBase
{

    public Room currentRoom;

    public Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    public Dictionary<string, Room> unlockedRooms = new Dictionary<string, Room>();

    public override void Awake()
    {
        Room[] roomPrefabs = Resources.LoadAll<Room>("Rooms");
        
        // Create new local objects for each room
        foreach (Room r in roomPrefabs)
        {
            // Instantiate a copy of the room
            Room room = GameObject.Instantiate<Room>(r);

            // Search within it for all the content
            room.IndexContent();

            // Disable it by default
            room.gameObject.SetActive(false);
            // Add throws on a duplicate room id, so each room prefab needs a distinct id.
            rooms.Add(room.id, room);
        }

        base.Awake();

    }

    public override void Start()
    {
        base.Start();

        // Get the last room we were in from saves
        if (gm.saves.HasSave())
        {
            // A saved id missing from the build falls back to "default", which must exist or the
            // lookup throws.
            string lastRoomID = gm.saves.Get().roomID;

            // This prevents issues if you remove a room from the build between saves
            if (rooms.ContainsKey(lastRoomID))
                SwapRoom(rooms[lastRoomID]);
            else
                SwapRoom(rooms["default"]);
        }
        else
        {
            // No save was found
            SwapRoom(rooms["default"]);
        
        }
    }

    // Check all post-hoc conditions that may lock or unlock a room
    public bool IsUnlocked(Room room)
    {
            return true;
    }


    /// <summary>
    /// Walks the dictionary in enumeration order and wraps to the first room after the last.
    /// </summary>
    private string GetNextUnlockedRoomID(string currentRoomID)
    {
        bool lookingForNext = false;

        foreach (KeyValuePair<string, Room> pair in rooms)
        {
            // We already found the current room, so select this as candidate
            if (lookingForNext && IsUnlocked(rooms[pair.Key]))
                return pair.Key;

            if (pair.Key == currentRoomID)
                lookingForNext = true;
        }

        // We did not find a room. Go to front.
        return rooms.First().Key;
    }
    /// <summary>
    /// Walks the room index in reverse; the loop only ends when a room after the current one is
    /// found, so an id absent from the index never returns.
    /// </summary>
    private string GetPreviousUnlockedRoomID(string currentRoomID)
    {
        bool lookingForNext = false;

        while (true)
        {

            foreach (KeyValuePair<string, KindWords.RoomIndex.RoomMeta> pair in gm.roomIndex.roomMetas.Reverse())
            {
                // We already found the current room, so select this as candidate
                if (lookingForNext && IsUnlocked(pair.Value.prefab))
                    return pair.Key;

                if (pair.Key == currentRoomID)
                    lookingForNext = true;
            }
        }

    }

    public void SwitchToNextRoom()
    {
        SwapRoom(rooms[GetNextUnlockedRoomID(currentRoom.id)]);
    }
    public void SwitchToPreviousRoom()
    {
        SwapRoom(rooms[GetPreviousUnlockedRoomID(currentRoom.id)]);
    }

    public void SwapRoom(Room newRoom)
    {
        // Hide current room
        if (currentRoom != null)
        {
            // Deactivate the current room
            currentRoom.gameObject.SetActive(false);

            // Destroy any child objects, that should get removed when we swap rooms
            foreach (Transform child in gm.cam.roomContentMount.transform)
            {
                // Objects under the content mount belong to the outgoing room and are cleared so
                // they do not carry over.
                GameObject.Destroy(child.gameObject);
            }

        }

        // Activate next room
        currentRoom = newRoom;
        currentRoom.gameObject.SetActive(true);

        // Adjust the camera's background color
        gm.cam.unityCam.backgroundColor = currentRoom.cameraBackgroundColor;
        // Background and vignette colours come from the room so each room sets its own mood.
        gm.settings.graphics.vignetteLayer.color.value = currentRoom.vignetteColor;


        // Check for and instantiate special camera meshes
        if (currentRoom.followCameraParent != null)
        {
            GameObject followCameraCopy = GameObject.Instantiate(currentRoom.followCameraParent);
            followCameraCopy.transform.SetParent(gm.cam.roomContentMount.transform);
            followCameraCopy.transform.localPosition = Vector3.zero;
            followCameraCopy.transform.localRotation = Quaternion.identity;
            // The template is turned off and only the mounted copy stays active, so the follow
            // object appears once.
            currentRoom.followCameraParent.SetActive(false);
            followCameraCopy.SetActive(true);
        }

        // Determine what content to show
        List<string> stickersToShow = new List<string>();

        // Iterate through all pretty stickers
        if (gm.mailman.userStatus.isAuthenticated)
        {
            foreach (string s in gm.mailman.userStatus.stickers)
            {
                if (gm.saves.Get().displayedRoomObjects.Contains(s))
                    stickersToShow.Add(s);
            }
        }

        UpdateObjectVisibility(stickersToShow);

    }

    /// <summary>
    /// When not authenticated the current room's visibility is left unchanged.
    /// </summary>
    public override void OnLogin()
    {
        // Decorations are only updated when we login, since they are static data
        List<string> stickersToShow = new List<string>();

        // Iterate through all pretty stickers
        if (gm.mailman.userStatus.isAuthenticated)
        {
            foreach (string s in gm.mailman.userStatus.stickers)
            {
                if (gm.saves.Get().displayedRoomObjects.Contains(s))
                    stickersToShow.Add(s);
            }

            UpdateObjectVisibility(stickersToShow);
        }
    }

    public void UpdateObjectVisibility(List<string> stickers)
    {
        // Hide all objects
        currentRoom.HideAll();

        // Show the stickers we want
        foreach (string s in stickers)
        {
            currentRoom.ShowObject(s);
        }
    }

}
