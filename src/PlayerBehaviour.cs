/*
 * Runs a networked player's building and interaction each frame. Update works only for the owning
 * client: it reads input, toggles build mode, and casts rays from the camera root to pick up,
 * deliver, drop or place things. The blueprint previews sit in a grid indexed by build type and
 * build index. Start fills their cost labels and generator range decals from the MachineManager
 * and GeneratorManager on the GameManager object. Building and removal go through server RPCs that
 * check and change the bolt count on the GameManager, then spawn or despawn the network object.
 * The held item state is set here on pickup and drop, and outside code can set or clear it through
 * SetHeldItem and ResetHeldItem.
 */
using System.Security.Cryptography;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Unity.Netcode;
using System;
using System.Linq;
using UnityEngine.Rendering.Universal;

public class PlayerBehaviour : NetworkBehaviour
{
    /// <summary>
    /// These are found by child name in Start, and Update relies on them being set.
    /// </summary>
    Transform cameraRoot;
    Transform itemHolder;
    Transform interactionText;
    Transform dropPos;
    Transform heldItem;
    Transform canvas;
    TextMeshProUGUI boltCounterLabel;

    /// <summary>
    /// The row is the build type (0 machines, 1 generators) and the column is the build index.
    /// Start fills [0,0], [0,1], [0,2], [1,0] and [1,1]; [1,2] stays null, which is why the loops
    /// below skip null entries.
    /// </summary>
    GameObject[,] blueprints = new GameObject[2, 3];

    GameManager gameManager;
    [SerializeField] bool isHoldingItem = false;
    [SerializeField] bool buildMode = false;
    int buildIndex = 0;
    int buildType = 0; // 0 for Machines | 1 for Generartors

    private void Start()
    {
        cameraRoot = transform.Find("PlayerCameraRoot");
        itemHolder = cameraRoot.transform.Find("ItemHolder");
        dropPos = transform.Find("DropPos");
        canvas = transform.Find("PlayerCanvas");
        interactionText = canvas.transform.Find("InteractionText");
        boltCounterLabel = canvas.transform.Find("BoltCounter").GetComponent<TMPro.TextMeshProUGUI>();

        if (gameManager == null) // make sure the game master has a game manager instance
        {
            gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        }

        // Children of "Blueprints" are mapped by sibling order: children 0, 1 and 4 are machine
        // previews [0,0], [0,1], [0,2], and children 2 and 3 are generator previews [1,0], [1,1].
        blueprints[0,0] = transform.Find("Blueprints").GetChild(0).gameObject;
        blueprints[0,1] = transform.Find("Blueprints").GetChild(1).gameObject;
        blueprints[1,0] = transform.Find("Blueprints").GetChild(2).gameObject;
        blueprints[1,1] = transform.Find("Blueprints").GetChild(3).gameObject;
        blueprints[0,2] = transform.Find("Blueprints").GetChild(4).gameObject;

        // The cost is written as label text because Update later parses these labels back as
        // integers to compare them with the bolt count.
        float machineCost = gameManager.transform.GetComponent<MachineManager>().GetMachine(0).machineCost;
        blueprints[0, 0].transform.Find("Canvas").transform.Find("Cost").transform.Find("CostLabel").GetComponent<TextMeshProUGUI>().text = machineCost.ToString();
        machineCost = gameManager.transform.GetComponent<MachineManager>().GetMachine(1).machineCost;
        blueprints[0, 1].transform.Find("Canvas").transform.Find("Cost").transform.Find("CostLabel").GetComponent<TextMeshProUGUI>().text = machineCost.ToString();
        
        float generatorRange = gameManager.transform.GetComponent<GeneratorManager>().GetGenerator(0).generatorRange;
        // The decal is twice the range on each side, so a range of 5 gives a 10 by 10 projector
        // that covers the whole diameter around the generator.
        blueprints[1, 0].transform.Find("DecalProjector").GetComponent<DecalProjector>().size = new Vector3(generatorRange * 2, generatorRange * 2, 1);
        float generatorCost = gameManager.transform.GetComponent<GeneratorManager>().GetGenerator(0).generatorCost;
        blueprints[1, 0].transform.Find("Canvas").transform.Find("Cost").transform.Find("CostLabel").GetComponent<TextMeshProUGUI>().text = generatorCost.ToString();
        generatorRange = gameManager.transform.GetComponent<GeneratorManager>().GetGenerator(1).generatorRange;
        blueprints[1, 1].transform.Find("DecalProjector").GetComponent<DecalProjector>().size = new Vector3(generatorRange * 2, generatorRange * 2, 1);
        generatorCost = gameManager.transform.GetComponent<GeneratorManager>().GetGenerator(1).generatorCost;
        blueprints[1, 1].transform.Find("Canvas").transform.Find("Cost").transform.Find("CostLabel").GetComponent<TextMeshProUGUI>().text = generatorCost.ToString();
    }

