using UnityEngine;

public class EmissionScroll : MonoBehaviour
{
    public Renderer rend;
    public float scrollSpeed = 0.002f;
    float offset = 1f;
    void Start()
    {
        rend = GetComponent<Renderer>();
    }

    void Update()
    {
        // The offset grows from 1 to 10 by scrollSpeed each frame, then starts over.
        if(offset < 10f)
        {
            offset = offset + scrollSpeed;
            
            rend.material.SetTextureOffset("_MainTex", new Vector2(offset, offset));

        }else
        {
            offset = 1f;
        }
    }
}
