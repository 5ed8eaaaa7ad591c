using UnityEngine;

// a free camera while enabled: the mouse looks around, the arrows or WASD fly it forward, back and sideways
public class FPSCam : MonoBehaviour
{
	public float lookSpeed = 5f;
	public float moveSpeed = 10f;

	private float yaw;
	private float pitch;

	void OnEnable()
	{
		Vector3 angles = transform.eulerAngles;
		yaw = angles.y;
		pitch = angles.x > 180f ? angles.x - 360f : angles.x;
	}

	void Update()
	{
		yaw += Input.GetAxis("Mouse X") * lookSpeed;
		pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * lookSpeed, -89f, 89f);
		transform.rotation = Quaternion.Euler(pitch, yaw, 0f);
		Vector3 move = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
		transform.position += transform.TransformDirection(move) * moveSpeed * Time.deltaTime;
	}
}
