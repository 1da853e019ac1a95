/*
 * Shows or hides a room item by toggling its parent object. IsShowing checks activeInHierarchy, so
 * an inactive ancestor reads as hidden.
 */
using UnityEngine;
using Cinemachine;

public class RoomObject : MonoBehaviour
{
    public string id;
    public GameObject parent;

    public bool canBeGrantedToNewUser;

    public CinemachineVirtualCamera cam;

    public void Show()
    {
        parent.SetActive(true);
    }

    public void Hide()
    {
        parent.SetActive(false);
    }

    public bool IsShowing()
    {
        return parent.activeInHierarchy;
    }
}
