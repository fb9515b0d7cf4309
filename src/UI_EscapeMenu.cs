/*
 * Button handlers that either shut down networking and load the main menu scene, or quit the
 * application.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UI_EscapeMenu : NetworkBehaviour
{
    public void ExitToLobby()
    {
        NetworkManager.Singleton.Shutdown(true);
        SceneManager.LoadScene("Main Menu");
    }

    public void ExitToDesktop()
    {
        Application.Quit();
    }
}
