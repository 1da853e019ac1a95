using UnityEngine;

public class GlitterParticleRegister : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Hands this object's ParticleSystem to the graphics settings once, on the first frame.
        GameManager.instance.settings.graphics.RegisterGlitterParticles(GetComponent<ParticleSystem>());
    }
}
