using UnityEngine;

[System.Serializable]
public class GeneratorClass
{
    public string generatorName;
    public int generatorId;
    public int generatorCost;
    public float generatorRange;
    public int generatorEnergy;
    public GameObject generatorPrefab;
}
public class GeneratorManager : MonoBehaviour
{
    [SerializeField]
    private GeneratorClass[] generatorClass;

    public GeneratorClass GetGenerator(int generatorId)
    {
        return generatorClass[generatorId];
    }
}
