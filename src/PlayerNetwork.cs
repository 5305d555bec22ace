/*
 * Test player script for the owning client only. WASD moves the player, T sets a random value in
 * an owner-writable NetworkVariable and asks the server to spawn a prefab, and Y destroys the
 * spawned copy if one is referenced. OnNetworkSpawn logs value changes on every instance and turns
 * on the camera and audio listener only for the owner.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.InputSystem;
using System;

public class PlayerNetwork : NetworkBehaviour
{
    [SerializeField] Transform spawnedObjectPrefab;
    Transform spawnedObjectTransform;
    /// <summary>
    /// The owner writes this value and everyone reads it, so the change callback fires on all
    /// instances.
    /// </summary>
    private NetworkVariable<int> randomNumber = new NetworkVariable<int>(1, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    public override void OnNetworkSpawn()
    {
        randomNumber.OnValueChanged += (int previousValue, int newValue) =>
        {
            Debug.Log(OwnerClientId.ToString() + " | Random Number: " + randomNumber.Value.ToString());
        };

        if(IsOwner)
        {
            // Only the owner's camera and listener are enabled, so each client sees and hears from
            // its own player.
            GetComponentInChildren<AudioListener>().enabled = true;
            GetComponentInChildren<Camera>().enabled = true;
        }
    }

    private void Update()
    {
        if (!IsOwner) { return; }

        if(Input.GetKeyDown(KeyCode.T))
        {
            randomNumber.Value = UnityEngine.Random.Range(0, 100);

            SpawnObjectServerRpc();
        }

        Vector3 moveDir = new Vector3(0, 0, 0);

        if (Input.GetKey(KeyCode.W)) moveDir.z = +1f;
        if (Input.GetKey(KeyCode.S)) moveDir.z = -1f;
        if (Input.GetKey(KeyCode.A)) moveDir.x = -1f;
        if (Input.GetKey(KeyCode.D)) moveDir.x = +1f;

        float moveSpeed = 3f;
        // Scaling by deltaTime keeps the speed at 3 units per second. A diagonal input has length
        // √2, so diagonal moves are about 4.24 units per second.
        transform.position += moveDir * moveSpeed * Time.deltaTime;


        if (Input.GetKeyDown(KeyCode.Y) && spawnedObjectTransform != null)
        {
            Destroy(spawnedObjectTransform.gameObject);
        }
    }

    /// <summary>
    /// By default a ServerRpc may be called only by the owner of this object.
    /// </summary>
    [ServerRpc] // only the server may spawn network objects
    private void SpawnObjectServerRpc()
    {
        spawnedObjectTransform = Instantiate(spawnedObjectPrefab);
        spawnedObjectTransform.GetComponent<NetworkObject>().Spawn(true);
        // true = destroy the spawned object with the scene
    }
}
