using UnityEngine;

namespace SkiRacing
{
    /// <summary>
    /// A scene's quick access to the start menu: shown while a run is on.
    /// </summary>
    public class StartMenuQuick : MonoBehaviour
    {
        public void quickEnable()
        {
            gameObject.active = true;
        }

        public void quickDisable()
        {
            gameObject.active = false;
        }
    }
}
