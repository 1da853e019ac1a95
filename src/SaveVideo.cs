/*
 * While isFilming is set, writes one numbered PNG per rendered frame, so the image rate follows
 * the frame rate.
 */
using UnityEngine;

public class SaveVideo : MonoBehaviour
{
    public int imageNumber;

    public bool isFilming = false;

    // Update is called once per frame
    void Update()
    {
        if (isFilming)
        {
            ScreenCapture.CaptureScreenshot("Image_" + imageNumber.ToString() + ".png", 1);
            imageNumber++;
        }
    }
}
