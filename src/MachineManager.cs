using UnityEngine;

[System.Serializable]
public class MachineClass
{
    public string machineName;
    public int machineId;
    public int machineCost;
    public int machineEnergyCost;
    public GameObject machinePrefab;
    
}
public class MachineManager : MonoBehaviour
{
    [SerializeField]
    private MachineClass[] machineClass;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Indexes by array position, not by the machineId field. An id outside the array throws
    /// IndexOutOfRangeException.
    /// </summary>
    public MachineClass GetMachine(int machineId)
    {
        return machineClass[machineId];
    }
}
