// The start: does the engine's part. It loads the island scene, runs the frame loop at 50 frames a
// second, plays an input script and prints what the game logs and a status line each second.
//   dotnet run --project example -- [--seconds N] [--input FILE] [--players N] [--actor N] [--seed N] [--tutorial]
// Input script: one line each, "<seconds> <command> <arguments>", # starts a comment.
//   press KEY | release KEY | tap KEY       keys by Unity's KeyCode names (W, Space, Mouse0, Alpha2 ...)
//   axis NAME VALUE                          Mouse X, Mouse Y or Mouse ScrollWheel, kept until set again
//   click X Y                                the mouse moves to the screen point and clicks
//   point X Y                                the mouse moves to the screen point
//   props ACTOR KEY VALUE                    online: a remote player's custom property changes
//   rpc ACTOR VIEW METHOD ARGS...            online: an RPC from a remote player to a view (vectors x,y,z; arrays a;b)
//   spawn ACTOR X,Y,Z PREFAB                 online: a remote player's instance of a registered prefab arrives
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    const float FrameTime = 0.02f;

    public static int Main(string[] args)
    {
        float seconds = 120;
        int players = 1, localActor = 1;
        int? seed = null;
        string inputFile = null;
        bool tutorial = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                case "--input": inputFile = args[++i]; break;
                case "--players": players = int.Parse(args[++i]); break;
                case "--actor": localActor = int.Parse(args[++i]); break;
                case "--seed": seed = int.Parse(args[++i]); break;
                case "--tutorial": tutorial = true; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        var script = new Queue<(float at, string[] words)>(inputFile == null ? Enumerable.Empty<(float, string[])>() :
            File.ReadAllLines(inputFile).Select(l => l.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(w => w.Length > 1).Select(w => (float.Parse(w[0], CultureInfo.InvariantCulture), w.Skip(1).ToArray())).OrderBy(l => l.Item1));

        int roomSeed = seed ?? Environment.TickCount % 100000;
        List<int> others = Enumerable.Range(1, players).Where(actor => actor != localActor).ToList();
        if (players > 1)
        {
            PhotonNetwork.JoinRoom(players, localActor);
            // The launcher readies every player for the match before the island loads.
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "loading", false }, { "remaining", true } });
            foreach (int actor in others)
                PhotonNetwork.SetPlayerProperties(actor, new Hashtable { { "loading", false }, { "remaining", true } });
            // On another actor's client the master's launcher has already put the seed in the room.
            if (localActor != 1) PhotonNetwork.SetRoomProperties(new Hashtable { { "room_seed", roomSeed } });
        }
        IslandScene scene = tutorial ? Island.LoadTutorial() : Island.Load(true, players > 1 && localActor == 1 ? roomSeed : (int?)null);
        if (!tutorial) Console.WriteLine("island: " + string.Join(", ", scene.gameGenerator.transform.Cast<Transform>().Select(l => l.name + " at " + l.position)));

        var taps = new List<KeyCode>();
        bool remotesArrived = players == 1, marked = false;
        for (int frame = 1; frame * FrameTime <= seconds + 1e-4f; frame++)
        {
            float now = frame * FrameTime;
            foreach (KeyCode key in taps) Input.Release(key);
            taps.Clear();
            while (script.Count > 0 && script.Peek().at <= now) Apply(script.Dequeue().words, taps);

            Engine.Step(FrameTime);

            PlayerBase local = PlayerBase.GetLocalPlayer();
            // Once the local player has landed, the first other player stands 6 ahead of it and the rest in a row to its right.
            if (!remotesArrived && local && local.GetComponent<CharacterController>().isGrounded)
            {
                remotesArrived = true;
                for (int k = 0; k < others.Count; k++)
                    PhotonNetwork.InstantiateRemote(others[k], "player", local.transform.position + local.transform.rotation * new Vector3(4 * k, 0, 6), Quaternion.identity);
            }
            if (scene.hitMarker.marker.enabled && !marked) Console.WriteLine($"[{now:0.00}s] hit marker shows");
            marked = scene.hitMarker.marker.enabled;
            if (frame % 50 == 0) Console.WriteLine(Status(scene, now, local));
            if (SceneManager.GetActiveScene().name == "Launcher")
            {
                Console.WriteLine($"[{now:0.00}s] back in the lobby: the run ends");
                break;
            }
        }
        return Engine.exceptions.Count == 0 ? 0 : 1;
    }

    static void Apply(string[] w, List<KeyCode> taps)
    {
        Console.WriteLine("> " + string.Join(" ", w));
        switch (w[0])
        {
            case "press": Input.Press(Enum.Parse<KeyCode>(w[1])); break;
            case "release": Input.Release(Enum.Parse<KeyCode>(w[1])); break;
            case "tap": Input.Press(Enum.Parse<KeyCode>(w[1])); taps.Add(Enum.Parse<KeyCode>(w[1])); break;
            case "axis": Input.SetAxis(string.Join(" ", w.Skip(1).Take(w.Length - 2)), Number(w[w.Length - 1])); break;
            case "click":
                Input.mousePosition = new Vector3(Number(w[1]), Number(w[2]), 0);
                Input.Press(KeyCode.Mouse0);
                taps.Add(KeyCode.Mouse0);
                break;
            case "point": Input.mousePosition = new Vector3(Number(w[1]), Number(w[2]), 0); break;
            case "props":
                object value = bool.TryParse(w[3], out bool b) ? b : int.TryParse(w[3], out int n) ? n : (object)w[3];
                PhotonNetwork.SetPlayerProperties(int.Parse(w[1]), new Hashtable { { w[2], value } });
                break;
            case "rpc": PhotonNetwork.ReceiveRpc(int.Parse(w[1]), int.Parse(w[2]), w[3], w.Skip(4).ToArray<object>()); break;
            case "spawn":
                float[] at = w[2].Split(',').Select(Number).ToArray();
                PhotonNetwork.InstantiateRemote(int.Parse(w[1]), string.Join(" ", w.Skip(3)), new Vector3(at[0], at[1], at[2]), Quaternion.identity);
                break;
            default: Console.Error.WriteLine("unknown input line: " + string.Join(" ", w)); break;
        }
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static string Status(IslandScene s, float now, PlayerBase local)
    {
        string prompt = s.itemUI.prompt.activeSelf ? s.itemUI.itemName.text : "-";
        string result = s.resultText.gameObject.activeInHierarchy ? s.resultText.text.Replace("\n", " ") : "-";
        string slot = local ? (local.activeItemNum + 1) + " holding " + (local.activeItem ? local.activeItem.name : "nothing") : "-";
        string at = local ? local.transform.position.ToString() : "not dropped";
        string wheel = !s.emoteWheel.activeSelf ? "closed" : s.emoteWheel.transform.Cast<Transform>().Select(b => b.GetChild(0).gameObject)
            .Where(n => n.activeSelf).Select(n => n.GetComponent<UnityEngine.UI.Text>().text).FirstOrDefault() ?? "open";
        string dance = local && local.anim.GetLayerWeight(4) > 0 ? local.anim.GetInteger("Dance Number").ToString() : "none";
        string storm = s.stormText.text + (s.stormCircle ? $" circle {s.stormCircle.localScale.x:0} at ({s.stormCircle.position.x:0}, {s.stormCircle.position.z:0})" : "");
        string tutorial = !s.tutorial ? "" : " | tutorial " + (s.tutorial.prompts.FirstOrDefault(p => p.activeSelf)?.name ?? "-") + " | panel " +
            (new[] { s.tutorial.barsUI, s.tutorial.mapUI, s.tutorial.inventoryUI }.FirstOrDefault(p => p.activeSelf)?.name ?? "-");
        BlockHealth block = local ? UnityEngine.Object.FindObjectsOfType<BlockHealth>().FirstOrDefault(b => Vector3.Distance(b.transform.position, local.transform.position) < 30) : null;
        return $"[{now:0}s] health {s.healthText.text} | mana {s.manaText.text} | energy {s.energyText.text} | storm {storm} | " +
            $"remaining {s.remainingText.text} | slot {slot} | prompt {prompt} | result {result} | block {(block ? block.health.ToString() : "-")} | " +
            $"wheel {wheel} | dance {dance} | chat {(s.chat.CurrentChannelText.text == "" ? "-" : s.chat.CurrentChannelText.text)}{tutorial} | player {at}";
    }
}
