// Stand-in for the Photon networking library (PUN classic API): the members the game calls, with a
// small loopback room in place of the Photon service. The first instance to create the room listens
// on 127.0.0.1 at the port in the environment variable PHOTON_PORT (default 5055); the second joins
// it. Messages are JSON lines, handled once a frame on the main thread; callbacks reach the scripts
// as messages, as PUN sends them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView => GetComponent<PhotonView>();
	}
}

[AttributeUsage(AttributeTargets.Method)]
public class RPC : Attribute { }

public enum PhotonTargets { All, Others }

public class PhotonStream { }

public class PhotonMessageInfo { }

public class PhotonView : Behaviour
{
	public int viewID;

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.Send(new Hashtable { { "op", "rpc" }, { "id", viewID }, { "method", methodName }, { "args", parameters } });
		if (target == PhotonTargets.All)
		{
			Execute(methodName, parameters);
		}
	}

	internal void Execute(string methodName, object[] parameters)
	{
		var found = gameObject.components.OfType<UnityEngine.MonoBehaviour>()
			.SelectMany(b => b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(m => (b, m)))
			.FirstOrDefault(x => x.m.Name == methodName && x.m.GetCustomAttribute<RPC>() != null && x.m.GetParameters().Length == parameters.Length);
		if (found.m == null)
		{
			Debug.LogError("PhotonView with ID " + viewID + ": no RPC method '" + methodName + "' that takes " + parameters.Length + " arguments");
			return;
		}
		Engine.Call(found.b, found.m, parameters);
	}
}

public static class PhotonNetwork
{
	public static bool isMasterClient { get; private set; }
	public static bool automaticallySyncScene;

	static readonly ConcurrentQueue<Hashtable> inbox = new ConcurrentQueue<Hashtable>();
	static TcpListener listener;
	static StreamWriter peer;
	static int lastViewId = 1000;

	static int Port => int.TryParse(Environment.GetEnvironmentVariable("PHOTON_PORT"), out var port) ? port : 5055;

	public static bool ConnectUsingSettings(string gameVersion)
	{
		Engine.BeforeFrame -= HandleMessages;
		Engine.BeforeFrame += HandleMessages;
		Callback("OnConnectedToMaster");
		return true;
	}

	public static bool JoinRandomRoom()
	{
		try
		{
			var client = new TcpClient();
			client.Connect(IPAddress.Loopback, Port);
			Attach(client);
			isMasterClient = false;
			Callback("OnJoinedRoom");
		}
		catch (SocketException)
		{
			Callback("OnPhotonRandomJoinFailed");
		}
		return true;
	}

	public static bool CreateRoom(string roomName)
	{
		try
		{
			listener = new TcpListener(IPAddress.Loopback, Port);
			listener.Start();
		}
		catch (SocketException e)
		{
			Debug.LogError("CreateRoom failed: " + e.Message);
			return false;
		}
		isMasterClient = true;
		new Thread(() =>
		{
			Attach(listener.AcceptTcpClient());
			Callback("OnPhotonPlayerConnected");
		}) { IsBackground = true }.Start();
		Callback("OnCreatedRoom");
		Callback("OnJoinedRoom");
		return true;
	}

	public static void LoadLevel(string levelName)
	{
		if (isMasterClient && automaticallySyncScene)
		{
			Send(new Hashtable { { "op", "load" }, { "scene", levelName } });
		}
		UnityEngine.Application.LoadLevel(levelName);
	}

	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
	{
		lastViewId++;
		Send(new Hashtable { { "op", "inst" }, { "prefab", prefabName }, { "id", lastViewId }, { "x", position.x }, { "y", position.y } });
		return Make(prefabName, position, lastViewId);
	}

	static GameObject Make(string prefabName, Vector3 position, int viewId)
	{
		var go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabName), position, Quaternion.identity);
		go.GetComponent<PhotonView>().viewID = viewId;
		return go;
	}

	static void Attach(TcpClient client)
	{
		var stream = client.GetStream();
		peer = new StreamWriter(stream) { AutoFlush = true };
		var reader = new StreamReader(stream);
		new Thread(() =>
		{
			try
			{
				for (string line; (line = reader.ReadLine()) != null;)
				{
					if (MiniJSON.jsonDecode(line) is Hashtable message)
					{
						inbox.Enqueue(message);
					}
				}
			}
			catch (IOException) { }
		}) { IsBackground = true }.Start();
	}

	internal static void Send(Hashtable message)
	{
		peer?.WriteLine(MiniJSON.jsonEncode(message));
	}

	static void Callback(string name)
	{
		inbox.Enqueue(new Hashtable { { "op", "callback" }, { "name", name } });
	}

	/// <summary>Handles the messages that arrived; a scene load or a new object waits for the next frame before the rest.</summary>
	static void HandleMessages()
	{
		while (inbox.TryDequeue(out var message))
		{
			switch ((string)message["op"])
			{
				case "callback":
					foreach (var go in Engine.Alive().Where(g => g.activeInHierarchy))
					{
						go.SendMessage((string)message["name"]);
					}
					break;
				case "load":
					UnityEngine.Application.LoadLevel((string)message["scene"]);
					return;
				case "inst":
					Make((string)message["prefab"], new Vector3(Convert.ToSingle(message["x"]), Convert.ToSingle(message["y"])), (int)message["id"]);
					return;
				case "rpc":
					var view = Engine.Alive().Select(g => g.GetComponent<PhotonView>()).FirstOrDefault(v => v != null && v.viewID == (int)message["id"]);
					var args = ((ArrayList)message["args"]).ToArray();
					if (view == null)
					{
						Debug.LogError("Received RPC '" + message["method"] + "' for PhotonView " + message["id"] + ", which does not exist here");
					}
					else
					{
						view.Execute((string)message["method"], args);
					}
					break;
			}
		}
	}
}
