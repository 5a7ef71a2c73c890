/*
 * In Awake, activates every inactive object under handleThis and enables any disabled Image on
 * those objects, recording each in the lists. In Start, HandleLater deactivates and disables
 * everything in the lists, including entries set in the Inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class il2cpp_ui_handler : MonoBehaviour
{
	public GameObject handleThis;
	public List<GameObject> handleThisLater = new List<GameObject>();
	public List<UnityEngine.UI.Image> handleThisLaterIm = new List<UnityEngine.UI.Image>();

	private void Awake() { Handle(handleThis); }
	private void Start() { HandleLater(); }

	private void HandleLater()
	{
		for (int i = 0; i < handleThisLater.Count; i++)
		{
			if(handleThisLater[i] != null)
				handleThisLater[i].SetActive(false);
		}

		for (int i = 0; i < handleThisLaterIm.Count; i++)
		{
			if (handleThisLaterIm[i] != null)
				handleThisLaterIm[i].enabled = false;
		}
	}

	private void Handle(GameObject handle)
	{

		// The true argument includes inactive objects, and the result also contains handleThis
		// itself.
		Transform[] ts = handle.GetComponentsInChildren<Transform>(true);

		foreach (Transform t in ts)
		{
			var g = t.gameObject;

			if (g != null && !g.activeSelf)
			{
				g.SetActive(true);
				handleThisLater.Add(g);

				UnityEngine.UI.Image im = g.GetComponent<UnityEngine.UI.Image>();
				if (im != null && !im.enabled)
				{
					im.enabled = true;
					handleThisLaterIm.Add(im);
				}
			}
		}
	}
}
