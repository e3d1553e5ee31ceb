// The example plays Unity's part for the game: it builds the scene in code, wired as the inspector would wire it,
// runs the frames at 50 a second, takes a player's input as commands on standard input and prints what a player sees.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Object = UnityEngine.Object;

// Each line of standard input is one command, handled by Run.
new Scene().Play(Console.In);

internal class Scene
{
    /// <summary>
    /// The same two Item instances go to ItemReference and to the character prefab's Inventory, in
    /// the same order.
    /// </summary>
    internal readonly Weapon weapon = new Weapon { name = "Weapon" };
    internal readonly Syringe syringe = new Syringe { name = "Syringe", maxAmount = 3 };
    internal readonly GameObject connectionCanvas, loadedCanvas, gameCanvas, menuCanvas;
    internal readonly TMP_Text codeText, portText, healthText, eliminationsText;
    private readonly ConnectionManager connectionManager;
    private readonly MenuManager menuManager;
    private readonly NetworkManager networkManager;

    internal Scene()
    {
        // Clears what an earlier Scene left in the engine's static state, so a second Scene in one
        // process starts with no objects, quit unset and the cursor unlocked.
        Engine.Reset();
        new GameObject("Main Camera").AddComponent<Camera>();
        // The object is active and is not a prefab, so AddComponent runs Awake at once and sets
        // NetworkManager.Singleton before any NetworkObject spawns.
        networkManager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        networkManager.gameObject.AddComponent<UnityTransport>();
        new GameObject("ItemReference").AddComponent<ItemReference>().items = new Item[] { weapon, syringe };

        // An empty TMP input field's text holds only U+200B
        connectionCanvas = new GameObject("Connection Canvas");
        codeText = Text("Code", connectionCanvas, "\u200B");
        portText = Text("Port", connectionCanvas, "\u200B");
        loadedCanvas = new GameObject("Loaded Canvas");
        // Game Canvas and Menu Canvas sit under this canvas, so they count as inactive in
        // hierarchy until it is set active, and FindObjectsByType skips their components.
        loadedCanvas.SetActive(false);
        gameCanvas = Child("Game Canvas", loadedCanvas);
        healthText = Text("Health", gameCanvas, "");
        eliminationsText = Text("Eliminations", gameCanvas, "");
        menuCanvas = Child("Menu Canvas", loadedCanvas);
        menuCanvas.SetActive(false);

        GameObject managers = new GameObject("Managers");
        // Wire takes field names and values in pairs; a manager's Start runs in the first frame,
        // after these fields are set.
        connectionManager = Wire(managers.AddComponent<ConnectionManager>(), "connectionCanvas", connectionCanvas, "loadedCanvas", loadedCanvas, "codeText", codeText, "portText", portText);
        menuManager = Wire(managers.AddComponent<MenuManager>(), "connectionCanvas", connectionCanvas, "menuCanvas", menuCanvas, "gameCanvas", gameCanvas, "loadedCanvas", loadedCanvas);

        // A prefab is never active in hierarchy, so its components get no Awake and no frames, and
        // FindObjectsByType skips them; only copies made by Instantiate take part.
        GameObject itemPickup = Prefab("Item Pickup");
        itemPickup.AddComponent<NetworkObject>();
        itemPickup.AddComponent<ItemPickup>();
        itemPickup.AddComponent<Collider>().radius = 0.5f;

        GameObject character = Prefab("Character");
        character.AddComponent<NetworkObject>();
        CharacterController controller = character.AddComponent<CharacterController>();
        // A sphere of radius 1 centred 1 above the feet, so on level ground it spans y = 0 to 2.
        controller.center = new Vector3(0, 1, 0);
        controller.radius = 1;
        Transform head = Child("Head", character).transform;
        // The camera pivot; Show reads the pitch from this transform's local x angle.
        head.localPosition = new Vector3(0, 1.6f, 0);
        CharacterView view = character.AddComponent<CharacterView>();
        view.cameraTransform = head;
        character.AddComponent<Character>().characterView = view;
        Wire(character.AddComponent<CharacterMovement>(), "characterController", controller);
        character.AddComponent<CharacterTransform>();
        Wire(character.AddComponent<CharacterAnimation>(), "animator", character.AddComponent<Animator>(), "characterController", controller);
        // Instantiate swaps references to objects inside the copied prefab for their copies, so
        // each spawned Inventory holds its own Character, while itemPickup, a separate prefab,
        // stays the same reference.
        Wire(character.AddComponent<Inventory>(), "character", character.GetComponent<Character>(), "itemPickupPrefab", itemPickup, "items", new Item[] { weapon, syringe });
        // Model is the character's second child, after Head, which is why Show reads it as
        // children[1].
        Wire(Child("Model", character).AddComponent<SmoothFollow>(), "follow", character.transform);

        GameObject player = Prefab("Player");
        player.AddComponent<NetworkObject>();
        Wire(player.AddComponent<Player>(), "characterPrefab", character, "spawnPoints", new[] { new Vector3(-4, 0, 0), new Vector3(4, 0, 0) });
        networkManager.PlayerPrefab = player;
    }

    /// <summary>
    /// Gives null when no active character is owned by clientId, and the remote commands then throw
    /// an exception that Run prints.
    /// </summary>
    internal static Character CharacterOf(ulong clientId)
    {
        return Object.FindObjectsByType<Character>(FindObjectsSortMode.None).FirstOrDefault(character => character.OwnerClientId == clientId);
    }

    internal void Play(TextReader input)
    {
        for (string line; !Application.quit && (line = input.ReadLine()) != null;) Run(line);
    }

    internal void Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Parses word index as an invariant-culture float, or returns otherwise when the line is
        // shorter; a word that is not a number throws, and the catch reports it.
        float Number(int index, float otherwise) => words.Length > index ? float.Parse(words[index], CultureInfo.InvariantCulture) : otherwise;

