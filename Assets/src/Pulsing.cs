using UnityEngine;

/// <summary>
/// Helper class to grow and shrink light intensity.
/// </summary>
public class Pulsing : MonoBehaviour {

    /// <summary>
    /// Value to change intensity (up and down).
    /// </summary>
    public float step;
    /// <summary>
    /// Minimum value of intensity
    /// </summary>
    public float bottomLimit;
    /// <summary>
    /// Maximum value of intensity.
    /// </summary>
    public float topLimit;
    
    /// <summary>
    /// Our light source.
    /// </summary>
    private Light _lightSource;
    /// <summary>
    /// Flag to grow (true) or shrink (false).
    /// </summary>
    private bool _isGrowing;

	// Use this for initialization
	void Start () {
        // This needs a Light on the same object; without one Update throws.
        _lightSource = GetComponent<Light>();
    }
	
	// Update is called once per frame
	void Update () {
        //light intensity is reaching its limit
	    if (_lightSource.intensity > topLimit)
	    {
	        // Direction flips only after intensity passes a limit, so it overshoots by up to one
	        // step.
	        _isGrowing = false;
	    }
        else if (_lightSource.intensity < bottomLimit)
	    {
            _isGrowing = true;
	    }

        //pulsing by intensity
	    if (_isGrowing)
	    {
	        // The step is applied per frame, so pulse speed follows frame rate.
	        _lightSource.intensity += step;
	    }
	    else
	    {
	        _lightSource.intensity -= step;
	    }
	}
}
