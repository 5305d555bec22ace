/*
 * Keeps a bolt count in a server-written network variable and mirrors it into a local field that
 * GetBoltAmmount returns. AddBolts sends the quantity to the server, which adds it; the new total
 * then syncs to every client, whose change handler refreshes the local copy.
 */
using Unity.Netcode;
using UnityEngine;

public class PlayerUIManager : NetworkBehaviour
{
    [SerializeField]
    private NetworkVariable<int> bolts = new NetworkVariable<int>();
    private int curBolts;

    public override void OnNetworkSpawn()
    {
        
        base.OnNetworkSpawn();
        curBolts = bolts.Value; // the value at spawn: OnValueChanged fires only for later changes

        bolts.OnValueChanged += (int previous, int current) =>
        {
            curBolts = bolts.Value;
        };
    }
    
    public int GetBoltAmmount()
    {
        return curBolts;
    }

    [ServerRpc(RequireOwnership = false)]
    private void UpdateBoltAmmountServerRpc() 
    {
        UpdateBoltAmmountClientRpc(bolts.Value);
    }

    [ClientRpc]
    private void UpdateBoltAmmountClientRpc(int value)
    {
    }

    public void AddBolts(int quantity)
    {
        AddBoltsServerRpc(quantity);
    }

    /// <summary>
    /// RequireOwnership = false lets any client, not only this object's owner, add bolts; the
    /// quantity is not checked, so a negative value lowers the total.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void AddBoltsServerRpc (int _boltQuantity)
    {
        bolts.Value += _boltQuantity;

        AddBoltsClientRpc(bolts.Value);
    }

    [ClientRpc]
    private void AddBoltsClientRpc(int boltQuantity)
    {
    }
}
