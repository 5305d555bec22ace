using UnityEngine;

[System.Serializable]
public class ItemClass
{
    public string itemName;
    public int itemId;
    public int itemValue;
    public bool isRefinable;
    public float refiningTime;
    public int refinedObjectId;
    public GameObject itemPrefab;
}
public class ItemManager : MonoBehaviour
{
    [SerializeField]
    private ItemClass[] itemClass;

    public ItemClass GetItem(int itemId)
    {
        return itemClass[itemId];
    }
}
