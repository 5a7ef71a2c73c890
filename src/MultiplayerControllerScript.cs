/*
 * Sets up multiplayer transport on scene start: the Photon master spawns the shared scene object
 * at a random spot, while Bluetooth games enable their controller.
 */
using UnityEngine;

public class MultiplayerControllerScript : MonoBehaviour {

	public GameObject bluetoothController;

	// Use this for initialization
	void Start () {
		if(Config.IS_MULTIPLAYER && PhotonNetwork.isMasterClient && !Config.BLUETOOTH_GAME){
			PhotonNetwork.InstantiateSceneObject("MultiplayerObject", new Vector3(Random.Range(-5f, 5f),Random.Range(-5f, 5f),0), Quaternion.identity, 0, null);
		}

		if(Config.IS_MULTIPLAYER && Config.BLUETOOTH_GAME){
			bluetoothController.SetActive(true);
		}
	}
}
