/*
 * Shows a board cell only while it is selected, and each frame while selected pulses its material
 * color between white and selectColor. Setting isSelected toggles the renderer and restarts the
 * pulse from white.
 */
using UnityEngine;

public class CellScript : MonoBehaviour {

    public bool isWinCell;
    public int winType;
    private bool _isSelected;
    public bool isSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            _isSelected = value;
            GetComponent<Renderer>().enabled = _isSelected;
            // Restarting at 0 rising by 0.02 per frame, the color reaches selectColor after about
            // 50 frames and then turns back.
            lerpValue = 0f;
            lerpSign = 1f;
            lerpStep = 0.02f;
        }
    }
    public Color32 selectColor;

	// Use this for initialization
    void Awake()
    {
        isWinCell = false;
        isSelected = false;
    }
	void Start ()
    {
	}
	
	// Update is called once per frame
    private float lerpValue;
    private float lerpSign;
    private float lerpStep;
	void Update ()
    {
        if (isSelected)
        {
            GetComponent<Renderer>().material.color = Color.Lerp(Color.white, selectColor, lerpValue);
            lerpValue += (lerpSign * lerpStep);
            // lerpValue can step slightly past 0 or 1 before the sign flips, which Color.Lerp
            // tolerates because it clamps its parameter to the 0..1 range.
            if ((lerpValue <= 0f) || (lerpValue >= 1f))
            {
                lerpSign *= -1;
            }
        }
	}

    public Vector2 position;
}
