// Stand-in for Photon PUN 2 (not Photon's code): the network as one client sees it. Offline until the
// host joins a room; then this client is the actor the host names (actor 1 is the master client) beside
// remote players whose property changes, instances and RPCs the host brings in. What goes to other
// clients is logged as sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key] { get => TryGetValue(key, out object v) ? v : null; set => base[key] = value; }
    }
}

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        public Player(int actorNumber) => ActorNumber = actorNumber;

        /// <summary>
        /// Values apply at once here and the call always returns true, while a null argument
        /// throws; PUN returns false for null or empty input and otherwise reports whether the
        /// request could be sent.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            foreach (var p in propertiesToSet) CustomProperties[p.Key] = p.Value;
            if (this == Pun.PhotonNetwork.LocalPlayer && Pun.PhotonNetwork.CurrentRoom != null)
                Pun.PhotonNetwork.Sent("player properties " + string.Join(", ", propertiesToSet.Select(p => p.Key + "=" + p.Value)));
            return true;
        }
    }

    public class Room
    {
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public Hashtable CustomProperties { get; } = new Hashtable();

        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            foreach (var p in propertiesToSet) CustomProperties[p.Key] = p.Value;
            Pun.PhotonNetwork.Sent("room properties " + string.Join(", ", propertiesToSet.Select(p => p.Key + "=" + p.Value)));
            return true;
        }
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public static class PhotonNetwork
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static int lastViewNumber;
        static float joinTime;

        public static bool IsConnected { get; private set; }
        public static Room CurrentRoom { get; private set; }
        public static Player LocalPlayer { get; private set; } = new Player(-1);
        /// <summary>
        /// The master is fixed at actor 1 here; in PUN the server names the master client and hands
        /// the role on when that player leaves.
        /// </summary>
        public static bool IsMasterClient => CurrentRoom != null && LocalPlayer.ActorNumber == 1;
        /// <summary>
        /// Counts seconds since this client joined, by its own clock; PUN's Time is the server's
        /// clock, shared by every client.
        /// </summary>
        public static double Time => UnityEngine.Time.unscaledTime - joinTime;

        internal static void Sent(string what) => UnityEngine.Debug.Log("[PUN sent] " + what);

        /// <summary>Host call: forgets the room, the prefabs and the views' numbering.</summary>
        public static void Reset()
        {
            prefabs.Clear(); lastViewNumber = 0; joinTime = 0;
            IsConnected = false; CurrentRoom = null; LocalPlayer = new Player(-1);
        }

        /// <summary>Host call: a prefab kept in the Resources folder under that name.</summary>
        public static void RegisterPrefab(string prefabName, GameObject prefab) => prefabs[prefabName] = prefab;

        /// <summary>Host call: joins a room of actors 1..players as localActor; actor 1 is the master client.</summary>
        public static void JoinRoom(int players, int localActor = 1)
        {
            IsConnected = true;
            CurrentRoom = new Room();
            LocalPlayer = new Player(localActor);
            for (int actor = 1; actor <= players; actor++) CurrentRoom.Players[actor] = actor == localActor ? LocalPlayer : new Player(actor);
            joinTime = UnityEngine.Time.unscaledTime;
        }

        /// <summary>Host call: the master client (a remote player here) changes the room's properties.</summary>
        public static void SetRoomProperties(Hashtable properties)
        {
            foreach (var p in properties) CurrentRoom.CustomProperties[p.Key] = p.Value;
        }

        /// <summary>Host call: a remote player's client changes that player's properties.</summary>
        public static void SetPlayerProperties(int actor, Hashtable properties)
        {
            foreach (var p in properties) CurrentRoom.Players[actor].CustomProperties[p.Key] = p.Value;
        }

        /// <summary>Host call: a remote player's instance of a registered prefab arrives here.</summary>
        public static GameObject InstantiateRemote(int actor, string prefabName, Vector3 position, Quaternion rotation)
        {
            GameObject clone = Spawn(CurrentRoom.Players[actor], prefabName, position, rotation);
            UnityEngine.Debug.Log("[PUN received] actor " + actor + " instantiated " + prefabName + " view " + clone.GetComponent<PhotonView>().ViewID);
            return clone;
        }

        /// <summary>Host call: an RPC from a remote player reaches the view with that ID.</summary>
        public static void ReceiveRpc(int actor, int viewID, string methodName, params object[] parameters)
        {
            PhotonView view = PhotonView.Find(viewID);
            if (view == null) { UnityEngine.Debug.LogError("PUN: no view " + viewID + " for " + methodName); return; }
            view.Invoke(methodName, parameters);
        }

        static GameObject Spawn(Player owner, string prefabName, Vector3 position, Quaternion rotation)
        {
            if (!prefabs.TryGetValue(prefabName, out GameObject prefab))
            {
                UnityEngine.Debug.LogError("PUN: no prefab named " + prefabName + " in Resources");
                return null;
            }
            int viewID = owner.ActorNumber * 1000 + ++lastViewNumber;
            return UnityEngine.Object.Clone(prefab, position, rotation, null, clone =>
            {
                foreach (PhotonView view in clone.GetComponents<PhotonView>()) { view.owner = owner; view.ViewID = viewID; }
            });
        }

        /// <summary>
        /// Spawns even outside a room and ignores group and data; PUN refuses to instantiate
        /// outside a room and gives data to the new view as its instantiation data.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            GameObject clone = Spawn(LocalPlayer, prefabName, position, rotation);
            if (clone) Sent("instantiate " + prefabName + " view " + clone.GetComponent<PhotonView>().ViewID);
            return clone;
        }

        public static void Destroy(PhotonView targetView) => Destroy(targetView.gameObject);

        /// <summary>
        /// Destroys any object here, including views owned by others; PUN lets only the owner or
        /// the master client destroy a networked object.
        /// </summary>
        public static void Destroy(GameObject targetGo)
        {
            Sent("destroy " + targetGo.name + " view " + targetGo.GetComponent<PhotonView>()?.ViewID);
            UnityEngine.Object.Destroy(targetGo);
        }

        public static bool LeaveRoom()
        {
            Sent("leave room");
            CurrentRoom = null;
            return true;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        [SerializeField] int viewID;
        [NonSerialized] internal Player owner;

        public int ViewID { get => viewID; set => viewID = value; }

        /// <summary>A view without an owner belongs to the master client.</summary>
        public Player Owner => owner ?? (PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.Players.TryGetValue(1, out Player master) ? master : PhotonNetwork.LocalPlayer);
        public int OwnerActorNr => Owner.ActorNumber;
        public bool IsMine => !PhotonNetwork.IsConnected || Owner == PhotonNetwork.LocalPlayer;

        public static PhotonView Find(int viewID) => UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.ViewID == viewID);

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            // AllViaServer and AllBufferedViaServer run here at once; in PUN the sender runs them
            // only when the server relays the call back.
            bool here = target == RpcTarget.All || target == RpcTarget.AllBuffered || target == RpcTarget.AllViaServer
                || target == RpcTarget.AllBufferedViaServer || (target == RpcTarget.MasterClient && (PhotonNetwork.IsMasterClient || !PhotonNetwork.IsConnected));
            if (PhotonNetwork.CurrentRoom != null && !(target == RpcTarget.MasterClient && here))
                PhotonNetwork.Sent("RPC " + methodName + " " + target + " view " + ViewID + " (" + string.Join(", ", parameters.Select(Show)) + ")");
            if (here) Invoke(methodName, parameters);
        }

        static string Show(object p) => p is Array a ? "[" + string.Join(" ", a.Cast<object>()) + "]" : Convert.ToString(p, CultureInfo.InvariantCulture);

        /// <summary>Runs the [PunRPC] method of that name on this view's object, converting each argument to its parameter's type.</summary>
        internal void Invoke(string methodName, object[] parameters)
        {
            foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.IsDefined(typeof(PunRPC)) && m.GetParameters().Length == parameters.Length);
                if (method == null) continue;
                object[] args = method.GetParameters().Select((p, i) => ConvertTo(parameters[i], p.ParameterType)).ToArray();
                try { method.Invoke(script, args); }
                catch (TargetInvocationException e) { Engine.Report(e.InnerException); }
                return;
            }
            UnityEngine.Debug.LogError("PUN: RPC method " + methodName + " not found on view " + ViewID);
        }

        /// <summary>
        /// PUN passes RPC arguments on as received and needs them to match the parameter types;
        /// this stub instead coerces strings, arrays and enums into the parameter type.
        /// </summary>
        static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (value is string s)
            {
                if (type.IsArray)
                    return ToArray(s.Split(';', StringSplitOptions.RemoveEmptyEntries), type.GetElementType());
                if (type == typeof(Vector3) || type == typeof(Vector2))
                {
                    float[] f = s.Trim('(', ')').Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    return type == typeof(Vector2) ? (object)new Vector2(f[0], f[1]) : new Vector3(f[0], f[1], f[2]);
                }
                if (type.IsEnum) return Enum.Parse(type, s);
                return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
            }
            if (value is Array array) return ToArray(array.Cast<object>().ToArray(), type.GetElementType());
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value));
            return Convert.ChangeType(value is Enum ? Convert.ToInt64(value) : value, type, CultureInfo.InvariantCulture);
        }

        static Array ToArray(object[] items, Type element)
        {
            Array result = Array.CreateInstance(element, items.Length);
            for (int i = 0; i < items.Length; i++) result.SetValue(ConvertTo(items[i], element), i);
            return result;
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun { }

    public static class GameObjectExtensions
    {
        public static PhotonView GetPhotonView(this GameObject go) => go.GetComponent<PhotonView>();
    }
}
