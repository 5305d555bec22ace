using Unity.Netcode;

public class GameManager : PlayerUIManager
{
    public void DespawnObject(NetworkObject networkObject)
    {
        networkObject.Despawn(true); // true = destroy the object too
    }
}
