using Microsoft.Xna.Framework;

/// <summary>
/// position and target hold where the current move ends, startPosition and startTarget where it
/// began; transition runs from 0 to 1 over transitionDuration. GetView's flag is
/// GameHost.IsFirstEye(): which of the two render passes (eyes) runs.
/// </summary>
internal sealed class Camera
{
	internal readonly Matrix Projection = Matrix.Identity;
	
	private Vector3 position = new Vector3(0.0f, 0.0f, -1f);
	
	private Vector3 startPosition;
	private Vector3 target = Vector3.Zero;
	
	private Vector3 startTarget;
	
	private float transition = 1f;
	private readonly float aspectRatio;
	
	internal static Camera Current = null;
	
	private readonly System.TimeSpan transitionDuration =
		System.TimeSpan.FromMilliseconds(4.69e+02);
	
	private static Vector3 up = Vector3.UnitY;
	
	private static readonly float halfFovTangent = (float) System.Math.Tan(0.3141592787825953);
	
	internal Camera(float aspect)
	{
		position = TitleScreen.cameraStart;
		target = TitleScreen.logoStart;
		aspectRatio = aspect;
		// Field of view is 0.628 rad. halfFovTangent is the tangent of half of it.
		Matrix.CreatePerspectiveFieldOfView(0.62831855f, aspectRatio, 0.5f,
			340.0f, out Projection);
	}
	
	/// <summary>
	/// Half the distance between the two eyes.
	/// </summary>
	private const float eyeOffset = 0.1f;

	internal void Update(GameTime gameTime)
	{
		transition = (float) System.Math.Min(1.0, transition + gameTime.ElapsedGameTime.TotalSeconds / transitionDuration.TotalSeconds);
	}

	/// <summary>
	/// The first eye sits to the left of the camera, the second to its right; both look at the
	/// target.
	/// </summary>
	internal void GetView(bool firstEye, out Matrix view)
	{
		Vector3 eye = GetPosition();
		Vector3 focus = Vector3.Lerp(startTarget, target, GetEase());
		Vector3 right = Vector3.Normalize(Vector3.Cross(focus - eye, up));
		view = Matrix.CreateLookAt(eye + right * (firstEye ? -eyeOffset : eyeOffset), focus, up);
	}

	internal Matrix GetView(bool firstEye)
	{
		Matrix view;
		GetView(firstEye, out view);
		return view;
	}

	internal Vector3 GetPosition()
	{
		return Vector3.Lerp(startPosition, position, GetEase());
	}

	/// <summary>
	/// The camera Z at which a width × height area at Z = 0 just fits the field of view.
	/// </summary>
	internal float GetFitDistance(float width, float height)
	{
		return -System.Math.Max(height / 2f, width / 2f / aspectRatio) / halfFovTangent;
	}

	/// <summary>
	/// Starts a move from where the camera is now. Asking again for the same end changes nothing.
	/// </summary>
	internal void LookAt(Vector3 newPosition, Vector3 newTarget)
	{
		if (newPosition == position && newTarget == target)
		{
			return;
		}
		startPosition = GetPosition();
		startTarget = Vector3.Lerp(startTarget, target, GetEase());
		position = newPosition;
		target = newTarget;
		transition = 0f;
	}

	internal float GetTransitionProgress()
	{
		return transition;
	}

	/// <summary>
	/// Eases out: fast at first, slowing to a stop.
	/// </summary>
	private float GetEase()
	{
		return 1f - (1f - transition) * (1f - transition);
	}
}
