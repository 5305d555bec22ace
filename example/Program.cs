// The start: it does the engine's part in place of Unity. It builds the game's one scene in code (engine scenes are
// not written; plain boxes stand for the art), runs frames and plays the commands read from standard input.
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    const string Help = "commands: click NAME | type NAME TEXT | look NAME|x,y,z | press Interaction|Drop|BuildMode | key KEY [SECONDS] | wait SECONDS | show";

    static bool quit;

    static Program() => Application.quitting += () => quit = true;

    public static void Main()
    {
        Start();
        for (string line; !quit && (line = Console.ReadLine()) != null;) Play(line);
    }

    // builds the scene afresh and runs its first frames
    public static void Start()
    {
        quit = false;
        Application.sceneBuilders = new Action[] { BuildScene };
        Application.LoadLevel(0);
        Engine.RunFrame();
        Engine.RunFrame();
    }

    // plays one command; false once the game has quit
    public static bool Play(string line)
    {
        Play(line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries));
        return !quit;
    }

    static void Play(string[] words)
    {
        float seconds = 0;
        switch (words.FirstOrDefault())
        {
            case "click" when words.Length == 2:
                Button button = GameObject.Find(words[1])?.GetComponent<Button>();
                if (button == null || !button.enabled) Console.WriteLine("no button " + words[1]);
                else button.onClick.Invoke();
                break;
            case "type" when words.Length == 3:
                TMP_InputField field = GameObject.Find(words[1])?.GetComponent<TMP_InputField>();
                if (field == null) Console.WriteLine("no input field " + words[1]);
                else field.text = words[2];
                break;
            case "look" when words.Length == 2:
                Look(words[1]);
                break;
            case "press" when words.Length == 2:
                Input.Press(words[1]);
                break;
            case "key" when words.Length >= 2 && (words.Length == 2 || float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)):
                Input.Press(words[1], seconds);
                break;
            case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds):
                break;
            case "show" when words.Length == 1:
                Engine.RunFrame();
                Show();
                return;
            default:
                Console.WriteLine(Help);
                return;
        }
        for (int frame = 0; frame < Math.Max(1, (int)Math.Round(seconds / Time.fixedDeltaTime)); frame++) Engine.RunFrame();
    }

    static PlayerBehaviour LocalPlayer() => Object.FindObjectsOfType<PlayerBehaviour>().FirstOrDefault(player => player.IsOwner);

    // what mouse and movement do in the game: the player steps to 3 m from the target and aims the camera at it
    static void Look(string target)
    {
        PlayerBehaviour player = LocalPlayer();
        Vector3? aim = player == null ? null : Aim(target, player.transform.position);
        if (aim is not Vector3 point)
        {
            Console.WriteLine(player == null ? "no player" : "nothing named " + target);
            return;
        }
        Vector3 away = player.transform.position - point;
        away.y = 0;
        away = away.magnitude < 0.01f ? new Vector3(0, 0, -1) : away.normalized;
        player.transform.position = new Vector3(point.x, 0, point.z) + away * 3;
        player.transform.rotation = Quaternion.Euler(new Vector3(0, MathF.Atan2(-away.x, -away.z) * 180 / MathF.PI, 0));
        Transform cameraRoot = player.transform.Find("PlayerCameraRoot");
        cameraRoot.localRotation = Quaternion.Euler(new Vector3(MathF.Atan2(cameraRoot.position.y - point.y, 3) * 180 / MathF.PI, 0, 0));
    }

    // x,y,z, or the box of the nearest active object whose name starts with the target (an item in hand aside)
    static Vector3? Aim(string target, Vector3 from)
    {
        float[] xyz = target.Split(',').Select(n => float.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN).ToArray();
        if (xyz.Length == 3 && !xyz.Any(float.IsNaN)) return new Vector3(xyz[0], xyz[1], xyz[2]);
        GameObject found = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .Where(g => g.name.StartsWith(target) && g.GetComponent<ObjectBehaviour>()?.IsHeld() != true)
            .OrderBy(g => Vector3.Distance(g.transform.position, from)).FirstOrDefault();
        BoxCollider box = found?.transform.GetComponentInChildren<BoxCollider>();
        return found == null ? null : box != null ? box.transform.position + box.center : found.transform.position;
    }

    // what the screen shows
    static void Show()
    {
        NetworkManager network = NetworkManager.Singleton;
        UnityTransport.ConnectionAddressData address = network.GetComponent<UnityTransport>().ConnectionData;
        string mode = !network.IsListening ? "off" : network.IsHost ? "host" : network.IsServer ? "server" : $"client of {address.Address}:{address.Port}";
        Console.WriteLine($"{(GameObject.Find("Menu") != null ? "menu" : "game")}, network: {mode}, full screen: {(Screen.fullScreen ? "on" : "off")}");
        PlayerBehaviour player = LocalPlayer();
        if (player != null)
        {
            Transform canvas = player.transform.Find("PlayerCanvas");
            Console.WriteLine($"player at {player.transform.position}, bolts: {canvas.Find("BoltCounter").GetComponent<TextMeshProUGUI>().text}");
            if (canvas.Find("InteractionText").GetComponent<TextMeshProUGUI>().enabled) Console.WriteLine("interaction text");
            if (canvas.Find("BuildMode").gameObject.activeSelf) Console.WriteLine("build mode");
            Transform blueprints = player.transform.Find("Blueprints");
            foreach (Transform blueprint in Enumerable.Range(0, blueprints.childCount).Select(blueprints.GetChild).Where(b => b.gameObject.activeSelf))
            {
                TextMeshProUGUI cost = blueprint.Find("Canvas").Find("Cost").Find("CostLabel").GetComponent<TextMeshProUGUI>();
                Console.WriteLine($"{blueprint.gameObject.name}, cost {cost.text} {(cost.color.Equals(Color.red) ? "red" : "white")}");
            }
        }
        foreach (ObjectBehaviour item in Object.FindObjectsOfType<ObjectBehaviour>())
        {
            Console.WriteLine($"{(item.IsHeld() ? "held " : "")}{item.gameObject.name} at {item.transform.position}");
        }
        foreach (MachineBehaviour machine in Object.FindObjectsOfType<MachineBehaviour>())
        {
            Transform canvas = machine.transform.Find("Canvas");
            GameObject energy = canvas.Find("CurEnergyLabel").gameObject;
            Slider progress = canvas.Find("ProgressBar").GetComponent<Slider>();
            Console.WriteLine($"{machine.gameObject.name} at {machine.transform.position}"
                + (energy.activeSelf ? ", energy " + energy.GetComponent<TextMeshProUGUI>().text : "")
                + (canvas.Find("NoEnergy").GetComponent<SpriteRenderer>().enabled ? ", no energy" : "")
                + (progress.gameObject.activeSelf ? $", progress {progress.value}/{progress.maxValue}" : ""));
        }
        foreach (GeneratorBehaviour generator in Object.FindObjectsOfType<GeneratorBehaviour>())
        {
            Console.WriteLine($"{generator.gameObject.name} at {generator.transform.position}");
        }
    }

    static GameObject Node(string name, GameObject parent = null, Vector3 position = default, string tag = "Untagged", bool active = true)
    {
        GameObject node = new GameObject(name) { tag = tag };
        node.transform.SetParent(parent?.transform);
        node.transform.localPosition = position;
        node.SetActive(active);
        return node;
    }

    static GameObject Box(string name, GameObject parent, Vector3 position, float size, string tag)
    {
        GameObject box = Node(name, parent, position, tag);
        box.AddComponent<BoxCollider>().size = new Vector3(size, size, size);
        return box;
    }

    // a component with its serialized fields set, as the editor would: name, value, name, value, ...
    static T Add<T>(GameObject gameObject, params object[] fields) where T : Component
    {
        T component = gameObject.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2) Engine.SetField(component, (string)fields[i], fields[i + 1]);
        return component;
    }

    static GameObject Item(int id, string name)
    {
        GameObject item = Engine.NewPrefab(name);
        Add<ObjectBehaviour>(item, "objectIndex", id);
        item.AddComponent<FollowTransform>();
        item.AddComponent<NetworkObject>();
        Box("Model", item, new Vector3(0, 0.25f, 0), 0.5f, "Object").layer = LayerMask.NameToLayer("Objects");
        return item;
    }

    static GameObject Machine(int id, string name)
    {
        GameObject machine = Engine.NewPrefab(name);
        machine.AddComponent<NetworkObject>();
        Add<MachineBehaviour>(machine, "machineId", id);
        Box("Model", machine, new Vector3(0, 1, 0), 2, "Machine");
        GameObject canvas = Node("Canvas", machine, new Vector3(0, 2.5f, 0));
        Node("CurEnergyLabel", canvas).AddComponent<TextMeshProUGUI>();
        Node("ProgressBar", canvas, active: false).AddComponent<Slider>();
        Node("NoEnergy", canvas).AddComponent<SpriteRenderer>();
        Node("OutputPos", machine, new Vector3(1.5f, 0, 0));
        return machine;
    }

    static GameObject Generator(int id, string name, float range)
    {
        GameObject generator = Engine.NewPrefab(name);
        generator.AddComponent<NetworkObject>();
        Add<GeneratorBehaviour>(generator, "generatorId", id);
        Box("Model", generator, new Vector3(0, 0.5f, 0), 1, "Generator");
        Add<DecalProjector>(Node("DecalProjector", generator, tag: "Decal"), "size", new Vector3(range * 2, range * 2, 1));
        return generator;
    }

    static void BuildScene()
    {
        GameObject ore = Item(0, "Ore"), ingot = Item(1, "Ingot");
        ItemClass[] items =
        {
            new ItemClass { itemName = "Ore", itemId = 0, itemValue = 5, isRefinable = true, refiningTime = 2, refinedObjectId = 1, itemPrefab = ore },
            new ItemClass { itemName = "Ingot", itemId = 1, itemValue = 20, itemPrefab = ingot },
        };
        MachineClass[] machines =
        {
            new MachineClass { machineName = "Sell Counter", machineId = 0, machineCost = 20, machineEnergyCost = 0, machinePrefab = Machine(0, "Sell Counter") },
            new MachineClass { machineName = "Refinery", machineId = 1, machineCost = 10, machineEnergyCost = 10, machinePrefab = Machine(1, "Refinery") },
            new MachineClass { machineName = "Assembler", machineId = 2, machineCost = 30, machineEnergyCost = 20, machinePrefab = Machine(2, "Assembler") },
        };
        GeneratorClass[] generators =
        {
            new GeneratorClass { generatorName = "Small Generator", generatorId = 0, generatorCost = 10, generatorRange = 6, generatorEnergy = 10, generatorPrefab = Generator(0, "Small Generator", 6) },
            new GeneratorClass { generatorName = "Large Generator", generatorId = 1, generatorCost = 25, generatorRange = 10, generatorEnergy = 20, generatorPrefab = Generator(1, "Large Generator", 10) },
        };

        GameObject player = Engine.NewPrefab("Player");
        player.AddComponent<NetworkObject>();
        player.AddComponent<PlayerBehaviour>();
        Add<PlayerNetwork>(player, "spawnedObjectPrefab", ore.transform);
        GameObject cameraRoot = Node("PlayerCameraRoot", player, new Vector3(0, 1.5f, 0));
        cameraRoot.AddComponent<Camera>().enabled = false;
        cameraRoot.AddComponent<AudioListener>().enabled = false;
        Node("ItemHolder", cameraRoot, new Vector3(0, 0, 1));
        Node("DropPos", player, new Vector3(0, 0, 1.5f));
        GameObject playerCanvas = Node("PlayerCanvas", player);
        Node("InteractionText", playerCanvas).AddComponent<TextMeshProUGUI>().text = "Interact";
        Node("BoltCounter", playerCanvas).AddComponent<TextMeshProUGUI>();
        Node("BuildMode", playerCanvas, active: false);
        GameObject blueprints = Node("Blueprints", player);
        string[] names = { "Sell Counter", "Refinery", "Small Generator", "Large Generator", "Assembler" };
        for (int i = 0; i < names.Length; i++)
        {
            GameObject blueprint = Node("Blueprint " + names[i], blueprints, active: false);
            // the code fills the first four cost labels
            Node("CostLabel", Node("Cost", Node("Canvas", blueprint))).AddComponent<TextMeshProUGUI>().text = i == 4 ? machines[2].machineCost.ToString() : "";
            if (i == 2 || i == 3) Node("DecalProjector", blueprint).AddComponent<DecalProjector>();
        }

        Node("Ground", null, new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
        Node("MenuCamera").AddComponent<Camera>();
        GameObject canvas = Node("Canvas");
        canvas.AddComponent<Canvas>().enabled = false;
        GameObject menu = Node("Menu", canvas);
        Node("IPInput", menu).AddComponent<TMP_InputField>();
        NetworkManagerUI menuUI = menu.AddComponent<NetworkManagerUI>();
        foreach (string button in new[] { "serverBtn", "hostBtn", "clientBtn", "quitBtn" })
        {
            Engine.SetField(menuUI, button, Node(char.ToUpper(button[0]) + button.Substring(1), menu).AddComponent<Button>());
        }

        GameObject networkManager = Node("NetworkManager");
        networkManager.AddComponent<NetworkManager>().PlayerPrefab = player;
        networkManager.AddComponent<UnityTransport>();

        GameObject gameManager = Node("GameManager", tag: "GameManager");
        gameManager.AddComponent<NetworkObject>();
        gameManager.AddComponent<GameManager>();
        Add<MachineManager>(gameManager, "machineClass", machines);
        Add<ItemManager>(gameManager, "itemClass", items);
        Add<GeneratorManager>(gameManager, "generatorClass", generators);

        Object.Instantiate(machines[0].machinePrefab, new Vector3(0, 0, 6), Quaternion.identity).name = "Sell Counter";
        GameObject spawner = Node("Spawner", null, new Vector3(8, 0, 0));
        spawner.AddComponent<NetworkObject>();
        Add<SpawnerBehaviour>(spawner, "spawnLimit", 3, "spawnTime", 2f, "minSpawnPosition", new Vector3(-3, 0, -3), "maxSpawnPosition", new Vector3(3, 0, 3),
            "spawnObjectStruct", new[] { new SpawnObjectStruct { objectId = 0, priority = 3 }, new SpawnObjectStruct { objectId = 1, priority = 1 } });
    }
}