    void Update()
    {
        // Non-owner copies of this player do no input or raycasting.
        if (!IsOwner) { return; }

        // The prompt is hidden every frame and shown again below only while the ray hits something
        // interactable, so it goes away as soon as the player looks off it.
        interactionText.GetComponent<TextMeshProUGUI>().enabled = false;
        canvas.transform.Find("BuildMode").gameObject.SetActive(buildMode);

        // The lookup is repeated here so the reference is filled before the bolt count is read.
        if (gameManager == null) // make sure the game master has a game manager instance
        {
            gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        }

        boltCounterLabel.text = gameManager.GetBoltAmmount().ToString();

        if ( Input.GetButtonDown("BuildMode") )
        {
            buildMode = !buildMode;
        }

        // On Escape the host first shuts the NetworkManager down, and then any instance reloads
        // the current scene.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if(IsHost)
            {
                GameObject networkManagerobj = GameObject.Find("NetworkManager");
                networkManagerobj.GetComponent<NetworkManager>().Shutdown();
            }
            Application.LoadLevel(Application.loadedLevel);
        }

        if(buildMode)
        {
            // Projectors on objects tagged "Decal" show only while build mode is on.
            GameObject[] decalObjects = GameObject.FindGameObjectsWithTag("Decal");
            for(int i = 0; i < decalObjects.Length; i++)
            {
                decalObjects[i].GetComponent<DecalProjector>().enabled = true;
            }

            foreach (GameObject bluePrint in blueprints)
            {
                if(bluePrint != null)
                {
                    // The label text is read as the cost. With a cost of 50 and 40 bolts the label
                    // turns red; with 50 bolts it stays white, because the check is strictly
                    // greater than.
                    if (Convert.ToInt32(bluePrint.transform.Find("Canvas").transform.Find("Cost").transform.Find("CostLabel").GetComponent<TextMeshProUGUI>().text) > gameManager.GetBoltAmmount())
                    {
                        bluePrint.transform.Find("Canvas").transform.Find("Cost").transform.Find("CostLabel").GetComponent<TextMeshProUGUI>().color = Color.red;
                    }
                    else
                    {
                        bluePrint.transform.Find("Canvas").transform.Find("Cost").transform.Find("CostLabel").GetComponent<TextMeshProUGUI>().color = Color.white;
                    }
                }
            }
        }
        else
        {
            GameObject[] decalObjects = GameObject.FindGameObjectsWithTag("Decal");
            for (int i = 0; i < decalObjects.Length; i++)
            {
                decalObjects[i].GetComponent<DecalProjector>().enabled = false;
            }
        }

