using UnityEngine;

public class QuestManager : MonoBehaviour
{
    /// <summary>
    /// Shown in the Inspector as a dropdown of MyEnum names.
    /// </summary>
    public MyEnum myDropDown;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public enum MyEnum
    {
        Item1,
        Item2,
        Item3
    }
}
