/*
 * Marks this object's integration test as passed when anything enters its trigger.
 */
using UnityEngine;

public class Integration : MonoBehaviour
{
	public void OnTriggerEnter()
	{
		IntegrationTest.Pass(this.gameObject);
	}
}
