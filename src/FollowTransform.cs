using Unity.Netcode;
using UnityEngine;

public class FollowTransform : NetworkBehaviour
{
    private Transform targetTransform;
    private Vector3 positionOffset;
    private Vector3 rotationOffset;

    void LateUpdate()
    {
        if(targetTransform == null)
        {
            return;
        }
        transform.position = targetTransform.position + targetTransform.rotation * positionOffset;
        transform.rotation = targetTransform.rotation * Quaternion.Euler(rotationOffset);
    }

    public void SetTargetTransform(Transform targetTransform, Vector3 positionOffset, Vector3 rotationOffset)
    {
        this.targetTransform = targetTransform;
        this.positionOffset = positionOffset;
        this.rotationOffset = rotationOffset;
    }

    public void ResetTargetTransform()
    {
        targetTransform = null;
    }

    public void SetTransform()
    {
        SetTransformServerRpc(transform.position, transform.rotation);
    }

    [ServerRpc(RequireOwnership = false)]
    private void SetTransformServerRpc(Vector3 position, Quaternion rotation)
    {
        SetTransformClientRpc(position, rotation);
    }

    [ClientRpc]
    private void SetTransformClientRpc(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }
}
