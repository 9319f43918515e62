/*
 * Holds an offset, smoothing values and a velocity for a follow camera whose Start and FixedUpdate
 * bodies are empty.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraFollow : MonoBehaviour
{
	Vector3 offset;
	public float smoothing = 7f;
	float smoothTime = 0.40F;
	private Vector3 velocity = Vector3.zero;

	void Start() {
	}

	void FixedUpdate() {
	}
}
