/*
 * Holds an item's id, which other code uses to look up ItemManager entries, a held flag that also
 * toggles the first child's BoxCollider, and position and rotation offsets exposed through
 * getters.
 */
using UnityEngine;

public class ObjectBehaviour : MonoBehaviour
{
    [SerializeField]
    private int objectIndex;
    [SerializeField]
    private bool isHeld;
    [SerializeField]
    private Vector3 positionOffset;
    [SerializeField]
    private Vector3 rotationOffset;

    public int GetId()
    {
        return objectIndex;
    }

    public bool IsHeld()
    {
        return isHeld;
    }

    public void SetHeldState(bool entry)
    {
        isHeld = entry;
        transform.GetChild(0).GetComponent<BoxCollider>().enabled = !entry;
    }

    public Vector3 GetPositionOffset()
    {
        return positionOffset;
    }

    public Vector3 GetRotationOffSet()
    {
        return rotationOffset;
    }
}
