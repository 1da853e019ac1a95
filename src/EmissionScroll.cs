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
        // Offset grows 0.002 per frame from 1 to 10, then resets: 4500 frames per cycle.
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
