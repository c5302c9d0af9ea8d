/*
 * Wires the assigned button so that a click quits the application through Application.Quit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
    public class QuitGameView : MonoBehaviour
    {
        public Button quitGameBtn;

        void Start()
        {
            quitGameBtn.onClick.AddListener(QuitGame);
        }

        void QuitGame()
        {
            Application.Quit();
        }

    }
}
