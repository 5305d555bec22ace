using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class GeneratorBehaviour : NetworkBehaviour
{
    [SerializeField]
    private int generatorId;

    private NetworkVariable<bool> isRunning = new NetworkVariable<bool>(true);
    private List<MachineBehaviour> poweredMachines = new List<MachineBehaviour>();
    private GeneratorClass generator;

    void FixedUpdate()
    {
        if(generator == null)
        {
            generator = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GeneratorManager>().GetGenerator(generatorId);
        }

        // a running generator gives each machine in its range its energy once, and takes it back when that ends
        foreach(MachineBehaviour machine in FindObjectsOfType<MachineBehaviour>())
        {
            bool inRange = isRunning.Value && Vector3.Distance(transform.position, machine.transform.position) <= generator.generatorRange;
            if(inRange && !poweredMachines.Contains(machine))
            {
                machine.AddEnergy(generator.generatorEnergy);
                poweredMachines.Add(machine);
            }
            else if(!inRange && poweredMachines.Remove(machine))
            {
                machine.AddEnergy(-generator.generatorEnergy);
            }
        }
    }

    void OnDestroy()
    {
        foreach(MachineBehaviour machine in poweredMachines)
        {
            if(machine != null)
            {
                machine.AddEnergy(-generator.generatorEnergy);
            }
        }
    }

    public void Interact()
    {
        InteractServerRpc();
    }

    [ServerRpc(RequireOwnership = false)]
    private void InteractServerRpc()
    {
        isRunning.Value = !isRunning.Value;
    }

    public int GetGeneratorId()
    {
        return generatorId;
    }
}
