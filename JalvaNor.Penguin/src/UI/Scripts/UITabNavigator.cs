using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts
{
    /// <summary>
    /// Tab moves the selection down and Shift+Tab moves it up, following each Selectable's
    /// navigation.
    /// </summary>
    public class UITabNavigator : MonoBehaviour
    {
        private EventSystem system;
        
        // Start is called before the first frame update
        void Start()
        {
            system = EventSystem.current;
        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // With nothing selected, or no Selectable on the selection, there is no neighbour.
                GameObject selected = system.currentSelectedGameObject;
                Selectable current = selected != null ? selected.GetComponent<Selectable>() : null;
                Selectable next = current == null ? null
                    : Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) 
                    ? current.FindSelectableOnUp() 
                    : current.FindSelectableOnDown();
                if (next != null)
                {
                    InputField inputfield = next.GetComponent<InputField>();
                    if (inputfield != null)
                    {
                        inputfield.OnPointerClick( new PointerEventData(system) );  //if it's an input field, also set the text caret
                    }
                    system.SetSelectedGameObject(next.gameObject);
                }
                else
                {
                    // With no neighbour, fall back to the first registered selectable.
                    next = Selectable.allSelectables[0];
                    system.SetSelectedGameObject(next.gameObject);
                }
            }
        }
    }
}
