/*
 * Slides an image from its starting local position at a constant speed and snaps it back once
 * either axis travels past its reset distance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollingImage : MonoBehaviour
{
	public Vector2 resetDistance;
	public Vector2 speed;

	Vector2 currentDistance;
	Vector2 startingPosition;

	void Awake()
	{
		startingPosition = transform.localPosition;
		ResetPosition();
		float pixelsPerUnitMultiplier = GetComponent<Image>().pixelsPerUnitMultiplier;
	}

	void Update()
	{
		Vector2 dist = speed * Time.deltaTime;

		currentDistance += dist;
		// Example: speed.x 10 and resetDistance.x 50 snap back after about five seconds; the image
		// stays at the start on the reset frame.
		if(Mathf.Abs(currentDistance.x) > resetDistance.x || Mathf.Abs(currentDistance.y) > resetDistance.y)
		{
			ResetPosition();
			return;
		}
		transform.localPosition = startingPosition + currentDistance;
	}

	void ResetPosition()
	{
		transform.localPosition = startingPosition;
		currentDistance = Vector2.zero;
	}
}
