using UnityEngine;

public class SaveScreenshot : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown("space"))
        {
            // The timestamp has second resolution, so two presses within one second write to the
            // same file. The factor 2 doubles the resolution.
            ScreenCapture.CaptureScreenshot(System.DateTime.Now.ToString("yyyyMMddHHmmss") + "_Screenshot.png", 2);
        }
    }
}
