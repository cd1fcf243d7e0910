using Microsoft.Xna.Framework;

/// <summary>
/// A ball in play: velocity is kept equal to direction times speed.
/// </summary>
internal sealed partial class Piece
{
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
