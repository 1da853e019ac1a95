/*
 * Shows a smoothed frame time and frame rate as a label in the top-left corner, with text sized
 * from the screen height.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
	float deltaTime = 0;

	// Update is called once per frame
	void Update()
	{
		// Each frame closes a tenth of the gap to the new frame time: 16 ms averaged with a 26 ms
		// frame becomes 17 ms.
		deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
	}

	void OnGUI()
	{
		int w = Screen.width, h = Screen.height;

		GUIStyle style = new GUIStyle();

		Rect rect = new Rect(0, 0, w, h * 2 / 100);
		style.alignment = TextAnchor.UpperLeft;
		style.fontSize = h * 2 / 20;
		style.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);
		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;
		string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
		GUI.Label(rect, text, style);
	}
}
