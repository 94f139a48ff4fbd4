using UnityEngine;

/// <summary>
/// First-person control of the player whose turn it is: Look turns the player and tilts the camera,
/// Move walks through the CharacterController.
/// </summary>
public class FPControl : MonoBehaviour {
	// Degrees a second and units a second.
	public float turnSpeed = 90;
	public float walkSpeed = 5;
	private float yaw;
	private float pitch;

	private void Update() {
		actions controls = GetComponent<PlayerControl>().controls;
		yaw += controls.Look.X * turnSpeed * Time.deltaTime;
		// Looking down is a positive pitch, clamped so the camera never turns over.
		pitch = Mathf.Clamp(pitch - controls.Look.Y * turnSpeed * Time.deltaTime, -80, 80);
		transform.rotation = Quaternion.Euler(0, yaw, 0);
		transform.GetChild(0).localRotation = Quaternion.Euler(pitch, 0, 0);
		GetComponent<CharacterController>().SimpleMove(transform.TransformDirection(new Vector3(controls.Move.X, 0, controls.Move.Y)) * walkSpeed);
	}
}