        try
        {
            switch (words.FirstOrDefault())
            {
                case null:
                    break;
                case "code":
                case "port":
                    (words[0] == "code" ? codeText : portText).text = line.Trim()[4..].Trim() + "\u200B";
                    break;
                case "click":
                    // The switch expression has no default arm, so an unknown button name throws,
                    // as does a click with no name; the catch reports either.
                    Action button = words[1] switch { "Host" => connectionManager.Host, "Join" => connectionManager.Join, "Quit" => connectionManager.Quit, "Leave" => menuManager.Leave };
                    button();
                    break;
                case "key":
                    KeyCode key = Enum.Parse<KeyCode>(words[1]);
                    Input.keys.Add(key);
                    Input.keysDown.Add(key);
                    // The key is held for the given number of frames, one by default; Engine.Frame
                    // clears keysDown after each frame, so GetKeyDown is true only in the first
                    // frame and GetKey in all of them.
                    Frames(Number(2, 1));
                    Input.keys.Remove(key);
                    break;
                case "move":
                case "look":
                    // Both axes keep their values for the given frames, then every axis returns to
                    // 0: "move 0 1 5" holds Vertical at 1 for five frames.
                    Input.axes[words[0] == "move" ? "Horizontal" : "Mouse X"] = Number(1, 0);
                    Input.axes[words[0] == "move" ? "Vertical" : "Mouse Y"] = Number(2, 0);
                    Frames(Number(3, 1));
                    Input.axes.Clear();
                    break;
                case "wait":
                    // Seconds become frames at 0.02 s each: "wait 2" runs 100 frames, and Frames
                    // rounds the count.
                    Frames(Number(1, 0) / Time.deltaTime);
                    break;
                case "remote" when words[1] == "join":
                    // Client 1 must connect first so that ConnectedClients[1] exists; the RPC then
                    // comes from client 1 as the owner of that player.
                    networkManager.ConnectClient(1);
                    networkManager.SendServerRpc(1, networkManager.ConnectedClients[1].PlayerObject.GetComponent<Player>(), "SpawnCharacterServerRpc");
                    break;
                case "remote" when words[1] == "move":
                    // Sent as client 1, so the ownership check passes only for client 1's own
                    // character; y is always 0.
                    networkManager.SendServerRpc(1, CharacterOf(1).GetComponent<CharacterTransform>(), "TransmitPositionServerRpc", new Vector3(Number(2, 0), 0, Number(3, 0)));
                    break;
                case "remote" when words[1] == "shoot":
                    // Client 1 targets the host's character, so the call goes through only if
                    // DamageServerRpc does not require ownership.
                    networkManager.SendServerRpc(1, CharacterOf(0), "DamageServerRpc", Number(2, 0));
                    break;
                case "show":
                    Show();
                    break;
                default:
                    Console.Error.WriteLine($"Unknown command: {line}");
                    break;
            }
        }
        catch (Exception exception)
        {
            // A method called through reflection wraps the script's exception in a
            // TargetInvocationException, so the inner exception is printed instead.
            Console.Error.WriteLine(exception is TargetInvocationException ? exception.InnerException : exception);
        }
    }

    private void Show()
    {
        UnityTransport transport = networkManager.GetComponent<UnityTransport>();
        Console.WriteLine($"canvases: connection {connectionCanvas.activeSelf}, loaded {loadedCanvas.activeSelf}, game {gameCanvas.activeSelf}, menu {menuCanvas.activeSelf}; cursor {Cursor.lockState}");
        Console.WriteLine($"network: {networkManager.mode} {transport.address}:{transport.port}; Health {healthText.text}, Eliminations {eliminationsText.text}");

        foreach (Player player in Object.FindObjectsByType<Player>(FindObjectsSortMode.None))
            Console.WriteLine($"player {player.OwnerClientId}: {player.eliminations.Value} eliminations");

        foreach (Character character in Object.FindObjectsByType<Character>(FindObjectsSortMode.None))
        {
            Transform transform = character.transform;
            Console.WriteLine($"character {character.OwnerClientId}: at {transform.position}, yaw {transform.eulerAngles.y:0.#}, pitch {character.characterView.cameraTransform.localEulerAngles.x:0.#}, {character.GetComponent<Animator>().state}; model at {transform.children[1].position}");
        }

        foreach (ItemPickup pickup in Object.FindObjectsByType<ItemPickup>(FindObjectsSortMode.None))
        {
            NetworkInventoryItem item = pickup.networkInventoryItem.Value;
            Console.WriteLine($"pickup: {item.GetInventoryItem().item.name} x{item.amount} at {pickup.transform.position}");
        }
    }

    private static void Frames(float count)
    {
        // MathF.Round rounds halves to even, so a count of 2.5 runs 2 frames and 3.5 runs 4; the
        // loop also stops as soon as the game quits.
        for (int i = 0; i < MathF.Round(count) && !Application.quit; i++) Engine.Frame();
    }

    private static GameObject Prefab(string name) => new GameObject(name) { isPrefab = true };

    private static GameObject Child(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    private static TMP_Text Text(string name, GameObject canvas, string text)
    {
        TMP_Text component = Child(name, canvas).AddComponent<TMP_Text>();
        component.text = text;
        return component;
    }

    // Private [SerializeField] fields are set by reflection, as Unity's serializer sets them
    private static T Wire<T>(T component, params object[] fields)
    {
        // A name that is not a non-public instance field of T makes GetField return null, so
        // SetValue throws; a value of the wrong type throws too.
        for (int i = 0; i < fields.Length; i += 2)
            typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, fields[i + 1]);

        return component;
    }
}
