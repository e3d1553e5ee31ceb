/*
 * Drives the game through a Scene that takes text commands such as "click Host", "move 0 1 30" or
 * "remote shoot 70", through Run one at a time or through Play from a reader. Each test then
 * checks canvases, the cursor, transport settings, health, eliminations, inventory slots and
 * pickups. Private fields of game components are read through reflection helpers, so nothing has
 * to be made public for testing. Most tests start with Host, which returns client 0's character,
 * while "remote" commands act as a second client with id 1.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine's state is static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// xUnit builds a new GameTests for every test method, so each test starts with its own Scene.
    /// </summary>
    private readonly Scene scene = new Scene();

    /// <summary>
    /// Finds a non-public instance field by name on the runtime type; if the field is renamed,
    /// GetField returns null and GetValue throws, failing the test at this line.
    /// </summary>
    private static object Get(object target, string field) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    /// <summary>
    /// Health lives in a private NetworkVariable&lt;float&gt; named "health", and is unwrapped here
    /// so tests can compare plain numbers such as 80 or 95.
    /// </summary>
    private static float Health(Character character) => ((NetworkVariable<float>)Get(character, "health")).Value;

    private static Player PlayerOf(ulong clientId) => NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject.GetComponent<Player>();

    private static ItemPickup[] Pickups() => Object.FindObjectsByType<ItemPickup>(FindObjectsSortMode.None);

    /// <summary>
    /// Enters the address and port, clicks Host and waits 0.1 seconds before running the extra
    /// commands; the result is null whenever hosting did not start.
    /// </summary>
    private Character Host(params string[] commands)
    {
        foreach (string command in new[] { "code 127.0.0.1", "port 7777", "click Host", "wait 0.1" }.Concat(commands)) scene.Run(command);
        return Scene.CharacterOf(0);
    }

    [Fact]
    public void HostStartsTheGame()
    {
        Assert.NotNull(Host());
        Assert.False(scene.connectionCanvas.activeSelf);
        Assert.True(scene.loadedCanvas.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        UnityTransport transport = NetworkManager.Singleton.GetComponent<UnityTransport>();
        Assert.Equal(("127.0.0.1", (ushort)7777), (transport.address, transport.port));
        Assert.Equal(("100", "0"), (scene.healthText.text, scene.eliminationsText.text));
    }

    /// <summary>
    /// Without a port, clicking Host leaves the connection screen up, and an immediate full Host
    /// still yields null. Only after 5 seconds does hosting succeed, and a later extra click must
    /// not add a second Player.
    /// </summary>
    [Fact]
    public void HostNeedsAPortAndWaitsOutItsCooldown()
    {
        scene.Run("click Host");
        Assert.True(scene.connectionCanvas.activeSelf);
        Assert.Null(Host());
        scene.Run("wait 5");
        Host("click Host", "wait 0.1");
        Assert.Single(Object.FindObjectsByType<Player>(FindObjectsSortMode.None));
    }

    [Fact]
    public void JoinStartsAClient()
    {
        foreach (string command in new[] { "code 127.0.0.1", "port 7778", "click Join" }) scene.Run(command);
        UnityTransport transport = NetworkManager.Singleton.GetComponent<UnityTransport>();
        Assert.Equal(("client", "127.0.0.1", (ushort)7778), (NetworkManager.Singleton.mode, transport.address, transport.port));
        Assert.False(scene.connectionCanvas.activeSelf);
        Assert.True(scene.loadedCanvas.activeSelf);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        // Play runs one command per line, so the Host click after Quit must have no effect and the
        // manager stays offline.
        scene.Play(new StringReader("click Quit\nport 7777\nclick Host\n"));
        Assert.Equal("offline", NetworkManager.Singleton.mode);
    }

    [Fact]
    public void EscapeTogglesTheMenuAndLeaveEndsTheGame()
    {
        // Escape does nothing before a game starts; in game it opens the menu and frees the
        // cursor, and a second Escape closes it again. Leave must then despawn every
        // NetworkObject, detach the camera and show the connection screen.
        scene.Run("key Escape");
        Assert.False(scene.menuCanvas.activeSelf);
        Host("key Escape");
        Assert.Equal((true, false, CursorLockMode.None), (scene.menuCanvas.activeSelf, scene.gameCanvas.activeSelf, Cursor.lockState));
        scene.Run("key Escape");
        Assert.Equal((false, true, CursorLockMode.Locked), (scene.menuCanvas.activeSelf, scene.gameCanvas.activeSelf, Cursor.lockState));
        scene.Run("click Leave");
        Assert.Equal("offline", NetworkManager.Singleton.mode);
        Assert.Empty(Object.FindObjectsByType<NetworkObject>(FindObjectsSortMode.None));
        Assert.Null(Camera.main.transform.parent);
        Assert.True(scene.connectionCanvas.activeSelf);
        Assert.False(scene.loadedCanvas.activeSelf);
    }

    [Fact]
    public void AxesMoveTheCharacterAndSpaceJumps()
    {
        // One frame of forward input gives a small positive z velocity. Thirty frames reach full
        // speed, 6.5 to three decimals, and half a second without input stops. Twenty-five frames
        // of Space lift the character above 0.5, and after a second it is grounded at y = 0.
        Character character = Host("move 0 1");
        CharacterController controller = character.GetComponent<CharacterController>();
        Assert.InRange(controller.velocity.z, 0.1f, 6);
        scene.Run("move 0 1 30");
        Assert.Equal(6.5f, controller.velocity.magnitude, 3);
        scene.Run("wait 0.5");
        Assert.Equal(Vector3.zero, controller.velocity);
        scene.Run("key Space 25");
        Assert.True(character.transform.position.y > 0.5f);
        scene.Run("wait 1");
        Assert.Equal(0, character.transform.position.y);
        Assert.True(controller.isGrounded);
    }

    [Fact]
    public void MouseTurnsTheCharacterAndPitchesItsCamera()
    {
        // look 10 5 yields yaw 20 and pitch -10, so input is doubled and vertical input inverted.
        // look 0 -100 would add 200 to -10, but the camera stops at 80.
        Character character = Host("look 10 5");
        Assert.Equal(20, character.transform.eulerAngles.y);
        Assert.Equal(-10, character.characterView.cameraTransform.localEulerAngles.x);
        scene.Run("look 0 -100");
        Assert.Equal(80, character.characterView.cameraTransform.localEulerAngles.x);
    }

    [Fact]
    public void AnimationFollowsMovement()
    {
        Animator animator = Host().GetComponent<Animator>();
        // Each command starts from the state left by the one before, so the order of the pairs
        // matters.
        foreach ((string command, string state) in new[] { ("move 0 1 20", "Run"), ("move 0 -1 30", "Back"), ("move -1 0 30", "Left"), ("move 1 0 30", "Right"), ("wait 1", "Idle"), ("key Space 10", "Floating") })
        {
            scene.Run(command);
            Assert.Equal(state, animator.state);
        }
    }

    [Fact]
    public void RemoteCharacterGlidesToItsPosition()
    {
        // After 0.02 s the remote character is only partway to z = 4, and after 1 s it is within
        // 0.001 of (3, 0, 4). A spawn request sent by client 1 on the host's Player must not
        // create a third character.
        Host("remote join", "remote move 3 4", "wait 0.02");
        Character remote = Scene.CharacterOf(1);
        Assert.InRange(remote.transform.position.z, 0.1f, 3.9f);
        scene.Run("wait 1");
        Assert.True((remote.transform.position - new Vector3(3, 0, 4)).magnitude < 0.001f);
        NetworkManager.Singleton.SendServerRpc(1, PlayerOf(0), "SpawnCharacterServerRpc");
        Assert.Equal(2, Object.FindObjectsByType<Character>(FindObjectsSortMode.None).Length);
    }

    [Fact]
    public void WeaponEliminatesTheRemoteCharacter()
    {
        Character character = Host("remote join");
        // Places the remote two units straight ahead of the host, at the same x, so the shots
        // land.
        scene.Run($"remote move {character.transform.position.x} 2");
        Character remote = Scene.CharacterOf(1);
        scene.Run("wait 1");
        scene.Run("key Alpha1");
        // Seventy-five frames of firing remove 20 health and pitch the camera upward, which shows
        // as a negative x angle.
        scene.Run("key Mouse0 75");
        Assert.Equal(80, Health(remote));
        Assert.True(character.characterView.cameraTransform.localEulerAngles.x < 0);
        // Fires for at most 500 frames, stopping once the remote object is destroyed, since a
        // destroyed Unity object converts to false.
        for (int frame = 0; frame < 500 && remote; frame++) scene.Run("key Mouse0");
        Assert.False(remote);
        Assert.Equal("1", scene.eliminationsText.text);
        // The respawn comes between 2.9 and 3.1 seconds after the elimination.
        scene.Run("wait 2.9");
        Assert.Null(Scene.CharacterOf(1));
        scene.Run("wait 0.2");
        Assert.NotNull(Scene.CharacterOf(1));
    }

    [Fact]
    public void HostIsEliminatedAndComesBack()
    {
        // Damage of 30 then 70 takes the host from 100 to 0. The camera is detached and client 1
        // is credited. After 3.1 s the character returns with full health and the camera back on
        // its view.
        Host("remote join", "remote shoot 30");
        Assert.Equal("70", scene.healthText.text);
        scene.Run("remote shoot 70");
        Assert.Null(Scene.CharacterOf(0));
        Assert.Null(Camera.main.transform.parent);
        Assert.Equal(1, PlayerOf(1).eliminations.Value);
        scene.Run("wait 3.1");
        Assert.Equal(Scene.CharacterOf(0).characterView.cameraTransform, Camera.main.transform.parent);
        Assert.Equal("100", scene.healthText.text);
    }

    [Fact]
    public void SyringeHealsWhenItsCooldownEnds()
    {
        // After 20 damage the syringe is used and Alpha1 pressed; health stays 80 until the
        // 1-second cooldown ends, then rises by 15. The syringe stays equipped, and a second use
        // stops at 100.
        Character character = Host("remote join", "remote shoot 20", "key Alpha2", "key Mouse0", "key Alpha1");
        Assert.Equal(80, Health(character));
        scene.Run("wait 1");
        Assert.Equal(95, Health(character));
        Assert.Same(scene.syringe, ((InventoryItem)Get(character.GetComponent<Inventory>(), "equippedItem")).item);
        scene.Run("key Mouse0");
        scene.Run("wait 1");
        Assert.Equal(100, Health(character));
    }

    [Fact]
    public void QDropsTheSelectedItemAndFPicksItUp()
    {
        // Q with nothing selected drops nothing. After Alpha1, Q drops the weapon 2.5 units along
        // the camera's forward direction and empties slot 0. F while turned 90 degrees away leaves
        // the pickup; F after turning back takes it.
        Character character = Host("key Q", "key Alpha1", "key Q");
        Transform camera = character.characterView.cameraTransform;
        ItemPickup pickup = Assert.Single(Pickups());
        InventoryItem item = pickup.networkInventoryItem.Value.GetInventoryItem();
        Assert.Equal((scene.weapon, 1), (item.item, item.amount));
        Assert.True((camera.position + camera.forward * 2.5f - pickup.transform.position).magnitude < 0.001f);
        Assert.Null(((InventoryItem[])Get(character.GetComponent<Inventory>(), "inventory"))[0]);
        scene.Run("look 90 0");
        scene.Run("key F");
        Assert.True(pickup);
        scene.Run("look -90 0");
        scene.Run("key F");
        Assert.False(pickup);
        Assert.Same(scene.weapon, ((InventoryItem[])Get(character.GetComponent<Inventory>(), "inventory"))[0].item);
    }

    [Fact]
    public void PickupKeepsWhatAFullInventoryLeaves()
    {
        // The syringe is dropped, then the inventory is refilled directly, so F can take only part
        // of the pickup and 2 units stay on the ground.
        Inventory inventory = Host("key Alpha2", "key Q").GetComponent<Inventory>();
        inventory.AddItem(new InventoryItem(scene.syringe, 2));
        inventory.AddItem(new InventoryItem(scene.weapon, 1));
        scene.Run("key F");
        Assert.Equal(2, Assert.Single(Pickups()).networkInventoryItem.Value.amount);
    }

    [Fact]
    public void ModelFollowsItsCharacter()
    {
        Transform character = Host("move 1 1 20", "look 15 0").transform;
        // The model is the character's second child, and it must match the character's position
        // and yaw after moving and turning.
        Transform model = character.children[1];
        Assert.True((character.position - model.position).magnitude < 0.001f);
        Assert.Equal(character.eulerAngles.y, model.eulerAngles.y);
    }

    [Fact]
    public void AddItemFillsStacksThenFreeSlots()
    {
        // The amounts imply three slots and syringe stacks of 3. 2 goes to slot 0; the next 2
        // fills slot 0 to 3 and puts 1 in slot 1; the weapon takes slot 2; of 4 more, 2 top up
        // slot 1 and 2 come back.
        Inventory inventory = new GameObject("Inventory").AddComponent<Inventory>();
        Assert.Null(inventory.AddItem(new InventoryItem(scene.syringe, 2)));
        Assert.Null(inventory.AddItem(new InventoryItem(scene.syringe, 2)));
        Assert.Null(inventory.AddItem(new InventoryItem(scene.weapon, 1)));
        InventoryItem left = inventory.AddItem(new InventoryItem(scene.syringe, 4));
        Assert.Equal((scene.syringe, 2), (left.item, left.amount));
        InventoryItem[] slots = (InventoryItem[])Get(inventory, "inventory");
        Assert.Equal(new[] { 3, 3, 1 }, slots.Select(slot => slot.amount));
        Assert.Same(scene.weapon, slots[2].item);
    }

    [Fact]
    public void NetworkInventoryItemComesBackFromANetworkVariable()
    {
        // Stored in a NetworkVariable, the value must convert back to the same item and amount.
        NetworkVariable<NetworkInventoryItem> variable = new NetworkVariable<NetworkInventoryItem>();
        variable.Value = new NetworkInventoryItem(scene.syringe, 2);
        InventoryItem item = variable.Value.GetInventoryItem();
        Assert.Equal((scene.syringe, 2), (item.item, item.amount));
    }
}
