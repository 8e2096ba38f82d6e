// Stand-in for the uniSWF plug-in: the overlay camera component that shows the stage and drives its frames
using UnityEngine;
using pumpkin.display;
using pumpkin.text;

public class MovieClipOverlayCameraBehaviour : MonoBehaviour
{
	// Name of the camera object ("CameraGui", "CameraHud") the game looks for
	public static string overlayCameraName = "";

	public Vector2 stageScale = new Vector2(1.0f, 1.0f);

	// The component on the active object named overlayCameraName, or null
	public static MovieClipOverlayCameraBehaviour instance
	{
		get
		{
			GameObject camera = GameObject.Find(overlayCameraName);
			return camera != null ? camera.GetComponent<MovieClipOverlayCameraBehaviour>() : null;
		}
	}

	// One stage for the whole run, kept across scene loads
	public Stage stage
	{
		get { return Stage.instance; }
	}

	public void Update()
	{
		// Two cameras in a scene still move the stage one frame only
		Stage current = Stage.instance;
		if (current.m_lastFrame == Time.frameCount)
			return;
		current.m_lastFrame = Time.frameCount;
		current.Advance();

		TextField field = current.focus as TextField;
		if (field != null)
			field.TypeChars(Input.inputString);
	}
}
