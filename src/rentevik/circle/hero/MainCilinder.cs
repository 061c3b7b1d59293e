/*
 * Turns the central cylinder about its Y axis by horizontal mouse or touch drags, adds the same
 * angle to the player's rotation, and hides the menu on the first drag. Input is ignored while the
 * player is disabled or in the intro.
 */
using UnityEngine;

namespace rentevik.circle.hero
{
    public class MainCilinder : MonoBehaviour
    {

        public static MainCilinder instance;

        public float rotationMultiplier = 500;

        bool isTouch;
        float touchX;

        public GameObject menu;

        private bool menuHidden = false;

        private void Awake()
        {
            instance = this;
        }

        void Update()
        {
            if (!Player.instance.enabled) return;
            if (Player.instance.isIntro) return;
            // The start x is stored on press, even over UI, so the first drag frame measures from
            // it.
            if (Input.GetMouseButtonDown(0))
            {
                isTouch = true;
                touchX = Input.mousePosition.x;
            }

            if (Input.touchCount > 0 && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(
         Input.touches[0].fingerId))
            {
                return;  // This is for touch input (use a different if statement for mouse input)
            }

            if (Input.GetMouseButton(0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {

                float movementX = Input.mousePosition.x - touchX;
                touchX = Input.mousePosition.x;
                // The drag is scaled by screen width: on a 1000-pixel screen, a 100-pixel move
                // right gives -40 degrees.
                float angle = -movementX * rotationMultiplier / Screen.width * 0.8f;
                transform.rotation = transform.rotation * Quaternion.Euler(0, angle, 0);
                Player.instance.rotation += angle;
                if (!menuHidden)
                {
                    menuHidden = true;
                    menu.SetActive(false);
                }
            }
        }
    }
}
