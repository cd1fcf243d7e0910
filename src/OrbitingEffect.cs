#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

/// <summary>
/// A particle emitter whose ends move around a circle.
/// </summary>
internal sealed class OrbitingEffect : ParticleEmitter
{
	/// <summary>
	/// Distance of the ends from the center.
	/// </summary>
	private readonly float orbitRadius;
	/// <summary>
	/// How far it advances per second of the update interval.
	/// </summary>
	private readonly float rotationAmount;
	/// <summary>
	/// How many radians it advances per step.
	/// </summary>
	private readonly float radiansPerStep;
	/// <summary>
	/// How far around the circle I have gone.
	/// </summary>
	private float radiansOrbited;
	/// <summary>
	/// The point around which it orbits.
	/// </summary>
	private readonly Vector3 circleCenter;
	/// <summary>
	/// How long it is elapsed since our last step.
	/// </summary>
	private TimeSpan sinceLastUpdate = TimeSpan.Zero;

	/// <summary>
	/// Makes a new orbiting effect.
	/// </summary>
	/// <param name="timeItOrbits">Duration handed to the emitter.</param>
	/// <param name="orbitCenter">The position the circle centers at.</param>
	/// <param name="circleRadius">The radius of the circle.</param>
	/// <param name="texture">The particle texture.</param>
	/// <param name="quadSize">The particle size, in width and height.</param>
	/// <param name="radiansPerSecond">How far it advances per second of the update interval.</param>
	public OrbitingEffect(TimeSpan timeItOrbits, Vector3 orbitCenter,
		float circleRadius, Texture2D texture, Vector2 quadSize, float radiansPerSecond)
		: base(timeItOrbits, Vector3.UnitX * circleRadius, -Vector3.UnitX * circleRadius,
		circleRadius * 0.3f, circleRadius * 0.45f, TimeSpan.FromSeconds(circleRadius * 0.1f),
		TimeSpan.FromSeconds(circleRadius * 0.75f), texture,
		quadSize)
	{
		this.circleCenter = orbitCenter;
		this.orbitRadius = circleRadius;
		this.rotationAmount = radiansPerSecond;
		// The step per update is rate times the 0.1 s interval; a rate of 2 makes 0.2 radians per
		// step.
		// The static field howLong is declared below this constructor, but static fields are set
		// before any instance is made, so it already holds 100 ms here.
		this.radiansPerStep = (float)(rotationAmount * howLong.TotalSeconds);
	}
	/// <summary>
	/// How long it waits between steps.
	/// </summary>
	private static readonly TimeSpan howLong = TimeSpan.FromMilliseconds(100);

	/// <summary>
	/// Moves the ends along the circle.
	/// </summary>
	/// <param name="gameTime">GameTime</param>
	public override void Update(GameTime gameTime)
	{
		sinceLastUpdate += gameTime.ElapsedGameTime;
		// At most one step per update; after a long frame the extra time carries over and is spent
		// over later frames.
		if (sinceLastUpdate >= howLong)
		{
			sinceLastUpdate -= howLong;
			// WrapAngle keeps the angle within ±π, so it does not grow without end.
			radiansOrbited = MathHelper.WrapAngle(radiansOrbited
				+ radiansPerStep);
			// The ends sit opposite each other on the circle.
			this.Origin = this.orbitRadius * new Vector3
				((float)Math.Cos(radiansOrbited), (float)Math.Sin(radiansOrbited), 0);
			// The opposite end is found by negating the offset before the center is added to the
			// origin.
			this.Target = -this.Origin + this.circleCenter;
			this.Origin = this.Origin + this.circleCenter;
		}
		base.Update(gameTime);
	}
}
