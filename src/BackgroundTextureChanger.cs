using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundTextureChanger : MonoBehaviour
{
    public SpriteRenderer thisImage;
    public Sprite thisTexture;
    public List<Sprite> textures;
    public float bufferTime;
    public int currentTexture=0;
    private bool isActive=false;

    // Start is called before the first frame update
    void Start()
    {
        thisImage = GetComponent<SpriteRenderer>();
        thisTexture = thisImage.sprite;

    }

    // Update is called once per frame
    void Update()
    {
       
            // The isActive flag keeps one timer waiting, so the sprite advances once per
            // bufferTime.
            if (!isActive)
            {
                StartCoroutine(ChangeTexture());

            }
        
        // Reassigned every frame, so any other change to the renderer's sprite lasts one frame.
        thisImage.sprite = thisTexture;

    }

    private IEnumerator ChangeTexture()
    {
        isActive = true;
        yield return new WaitForSeconds(bufferTime);
        // Step to the next sprite, back to the first after the last.
        if (currentTexture < textures.Count - 1)
        {
            currentTexture++;
        }
        else
        {
            currentTexture = 0;
        }

        thisTexture = textures[currentTexture];
        isActive = false;

    }
}
