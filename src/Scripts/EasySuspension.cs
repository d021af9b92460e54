using UnityEngine;
using Random = UnityEngine.Random;
#pragma warning disable 618

[ExecuteInEditMode]
public class EasySuspension : MonoBehaviour {
	[Range(0.0f, 20.0f)]
	public float naturalFrequency = 10.0f;


	[Range(0.0f, 3.0f)]
	public float dampingRatio = 0.8f;

	[Range(-1.0f, 1.0f)]
	public float forceShift = 0.03f;

	public bool setSuspensionDistance = true;


	void Update() {
		WheelCollider[] wheels = GetComponentsInChildren<WheelCollider>();

		foreach (WheelCollider wheel in wheels) {
			// spring = (sqrt(Mass) * NaturalFrequency)^2
			JointSpring spring = wheel.suspensionSpring;
			spring.spring = Mathf.Pow(Mathf.Sqrt(wheel.sprungMass) * naturalFrequency, 2);

			// damper = 2 * sqrt(spring * Mass) * DampingRatio
			spring.damper = 2 * dampingRatio * Mathf.Sqrt(spring.spring * wheel.sprungMass);

			wheel.suspensionSpring = spring;

			// position of the wheel relative to the center of mass
			Vector3 wheelRelativeBody = transform.InverseTransformPoint(wheel.transform.position);
			float distance = GetComponent<Rigidbody>().centerOfMass.y - wheelRelativeBody.y + (wheel.radius);

			wheel.forceAppPointDistance = distance - forceShift;

			// calculate the distance the spring should have at rest
			// the wheel collider will apply an additional 'spring' force to make the wheels come to the
			// expected targetPosition by themselves
			if (spring.targetPosition > 0 && setSuspensionDistance) {
				wheel.suspensionDistance = wheel.sprungMass * Physics.gravity.magnitude / (spring.targetPosition * spring.spring);
			}
		}
	}
}
