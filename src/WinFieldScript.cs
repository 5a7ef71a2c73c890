/*
 * At scene start, colours the materials of both players' sign objects from Config.COLOR_SCHEME: 0
 * gives blue and red, 1 black and white, 2 grey and yellow. Other values leave them unchanged.
 */
using UnityEngine;

public class WinFieldScript : MonoBehaviour
{
	public GameObject[] playerOneSigns;
	public GameObject[] playerTwoSigns;

	private void Start()
	{
		if (Config.COLOR_SCHEME == Config.COLOR_SCHEME_REDBLUE)
		{
			SetColor(Color.blue, Color.red);
		}
		else if (Config.COLOR_SCHEME == Config.COLOR_SCHEME_BLACKWHITE)
		{
			SetColor(Color.black, Color.white);
		}
		else if (Config.COLOR_SCHEME == Config.COLOR_SCHEME_GOLDSILVER)
		{
			SetColor(Color.grey, Color.yellow);
		}
	}

	private void SetColor(Color color1, Color color2)
	{
		foreach (GameObject obj in playerOneSigns)
		{
			obj.GetComponent<Renderer>().material.color = color1;
		}

		foreach (GameObject obj in playerTwoSigns)
		{
			obj.GetComponent<Renderer>().material.color = color2;
		}
	}
}
