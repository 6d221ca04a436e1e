/*
 * Base for the CM components: each subclass states which sibling components it needs. The check
 * runs when the component is enabled and when it is reset in the editor, and throws
 * MissingComponentException if one is absent.
 */
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    public abstract class CMComponent : MonoBehaviour
    {
        protected abstract void RequireComponentCheck();

        protected virtual void OnEnable()
        {
            // Subclasses that override OnEnable must call this base to keep the check.
            RequireComponentCheck();
        }

        protected virtual void OnDisable()
        {
            
        }

        protected virtual void Reset()
        {
            RequireComponentCheck();
        }

        protected T Require<T>() where T : Component
        {
            // Returns the component or throws, so callers never receive null.
            var component = GetComponent<T>();
            if (component == null)
            {
                throw new MissingComponentException(
                    gameObject.name + " is missing " + typeof(T).FullName);
            }

            return component;
        }
    }
}
