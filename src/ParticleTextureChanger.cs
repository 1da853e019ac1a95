using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cycles the particle shape texture through the textures list, one step every bufferTime seconds.
/// </summary>
public class ParticleTextureChanger : MonoBehaviour
{
    public ParticleSystem particle;
    public Texture2D thisTexture;
    public List<Texture2D> textures;
    public float bufferTime;
    public int currentTexture = 0;
    bool isActive = false;

    // Start is called before the first frame update
    void Start()
    {
        particle = GetComponent<ParticleSystem>();
        thisTexture = particle.shape.texture;
    }

    // Update is called once per frame
    void Update()
    {
        // The isActive flag keeps to one coroutine at a time. Otherwise a new one would start
        // every frame.
        if (!isActive)
        {
            StartCoroutine(ChangeTexture());
        }
    }

    IEnumerator ChangeTexture()
    {
        isActive = true;

        yield return new WaitForSeconds(bufferTime);

        // Wraps around to index 0 after the last texture.
        if (currentTexture < textures.Count - 1)
        {
            currentTexture++;
        }
        else
        {
            currentTexture = 0;
        }

        thisTexture = textures[currentTexture];
        var shape = particle.shape;
        shape.texture = thisTexture;

        isActive = false;
    }

}
