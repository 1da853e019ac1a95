using UnityEngine;

/// <summary>
/// Carries no state or behaviour; attaching it changes nothing.
/// </summary>
public class Config : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }
}
