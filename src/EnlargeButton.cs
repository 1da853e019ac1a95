/*
 * Scales a UI element up by enlargeScale while the pointer is over it and shows the optional
 * textObject. Leaving restores unit scale and hides the text. Releasing keeps the enlarged scale
 * but hides the text. Start caches the RectTransform, so it must run before any pointer event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EnlargeButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
{
    private float enlargeScale = 1.1f;
    public GameObject textObject = null;
    RectTransform _objectRect;
    Image _buttonImage;

    // Start is called before the first frame update
    void Start()
    {
        _objectRect = GetComponent<RectTransform>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _objectRect.transform.localScale = Vector3.one * enlargeScale;
        if (textObject != null)
        {
            textObject.SetActive(true);
        }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        _objectRect.transform.localScale = Vector3.one;
        if (textObject != null)
        {
            textObject.SetActive(false);
        }
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        _objectRect.transform.localScale = Vector3.one * enlargeScale;
        if (textObject != null)
        {
            textObject.SetActive(false);
        }
    }
}
