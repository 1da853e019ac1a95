/*
 * Describes one room: its sticker sheet, the kid's animation states found among its children,
 * camera settings and an index of its RoomObject children. Awake finds the kid and logs errors or
 * a warning for missing references, but it does not stop. IndexContent must run before the object
 * methods, which only scan the array it last built. ShowObject and HideObject act on every object
 * that shares an id, while GetObject returns the first match.
 */
using UnityEngine;
using System.Collections.Generic;
using Cinemachine;

/// <summary>
/// Keeps track of multiple different rooms the kid can move between, and their contents
/// </summary>

public class Room : MonoBehaviour
{
    public string id = "default";
    public string shortName;
    public string blurb;

    public KindWords.StickerSheet stickerSheet;

    public Animator deer;

    [HideInInspector]
    public PlayerAnimationStates kid;

    [HideInInspector]
    public RoomObject[] objects;

    public GameObject followCameraParent;

    public Color cameraBackgroundColor;
    public Color vignetteColor;

    public CinemachineVirtualCamera musicCamera;

    void Awake()
    {
        kid = GetComponentInChildren<PlayerAnimationStates>();

        if(stickerSheet == null)
        {
            Debug.LogError("Each room must reference a sticker sheet");
        }

        if (kid == null)
        {
            Debug.LogError("Each room must reference a kid (PlayerAnimationStates)");
        }

        if(followCameraParent == null)
        {
            Debug.LogWarning("This room has not set the follow camera parent");
        }
    }

    public void IndexContent()
    {
        // GetComponentsInChildren skips inactive objects by default. A RoomObject whose own
        // GameObject or an ancestor is inactive at indexing time is left out until IndexContent
        // runs again.
        objects = GetComponentsInChildren<RoomObject>();
    }

    public void HideAll()
    {
        foreach(var obj in objects)
        {
            obj.Hide();
        }
    }

    public RoomObject GetObject(string id)
    {
        foreach(var roomObject in objects)
        {
            if(roomObject.id == id)
            {
                return roomObject;
            }
        }
        return null;
    }

    public void ShowObject(string id)
    {
        foreach (var roomObject in objects)
        {
            if (roomObject.id == id)
            {
                roomObject.Show();
            }
        }
    }

    public void HideObject(string id)
    {
        foreach (var roomObject in objects)
        {
            if (roomObject.id == id)
            {
                roomObject.Hide();
            }
        }
    }

    public List<string> GetGrantableRoomObjectIDs()
    {
        var output = new List<string>();

        foreach (var roomObject in objects)
        {
            if (roomObject.canBeGrantedToNewUser)
            {
                // Ids are added in hierarchy order, and duplicates are kept.
                output.Add(roomObject.id);
            }
        }

        return output;
    }

}
