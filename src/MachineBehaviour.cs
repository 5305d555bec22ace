/*
 * Runs one machine: each physics tick it sets its powered state by comparing stored energy with
 * the cost MachineManager lists for machineId, and refreshes the widgets under its Canvas child.
 * Interact sends a held item to the server, which tells every client to take it from the player
 * and then acts by machineId: 0 sells it, 1 refines it. Refining runs a server coroutine that
 * replaces the input with the output and a client coroutine that drives the preview and bar; both
 * pause while unpowered.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MachineBehaviour : NetworkBehaviour
{
    [SerializeField]
    private int machineId;
    [SerializeField]
    private bool isPowered;
    [SerializeField]
    private float curEnergy;

    /// <summary>
    /// Set by InteractClientRpc and cleared when RefineCoroutine ends; while it is set and the
    /// machine is powered, FixedUpdate advances progressBar.
    /// </summary>
    private bool showProgress;
    private float progressBar;
    private GameManager gameManager;
    

    private GameObject objectInstance;

    void FixedUpdate()
    {
        // The RPCs and coroutines also read this field, so it is filled here on the first tick if
        // Interact has not set it yet.
        if(gameManager == null)
        {
            gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        }
        // Powered exactly when energy reaches the cost: with a cost of 5, 4.9 is unpowered and 5
        // is powered. Any value given through SetPower is replaced here on the next tick.
        if( curEnergy >= gameManager.GetComponent<MachineManager>().GetMachine(machineId).machineEnergyCost)
        {
            isPowered = true;
        }    
        else
        {
            isPowered = false;
        }

        if( transform.Find("Canvas") != null)
        {
            transform.Find("Canvas").transform.Find("CurEnergyLabel").gameObject.SetActive(!isPowered);
            transform.Find("Canvas").transform.Find("CurEnergyLabel").GetComponent<TextMeshProUGUI>().text = curEnergy.ToString() + "/" + gameManager.GetComponent<MachineManager>().GetMachine(machineId).machineEnergyCost.ToString();
        }
        if( showProgress && isPowered)
        {   
            // Moves the bar smoothly between RefineCoroutine's half-second steps, which overwrite
            // progressBar with the step total.
            progressBar += Time.fixedDeltaTime;
            transform.Find("Canvas").transform.Find("ProgressBar").GetComponent<Slider>().value = progressBar;
        }
        if( transform.Find("Canvas") != null)
        {
            transform.Find("Canvas").transform.Find("NoEnergy").GetComponent<SpriteRenderer>().enabled = !isPowered;
        }
    }

    /// <summary>
    /// Does nothing while unpowered, so the item stays in the player's hand. The item is spawned
    /// first because a NetworkObjectReference can only be made from a spawned NetworkObject.
    /// </summary>
    public void Interact(Transform heldItem, NetworkObjectReference playerObjectReference, GameManager gameManager)
    {
        if(!isPowered)
        {
            return;
        }

        this.gameManager = gameManager;

        playerObjectReference.TryGet(out NetworkObject playerNetworkObject);
        if (!heldItem.transform.GetComponent<NetworkObject>().IsSpawned)
        {
            heldItem.transform.GetComponent<NetworkObject>().Spawn();
        }
        InteractServerRpc(heldItem.transform.GetComponent<NetworkObject>(), playerObjectReference);

    }

    /// <summary>
    /// RequireOwnership = false lets any client call this. The ClientRpc is sent before the switch
    /// so clients run their side of the same machineId cases, with id 1 repeating the refinable
    /// check there.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void InteractServerRpc(NetworkObjectReference heldItemReference, NetworkObjectReference playerObjectReference)
    {
        if (!NetworkManager.IsListening) { return; }

        heldItemReference.TryGet(out NetworkObject heldItem);
        Transform heldItemTransform = heldItem.transform;
        playerObjectReference.TryGet(out NetworkObject playerNetworkObject);
    
        InteractClientRpc(heldItemReference, playerNetworkObject);
        switch(machineId)
        {
            case 0: //sellCounter
                // Sell: credits the item's itemValue from ItemManager, then despawns the item.
                gameManager.AddBolts(gameManager.GetComponent<ItemManager>().GetItem(heldItemTransform.GetComponent<ObjectBehaviour>().GetId()).itemValue);
                gameManager.DespawnObject(heldItemTransform.GetComponent<NetworkObject>());
                break;
            case 1: //refinery
                if(gameManager.GetComponent<ItemManager>().GetItem(heldItemTransform.GetComponent<ObjectBehaviour>().GetId()).isRefinable)
                {
                    if (!heldItemTransform.transform.GetComponent<NetworkObject>().IsSpawned)
                    {
                        heldItemTransform.transform.GetComponent<NetworkObject>().Spawn();
                    }
                    StartCoroutine(ServerRefineCoroutine(gameManager.GetComponent<ItemManager>().GetItem(heldItemTransform.GetComponent<ObjectBehaviour>().GetId()).refiningTime, heldItemTransform.GetComponent<NetworkObject>(), gameManager));
                }                
                break;          
        }

    }

    [ClientRpc]
    public void InteractClientRpc(NetworkObjectReference heldItemReference, NetworkObjectReference playerObjectReference)
    {
        if (!NetworkManager.IsListening) { return; }

        heldItemReference.TryGet(out NetworkObject heldItem);
        Transform heldItemTransform = heldItem.transform;
        playerObjectReference.TryGet(out NetworkObject playerNetworkObject);
    
        switch(machineId)
        {
            case 0: //sellCounter
                playerNetworkObject.transform.GetComponent<PlayerBehaviour>().ResetHeldItem();
                break;
            case 1: //refinery
                if(gameManager.GetComponent<ItemManager>().GetItem(heldItemTransform.GetComponent<ObjectBehaviour>().GetId()).isRefinable)
                {
                    playerNetworkObject.transform.GetComponent<PlayerBehaviour>().ResetHeldItem();
                    transform.Find("Canvas").transform.Find("ProgressBar").GetComponent<Slider>().maxValue = gameManager.GetComponent<ItemManager>().GetItem(heldItemTransform.GetComponent<ObjectBehaviour>().GetId()).refiningTime;
                    progressBar = 0f;
                    transform.Find("Canvas").transform.Find("ProgressBar").GetComponent<Slider>().value = progressBar;
                    showProgress = true;
                    transform.Find("Canvas").transform.Find("ProgressBar").gameObject.SetActive(showProgress);
                    StartCoroutine(RefineCoroutine(gameManager.GetComponent<ItemManager>().GetItem(heldItemTransform.GetComponent<ObjectBehaviour>().GetId()).refiningTime, heldItem, gameManager));
                }                
                break;          
        }
      
    }

    IEnumerator ServerRefineCoroutine(float waitTime, NetworkObject networkObject, GameManager gameManager)
    {
        // The output id is read before the input goes to DespawnObject, so it no longer depends on
        // that object afterward.
        int refinedId = gameManager.GetComponent<ItemManager>().GetItem(networkObject.GetComponent<ObjectBehaviour>().GetId()).refinedObjectId;
        if(IsServer)
        {            
            gameManager.DespawnObject(networkObject);
        }

        int timeMultiplier = 2;
        // Runs waitTime * 2 half-second steps, rounded up: 3 gives 6 steps (3 s), 2.2 gives 5
        // steps (2.5 s). Unpowered time does not count, as each step first polls every 0.2 s until
        // power returns.
        for(int i = 0; (i < (waitTime * timeMultiplier)); i++)
        {
            while(!isPowered)
            {
                yield return new WaitForSeconds(.2f);
            }
            yield return new WaitForSeconds(1f / timeMultiplier);
            
            transform.Find("Canvas").transform.Find("ProgressBar").GetComponent<Slider>().value = progressBar;
        }
        // The output is parented to OutputPos, marked not held so its collider is on, moved 1.15
        // units by Translate along the machine's up vector, then spawned to all clients.
        objectInstance = Instantiate(gameManager.GetComponent<ItemManager>().GetItem(refinedId).itemPrefab, transform.Find("OutputPos"));

        objectInstance.GetComponent<ObjectBehaviour>().SetHeldState(false);
            objectInstance.transform.Translate(transform.up * 1.15f);

        objectInstance.GetComponent<NetworkObject>().Spawn();
    }

    IEnumerator RefineCoroutine(float waitTime, NetworkObject networkObject, GameManager gameManager)
    {
        // A local, unspawned copy of the input sits at OutputPos as a preview until the steps end.
        GameObject previewInstance = Instantiate(gameManager.GetComponent<ItemManager>().GetItem(networkObject.GetComponent<ObjectBehaviour>().GetId()).itemPrefab, transform.Find("OutputPos"));
            
        int timeMultiplier = 2;
        float progress = 0f;
        for(int i = 0; (i < (waitTime * timeMultiplier)); i++)
        {
            while(!isPowered)
            {
                yield return new WaitForSeconds(.2f);
            }
            yield return new WaitForSeconds(1f / timeMultiplier);
            // Same stepping as ServerRefineCoroutine, so both finish after the same powered time;
            // each step adds 0.5 s to match the slider's maximum.
            progress += (1f / timeMultiplier);
            progressBar = progress;
            Debug.Log("Progress: " + progressBar.ToString() + "/" + transform.Find("Canvas").transform.Find("ProgressBar").GetComponent<Slider>().maxValue.ToString());
            transform.Find("Canvas").transform.Find("ProgressBar").GetComponent<Slider>().value = progressBar;
        }

        Destroy(previewInstance);

        showProgress = false;
        transform.Find("Canvas").transform.Find("ProgressBar").gameObject.SetActive(showProgress);
    }

    public int GetMachineId()
    {
        return machineId;
    }

    public float GetCurEnergy()
    {
        return curEnergy;
    }

    public void AddEnergy(float energy)
    {
        // No bound is applied; power is derived again from curEnergy in FixedUpdate.
        curEnergy += energy;
    }

    public void SetEnergy(float energy)
    {
        curEnergy = energy;
    }

    public void SetPower(bool power)
    {
        isPowered = power;
    }
}
