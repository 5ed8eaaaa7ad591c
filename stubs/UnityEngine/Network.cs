// Unity engine stand-in: the legacy Network, NetworkView, BitStream and MasterServer; nothing connects beyond this process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum NetworkPeerType { Disconnected = 0, Server = 1, Client = 2, Connecting = 3 }
	public enum RPCMode { Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6 }
	/// <summary>Marks a method that NetworkView.RPC may call, as in Unity: a method without it is not found.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute { }
	public enum NetworkConnectionError
	{
		NoError = 0, RSAPublicKeyMismatch = 21, InvalidPassword = 23, ConnectionFailed = 15, TooManyConnectedPlayers = 18,
		ConnectionBanned = 22, AlreadyConnectedToServer = 16, AlreadyConnectedToAnotherServer = -1, CreateSocketOrThreadFailure = -2,
		IncorrectParameters = -3, EmptyConnectTarget = -4, InternalDirectConnectFailed = -5, NATTargetNotConnected = 69,
		NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
	}
	public enum ConnectionTesterStatus
	{
		Error = -2, Undetermined = -1, PrivateIPNoNATPunchthrough = 0, PrivateIPHasNATPunchThrough = 1,
		PublicIPIsConnectable = 2, PublicIPPortBlocked = 3, PublicIPNoServerStarted = 4
	}

	public struct NetworkPlayer
	{
		public string ipAddress { get { return "127.0.0.1"; } }
		public int port { get { return Network.listenPort; } }
		public override string ToString() { return "0"; }
	}

	public struct NetworkMessageInfo
	{
		internal double time;
		internal NetworkView view;
		public double timestamp { get { return time; } }
		public NetworkView networkView { get { return view; } }
	}

	/// <summary>Values serialised in order: written ones are kept, and read back in the same order once isWriting is false.</summary>
	public class BitStream
	{
		readonly List<object> values = new List<object>();
		int next;
		bool writing;
		public BitStream(bool isWriting) { writing = isWriting; }
		public bool isWriting { get { return writing; } set { writing = value; next = 0; } }
		void Serial<T>(ref T value)
		{
			if (writing) values.Add(value);
			else if (next < values.Count && values[next] is T) value = (T)values[next++];
		}
		public void Serialize(ref bool value) { Serial(ref value); }
		public void Serialize(ref int value) { Serial(ref value); }
		public void Serialize(ref float value) { Serial(ref value); }
		public void Serialize(ref Quaternion value) { Serial(ref value); }
		public void Serialize(ref Vector3 value) { Serial(ref value); }
	}

	public class HostData
	{
		public bool useNat;
		public string gameName = "";
		public int connectedPlayers;
		public int playerLimit;
		public string[] ip = new string[0];
		public int port;
		public string comment = "";
	}

	/// <summary>Nothing is reachable: the master server has no hosts.</summary>
	public static class MasterServer
	{
		public static string ipAddress = "";
		public static int port = 23466;
		public static void RequestHostList(string gameTypeName) { }
		public static HostData[] PollHostList() { return new HostData[0]; }
		public static void RegisterHost(string gameTypeName, string gameName, string comment) { }
		public static void UnregisterHost() { }
	}

	/// <summary>This process can be a server; connecting anywhere fails (OnFailedToConnect on the next frame). The machine has
	/// no public address and no NAT punchthrough.</summary>
	public static class Network
	{
		static NetworkPeerType peer = NetworkPeerType.Disconnected;
		internal static int listenPort;
		public static bool useNat;
		public static string natFacilitatorIP = "";
		public static int natFacilitatorPort = 50005;

		public static NetworkPeerType peerType { get { return peer; } }
		public static bool isServer { get { return peer == NetworkPeerType.Server; } }
		public static bool isClient { get { return peer == NetworkPeerType.Client; } }
		public static double time { get { return Time.time; } }

		public static NetworkConnectionError InitializeServer(int connections, int listenPort)
		{
			if (peer != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			peer = NetworkPeerType.Server;
			Network.listenPort = listenPort;
			Broadcast("OnServerInitialized", null);
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string[] IPs, int remotePort)
		{
			if (peer != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			peer = NetworkPeerType.Connecting;
			NextFrame("OnFailedToConnect", NetworkConnectionError.ConnectionFailed, () => { if (peer == NetworkPeerType.Connecting) peer = NetworkPeerType.Disconnected; });
			return NetworkConnectionError.NoError;
		}
		public static void Disconnect() { peer = NetworkPeerType.Disconnected; }

		/// <summary>Unity's connection tester is a server that cannot be reached from here: it answers Error.</summary>
		public static ConnectionTesterStatus TestConnection() { return ConnectionTesterStatus.Error; }
		public static ConnectionTesterStatus TestConnection(bool forceTest) { return TestConnection(); }
		public static ConnectionTesterStatus TestConnectionNAT() { return ConnectionTesterStatus.Error; }
		public static bool HavePublicAddress() { return false; }

		/// <summary>Object.Instantiate, then OnNetworkInstantiate to the new object.</summary>
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			Object o = Object.Instantiate(prefab, position, rotation);
			GameObject go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
			if (go) EngineHost.Send(go, "OnNetworkInstantiate", new NetworkMessageInfo { time = time, view = go.networkView });
			return o;
		}
		public static void DestroyPlayerObjects(NetworkPlayer playerID) { }
		public static void RemoveRPCs(NetworkPlayer playerID) { }
		public static void RemoveRPCs(NetworkPlayer playerID, int group) { }
		public static void RemoveRPCsInGroup(int group) { }

		internal static void Broadcast(string message, object value)
		{
			foreach (GameObject g in EngineHost.objects.ToArray()) if (g.activeInHierarchy) EngineHost.Send(g, message, value);
		}
		/// <summary>Delivers the message to the scene on the next frame, carried by a coroutine of a component that receives it.</summary>
		static void NextFrame(string message, object value, Action before)
		{
			MonoBehaviour carrier = null;
			foreach (MonoBehaviour m in SceneQuery.Live<MonoBehaviour>()) if (m.enabled && EngineHost.FindMethod(m.GetType(), message) != null) { carrier = m; break; }
			if (carrier == null) { before(); return; }
			EngineHost.StartCoroutine(carrier, Later(message, value, before), null);
		}
		static IEnumerator Later(string message, object value, Action before)
		{
			yield return null;
			before();
			Broadcast(message, value);
		}
	}

	/// <summary>Always this process's own view: RPCs run on its own object's scripts (when this process is the server or alone).</summary>
	public class NetworkView : Behaviour
	{
		public bool isMine { get { return true; } }

		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (Network.isClient || mode == RPCMode.Others || mode == RPCMode.OthersBuffered) return;
			args = args ?? new object[0];
			bool found = false;
			foreach (Component c in gameObject.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				MethodInfo m = FindRpc(c.GetType(), name, args.Length);
				if (m == null) continue;
				found = true;
				ParameterInfo[] ps = m.GetParameters();
				var call = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++)
					call[i] = i < args.Length ? Convert(args[i], ps[i].ParameterType) : new NetworkMessageInfo { time = Network.time, view = this };
				try
				{
					object r = m.Invoke(c, call);
					if (r is IEnumerator) EngineHost.StartCoroutine((MonoBehaviour)c, (IEnumerator)r, name);
				}
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
			if (!found) Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + gameObject.name + "'");
		}
		static MethodInfo FindRpc(Type type, string name, int count)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || !m.IsDefined(typeof(RPC), false)) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == count || (ps.Length == count + 1 && ps[count].ParameterType == typeof(NetworkMessageInfo))) return m;
				}
			return null;
		}
		static object Convert(object v, Type t)
		{
			if (v == null || t.IsInstanceOfType(v)) return v;
			try { return System.Convert.ChangeType(v, t); } catch (Exception) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
		}
	}
}
