using Microsoft.Xna.Framework;

/// <summary>
/// A ball in play: velocity is kept equal to direction times speed.
/// </summary>
internal sealed class Piece
{
	internal Expression Team;
	internal Vector3 Position;
	
	internal float Size = 0.245f;
	
	internal static float Bounciness = 2.2f;
	
	private Vector3[] trail = new Vector3[100];
	internal int Stacks;
	private int trailCount = 0;
	
	private float trailTimer = 0.0f;
	private Vector3 velocity;
	
	private Vector3 direction;
	
	private float speed;
	
	internal Piece(Expression team, Vector3 position, Vector3 launchVelocity)
	{
		Team = team;
		Position = position;
		// Speed and direction are both derived from the launch velocity, so they stay consistent
		// with it.
		SetVelocity(launchVelocity);
		SetSpeed(GetVelocity().Length());
		SetDirection(Vector3.Normalize(GetVelocity()));
	}
	
	internal void Update(float seconds)
	{
		Position += velocity * seconds;
	}

	internal Vector3 GetVelocity()
	{
		return velocity;
	}

	internal void SetVelocity(Vector3 value)
	{
		velocity = value;
		speed = value.Length();
		if (speed > 0f)
		{
			direction = value / speed;
		}
	}

	/// <summary>
	/// Bounces: reflects the direction off the (not necessarily unit) normal and adds the speed
	/// change.
	/// </summary>
	internal void SetVelocity(Vector3 normal, float speedChange)
	{
		SetDirection(Vector3.Reflect(direction, Vector3.Normalize(normal)));
		SetSpeed(speed + speedChange);
	}

	internal float GetSpeed()
	{
		return speed;
	}

	internal void SetSpeed(float value)
	{
		speed = value;
		velocity = direction * speed;
	}

	internal void SetDirection(Vector3 value)
	{
		direction = Vector3.Normalize(value);
		velocity = direction * speed;
	}
}
