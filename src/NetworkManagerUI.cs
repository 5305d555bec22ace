/*
 * Start menu: Awake shows the parent canvas and wires four buttons. Server, host and client each
 * start the Netcode NetworkManager singleton and then hide the menu and the MenuCamera object;
 * quit exits the application.
 */
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;

public class NetworkManagerUI : MonoBehaviour
{
    [SerializeField]
    private Button serverBtn;
    [SerializeField]
    private Button hostBtn;
    [SerializeField]
    private Button clientBtn;
    [SerializeField]
    private Button quitBtn;

    private void Awake()
    {
        transform.parent.GetComponent<Canvas>().enabled = true;
        serverBtn.onClick.AddListener(() =>
        {
            NetworkManager.Singleton.StartServer();
            transform.parent.gameObject.SetActive(false);
            // GameObject.Find returns only active objects, so MenuCamera must still be active when
            // a button is pressed.
            GameObject.Find("MenuCamera").SetActive(false);
        });
        hostBtn.onClick.AddListener(() => 
            {
                NetworkManager.Singleton.StartHost();
                    transform.parent.gameObject.SetActive(false);
                GameObject.Find("MenuCamera").SetActive(false);
            });
        clientBtn.onClick.AddListener(() => 
            {
                string text = transform.Find("IPInput").transform.GetComponent<TMP_InputField>().text;
                // The typed address has to be written into the UnityTransport before StartClient,
                // since the client connects with the transport's settings at start.
                GameObject.Find("NetworkManager").GetComponent<UnityTransport>().ConnectionData.Address = text;
                NetworkManager.Singleton.StartClient();
                    transform.parent.gameObject.SetActive(false);
                GameObject.Find("MenuCamera").SetActive(false);
            });
        quitBtn.onClick.AddListener(() => 
            {
                Application.Quit();
            });
    }

    private void Update()
    {
        // F11 toggles fullscreen at any time.
        if(Input.GetKeyDown(KeyCode.F11))
        {
            Screen.fullScreen = !Screen.fullScreen;
        }
    }

}
