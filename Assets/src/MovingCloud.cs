/*
 * Moves a cloud along x toward EndPosition and snaps it back to its start once it passes, looping
 * forever. An EndPosition of zero leaves it still.
 */
using UnityEngine;

public class MovingCloud : MonoBehaviour
{
	public float EndPosition { get; set; }

	private void Start()
	{
		this._startPosition = base.gameObject.transform.position;
		// The direction is fixed once here, so EndPosition must be set before the cloud's first
		// frame.
		this._isGrowing = (this._startPosition.x < this.EndPosition);
	}

	private void Update()
	{
		if (this.EndPosition != 0f)
		{
			Transform transform = base.gameObject.transform;
			// Moves 0.15 units per frame from the start toward EndPosition, so the speed depends on
			// frame rate.
			transform.position += new Vector3(this.EndPosition - this._startPosition.x, 0f, 0f).normalized * speed;
			if ((this._isGrowing && base.gameObject.transform.position.x > this.EndPosition) || (!this._isGrowing && base.gameObject.transform.position.x < this.EndPosition))
			{
				base.gameObject.transform.position = this._startPosition;
			}
		}
	}

	private Vector3 _startPosition;

	private bool _isGrowing;

	private const float speed = 0.15f;
}
