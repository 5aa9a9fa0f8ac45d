using System;
using UnityEngine;

/// <summary>
/// The cockpit of an Agent: what drives it this frame, written by the pad (the leader), by its bot
/// code or by scenes, and read by its movement code. face is 0 for left and 1 for right; direction
/// is the move input, x -1, 0 or +1; message is a one-shot command with point as its argument (z
/// often holds the time it expires).
/// </summary>
[Serializable]
public class Pilot
{
	public byte face;
	public int action;
	public int message;
	public int gamePadIndex;
	public Vector3 direction;
	public Vector3 point;

	/// <summary>
	/// True when there is a cockpit, as the engine's objects test (`if (agent.cockpit)`).
	/// </summary>
	public static implicit operator bool(Pilot cockpit)
	{
		return cockpit != null;
	}

	/// <summary>
	/// Moves towards the side of dx: direction.x becomes its sign and face turns that way. A dx of 0
	/// stops the move and keeps the face.
	/// </summary>
	public void UpdateDirection(float dx)
	{
		if (dx < 0f) {
			direction.x = -1f;
			face = Agent.FACE_LEFT;
		} else if (dx > 0f) {
			direction.x = 1f;
			face = Agent.FACE_RIGHT;
		} else {
			direction.x = 0f;
		}
	}

	/// <summary>
	/// Only the horizontal part counts, as in UpdateDirection(float).
	/// </summary>
	public void UpdateDirection(Vector3 direction)
	{
		UpdateDirection(direction.x);
	}

	/// <summary>
	/// Drops every input (action, message, direction, point) so nothing keeps driving the agent;
	/// the face and the pad stay.
	/// </summary>
	public void Reset()
	{
		action = Agent.ACTION_IDLE;
		message = Agent.MESSAGE_NORMAL;
		direction = Vector3.zero;
		point = Vector3.zero;
	}
}
