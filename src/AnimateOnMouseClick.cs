/*
 * Plays the Animator's ClickAnimation trigger on a click and, when scaleObject is set, enlarges
 * the object by scaleFactor while the pointer is over it. The scale recorded in Start is restored
 * when the pointer leaves. Start also fetches the Animator from this object.
 */
using UnityEngine;

public class AnimateOnMouseClick : MonoBehaviour
{
    Vector3 origScale;

    public Animator thisAnim;
    public float scaleFactor = 1.2f;

    public bool scaleObject;
    void Start()
    {
        thisAnim = this.gameObject.GetComponent<Animator> ();
        origScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }

    public void OnMouseDown()
    {
        thisAnim.SetTrigger("ClickAnimation");
    }

    public void OnMouseEnter()
    {
        if (scaleObject)
        {
            // Example: a recorded scale of (1, 1, 1) with the default factor of 1.2 becomes (1.2,
            // 1.2, 1.2).
            transform.localScale = new Vector3(origScale.x * scaleFactor, origScale.y * scaleFactor, origScale.z * scaleFactor);
        }
    }

    public void OnMouseUp() {}

    public void OnMouseExit()
    {
        if (scaleObject)
        transform.localScale = origScale;
    }
}
