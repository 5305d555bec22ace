using Unity.Netcode;
using UnityEngine;

[System.Serializable]
public class SpawnObjectStruct
{
    public string objectName;
    public int objectId;
    public int priority;
}

public class SpawnerBehaviour : NetworkBehaviour
{

    [SerializeField]
    private int spawnLimit = 5;
    [SerializeField]
    private float spawnTime = 5;
    [SerializeField]
    private bool spawnable = true;

    [SerializeField]
    private SpawnObjectStruct[] spawnObjectStruct;
    [SerializeField]
    private Vector3 minSpawnPosition;
    [SerializeField]
    private Vector3 maxSpawnPosition;

    private GameManager gameManager;
    [SerializeField]
    private float curSpawnTime;

    private GameObject[] spawnedObjects;

    // Start is called before the first frame update
    void Start()
    {
        // Fixed-size slots; a null slot is free, so the live count comes from GetArrayLength.
        spawnedObjects = new GameObject[spawnLimit];

        // Needs an object tagged GameManager that carries both GameManager and ItemManager, or
        // this throws.
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();


        foreach(SpawnObjectStruct ObjStruct in spawnObjectStruct)
        {
            // Replaces the Inspector name with the item name looked up by objectId.
            ObjStruct.objectName = gameManager.GetComponent<ItemManager>().GetItem(ObjStruct.objectId).itemName;
        }

        curSpawnTime = spawnTime;
    }

    // Update is called once per frame
    void FixedUpdate()
    {
        //Only run on server
        if(IsServer == false) return;

        //prevent un-wanted spawn
        if(spawnable && curSpawnTime > 0 )
        {

            //Check if no object was spawned
            if(GetArrayLength(spawnedObjects) == 0)
            {
                //reduce time until spawn
                curSpawnTime -= Time.fixedDeltaTime;
                return;
            }

            //check if spawned less than limit
            if(GetArrayLength(spawnedObjects) < spawnLimit)
            {
                //Reduce time until spawn
                curSpawnTime -= Time.fixedDeltaTime;
            }

            //In this case we dont have any space to spawn remaning object
            return;
        }
        //check if cur time has run out
        else if(curSpawnTime <= 0)
        {
            // Reset before spawning, so a missed raycast still waits a full spawnTime.
            curSpawnTime = spawnTime;

            //set totalPriority to 0
            int totalPriority = 0;

            //calculate totalPriority
            foreach(SpawnObjectStruct objectStruct in spawnObjectStruct)
            {
                // If every priority is 0, randomNumber is 0, nothing matches and objectID stays 0.
                totalPriority += objectStruct.priority;
            }

            //generate random number from 0 to totalPriority
            int randomNumber = Random.Range(0, totalPriority);

            //init block
            int objectID = 0;
            int index = -1;

            
            int curPriority = 0;

            bool isValueFound = false;

            // An entry is chosen when curPriority <= randomNumber < curPriority + priority. With
            // priorities 2 and 3 and a total of 5, randomNumber 0-1 picks the first and 2-4 the
            // second.
            foreach (SpawnObjectStruct objectStruct in spawnObjectStruct)
            {
                index++;
                
                //calculate the chance than current structure are the one that wants to be spawned  
                if((objectStruct.priority + curPriority) - randomNumber <= 0 || (objectStruct.priority +curPriority) - randomNumber > objectStruct.priority || isValueFound)
                {
                    curPriority += objectStruct.priority;
                    continue;
                }

                isValueFound = true;
                objectID = objectStruct.objectId;
            }

            SpawnObject(objectID, index);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        // Radius 6 is fixed and does not follow the spawn range.
        Gizmos.DrawWireSphere(transform.position, 6);
    }

    private void SpawnObject(int objectId, int spawnObjectIndex)
    {

        //Random spawn position
        Vector3 randomSpawnPosition = new Vector3(
            transform.position.x + Random.Range(minSpawnPosition.x, maxSpawnPosition.x),
            transform.position.y + 50,
            transform.position.z + Random.Range(minSpawnPosition.z, maxSpawnPosition.z)
        );

        Vector3 objectSpawnPosition = new Vector3(0f, 0f, 0f);

        // The ray starts 50 units above the spawner, checks 100 units down and skips the Objects
        // layer.
        Debug.DrawRay(randomSpawnPosition, Vector3.down * 5, Color.red, 1f);

        //Raycast down from cur position to check if something is there
        if(Physics.Raycast(randomSpawnPosition, Vector3.down, out RaycastHit hit, 100f, ~LayerMask.GetMask("Objects")))
        {

            //Instantiate object to the spawn position  
            objectSpawnPosition = new Vector3(hit.point.x, hit.point.y, hit.point.z);

            GameObject objectInstance = Instantiate(gameManager.GetComponent<ItemManager>().GetItem(objectId).itemPrefab, objectSpawnPosition, this.transform.rotation);

            // Passing true destroys the object along with its scene.
            objectInstance.GetComponent<NetworkObject>().Spawn(true);

            // If every slot is taken, the instance is spawned but not tracked.
            InsertObject(objectInstance);
        }
        
    }

    private void InsertObject(GameObject objectInstance)
    {
        //we start at 0
        int index = 0;

        //loop through spawnedObject array
        foreach(GameObject instance in spawnedObjects)
        {
            // Destroyed objects compare equal to null in Unity, so their slots get reused.
            if(instance == null)
            {
                spawnedObjects[index] = objectInstance;
                return;
            }
            index ++;
        }

        return;
    }

    private int GetArrayLength(GameObject[] objects)
    {
        //Array starts a 0
        int length = 0;

        //Loop through array of objects
        foreach(GameObject item in objects)
        {
            //check if object is null or not
            if(item != null)
            {
                length ++;
            }
        }
        return length;
    }
}