            // Keys 1, 2 and 5 pick machines 0, 1 and 2, and keys 3 and 4 pick generators 0 and 1.
            // The choice is kept even outside build mode.
            if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            buildType = 0;
            buildIndex = 0;
        } 
        else if(Input.GetKeyDown(KeyCode.Alpha2))
        {
            buildType = 0;
            buildIndex = 1;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            buildType = 0;
            buildIndex = 2;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            buildType = 1;
            buildIndex = 0;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            buildType = 1;
            buildIndex = 1;
        }

        // Every preview is hidden and then only the selected one is shown, so at most one is
        // visible at a time.
        if(buildMode)
        {
            foreach (GameObject bluePrint in blueprints)
            {
                if (bluePrint != null)
                {
                    bluePrint.SetActive(false);
                }
            }
            blueprints[buildType, buildIndex].SetActive(true);
        }
        else
        {
            foreach (GameObject bluePrint in blueprints)
            {
                if (bluePrint != null)
                {
                    bluePrint.SetActive(false);
                }
            }
        }

        

        RaycastHit hit;
        Debug.DrawRay(cameraRoot.position, (cameraRoot.forward * 5), Color.red);
        // This first ray reaches 5 units on any layer and handles interaction, removal and
        // dropping.
        if (Physics.Raycast(cameraRoot.position, cameraRoot.forward, out hit, 5f))
        {
            if(!buildMode)
            {
                // If the ray hits an object/transform with tag "Object"
                if (hit.transform.tag == "Object")
                {
                    // check if the object is held already
                    if (!hit.transform.parent.GetComponent<ObjectBehaviour>().IsHeld())
                    {
                        // if not, show text to pickup the object
                        interactionText.GetComponent<TextMeshProUGUI>().enabled = true;
                        // if the player interacts with the object
                        if (Input.GetButtonDown("Interaction") && !isHoldingItem)
                        {
                            // The tagged collider is a child, and the parent carries
                            // ObjectBehaviour and FollowTransform. Marking it held makes the
                            // IsHeld check reject it for later pickups, and FollowTransform then
                            // keeps it at the item holder using the item's own offsets.
                            heldItem = hit.transform.parent;
                            isHoldingItem = true;
                            heldItem.transform.GetComponent<ObjectBehaviour>().SetHeldState(true);
                            heldItem.transform.GetComponent<FollowTransform>().SetTargetTransform(itemHolder.transform, heldItem.GetComponent<ObjectBehaviour>().GetPositionOffset(), heldItem.GetComponent<ObjectBehaviour>().GetRotationOffSet());
                        }
                    }
                }
                // if the ray hits the machine
                else if (hit.transform.tag == "Machine")
                {
                    interactionText.GetComponent<TextMeshProUGUI>().enabled = true;
                    if (Input.GetButtonDown("Interaction") && isHoldingItem)
                    {
                        // This player's NetworkObject and the GameManager go to the machine.
                        // heldItem is not cleared here, so any change to the held state after
                        // delivery is left to MachineBehaviour.
                        hit.transform.parent.GetComponent<MachineBehaviour>().Interact(heldItem.transform, GetComponent<NetworkObject>(), gameManager);
                        Debug.Log(gameManager.OwnerClientId.ToString() + " | Bolts: " + gameManager.GetBoltAmmount());
                    }
                }
                else if (hit.transform.tag == "Generator")
                {
                    interactionText.GetComponent<TextMeshProUGUI>().enabled = true;
                    if (Input.GetButtonDown("Interaction"))
                    {
                        // Generators can be used without holding an item.
                        hit.transform.parent.GetComponent<GeneratorBehaviour>().Interact();
                    }
                }
            }
            else
            {
                // In build mode, pressing Drop on a machine or generator whose parent has a
                // NetworkObject asks the server to remove it.
                if (hit.transform.tag == "Machine" || hit.transform.tag == "Generator")
                {

                    if(Input.GetButtonDown("Drop") && hit.transform.parent.GetComponent<NetworkObject>() != null)
                    {
                        DestroyObject(hit.transform.parent.GetComponent<NetworkObject>());
                    }
                }
            }
            // GetButton fires every frame the button is held, so the item drops as soon as the
            // ground ray hits. This sits inside the first ray's hit branch, so dropping also needs
            // that ray to hit something within 5 units.
            if (Input.GetButton("Drop") && isHoldingItem)
            {
                // The ray starts 10 units above the drop position and casts 30 units down while
                // ignoring the "Objects" layer, so the item lands on the surface and not on other
                // items. For example, from y=0 it starts at y=10 and reaches down to y=-20.
                Vector3 dropPoint = new Vector3(dropPos.position.x, dropPos.position.y + 10, dropPos.position.z);

                Debug.DrawRay(dropPoint, Vector3.down * 5, Color.red, 1);
                RaycastHit dropHit;
                if (Physics.Raycast(dropPoint, Vector3.down, out dropHit, 30f, ~LayerMask.GetMask("Objects")))
                {
                    Debug.DrawRay(dropHit.point, Vector3.up * 5, Color.green);
                    heldItem.transform.GetComponent<ObjectBehaviour>().SetHeldState(false);
                    isHoldingItem = false;
                    // The item is placed one unit above the hit along the player's up axis and
                    // turned to the player's yaw only, so it stands upright.
                    heldItem.transform.position = dropHit.point + transform.up;
                    heldItem.transform.rotation = Quaternion.Euler(new Vector3(0, transform.localEulerAngles.y, 0));
                    // Following is cleared before the reference is dropped, or the item would stay
                    // attached to the holder.
                    heldItem.transform.GetComponent<FollowTransform>().ResetTargetTransform();
                    heldItem.transform.GetComponent<FollowTransform>().SetTransform();
                    heldItem = null;
                }
            }
        }

        // Layer mask 1 limits this 8-unit ray to the Default layer, which is used for placing
        // previews.
        if (Physics.Raycast(cameraRoot.position, cameraRoot.forward, out hit, 8f, 1))
        {
            if (buildMode)
            {
                // Previews can't be placed on items, machines or generators, so those hits leave
                // the preview where it was last shown.
                if (hit.transform.tag != "Object" && hit.transform.tag != "Machine" && hit.transform.tag != "Generator")
                {
                    blueprints[buildType, buildIndex].gameObject.SetActive(true);
                    blueprints[buildType, buildIndex].transform.position = hit.point;
                    if (Input.GetButtonDown("Interaction"))
                    {
                        BuildObject(buildType, buildIndex, hit.point);
                    }
                }


            }
            
        }
        else
        {
            // When nothing is hit within range the selected preview is hidden.
            if(buildMode) { blueprints[buildType, buildIndex].gameObject.SetActive(false); }
        }
    }

    /// <summary>
    /// Clears only this player's record and does nothing to the item object itself.
    /// </summary>
    public void ResetHeldItem()
    {
        heldItem = null;
        isHoldingItem = false;
    }

    public void SetHeldItem(Transform heldObject)
    {
        heldItem = heldObject;
        isHoldingItem = true;
    }

    private void BuildObject(int buildType, int buildIndex, Vector3 spawnPoint)
    {
        // Build mode ends right away, before the server answers, even if the server then turns the
        // build down for lack of bolts.
        buildMode = false;
        BuildObjectServerRpc( buildType,  buildIndex,  spawnPoint);
    }

    /// <summary>
    /// Any client may call this. On the server the cost is checked against the current bolts: with
    /// 40 bolts and a cost of 50 nothing spawns, and with 60 the object spawns at the hit point
    /// with the player's rotation, leaving 10 bolts.
    /// </summary>
    [ServerRpc(RequireOwnership = false)] // send message from a client to the server
    private void BuildObjectServerRpc(int buildType, int buildIndex, Vector3 spawnPoint)
    {
        GameObject spawnObj = null;
        switch (buildType)
        {
            case 0:
                if(gameManager.GetBoltAmmount() < gameManager.GetComponent<MachineManager>().GetMachine(buildIndex).machineCost)
                {
                    return;
                }
                spawnObj = Instantiate(gameManager.GetComponent<MachineManager>().GetMachine(buildIndex).machinePrefab, spawnPoint, transform.rotation);
                gameManager.AddBolts(-gameManager.GetComponent<MachineManager>().GetMachine(buildIndex).machineCost);
                break;
            case 1:
                if (gameManager.GetBoltAmmount() < gameManager.GetComponent<GeneratorManager>().GetGenerator(buildIndex).generatorCost)
                {
                    return;
                }
                spawnObj = Instantiate(gameManager.GetComponent<GeneratorManager>().GetGenerator(buildIndex).generatorPrefab, spawnPoint, transform.rotation);
                gameManager.AddBolts(-gameManager.GetComponent<GeneratorManager>().GetGenerator(buildIndex).generatorCost);
                break;
            default:
                Destroy(spawnObj);
                return;
        }

        // spawnObj is set here because it is reached only from case 0 or 1.
        spawnObj.GetComponent<NetworkObject>().Spawn(true); // spawn machine on network,  true = destroy with scene
    }

    private void DestroyObject(NetworkObject networkObject)
    {
        // The NetworkObject is passed as a NetworkObjectReference, because RPC parameters must be
        // serializable.
        DestroyObjectServerRpc(networkObject);
    }

    [ServerRpc(RequireOwnership = false)]
    private void DestroyObjectServerRpc(NetworkObjectReference networkObjectReference)
    {
        // TryGet fails when the referenced object is no longer spawned, such as after a second
        // removal request for the same object.
        if (!networkObjectReference.TryGet(out NetworkObject networkObject) || networkObject == null)
        {
            return;
        }
        // The full build cost is refunded by looking up the object's machine or generator id.
        // Objects with neither component are left in place.
        if(networkObject.GetComponent<MachineBehaviour>() != null)
        {
            gameManager.AddBolts(gameManager.GetComponent<MachineManager>().GetMachine( networkObject.GetComponent<MachineBehaviour>().GetMachineId() ).machineCost);
        }
        else if( networkObject.GetComponent<GeneratorBehaviour>() != null)
        {
            gameManager.AddBolts( gameManager.GetComponent<GeneratorManager>().GetGenerator( networkObject.GetComponent<GeneratorBehaviour>().GetGeneratorId() ).generatorCost );
        }
        else
        {
            return;
        }
        // Despawn(true) also destroys the object on the server.
        networkObject.Despawn(true);
    }
}
