// Stand-in for Unity: objects, components, the transform hierarchy and the inspector attributes,
// for the game scripts in src/ to run here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>Puts an active copy of the template's object and components into the scene.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.tag = original.tag;
            copy.layer = original.layer;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            // Only the object's own components are copied, as shallow MemberwiseClone copies;
            // children are not cloned and references to the original stay as they were, unlike
            // Unity, which clones the hierarchy and remaps references inside it.
            foreach (Component component in original.components)
            {
                copy.components.Add(component.CopyTo(copy));
            }
            return copy;
        }

        /// <summary>The object leaves the scene at the end of the frame.</summary>
        public static void Destroy(GameObject obj)
        {
            Engine.destroyed.Add(obj);
        }

        public static T FindFirstObjectByType<T>() where T : Component
        {
            foreach (Component component in Engine.Components())
            {
                if (component is T found) return found;
            }
            return null;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        internal bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>Adds the component, and first those its [RequireComponent] names that are missing.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            foreach (RequireComponent required in typeof(T).GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!components.Exists(required.type.IsInstanceOfType))
                {
                    Attach((Component)Activator.CreateInstance(required.type));
                }
            }
            return (T)Attach(new T());
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// The Transform is kept outside the components list, so GetComponent&lt;Transform&gt;()
        /// gives null in this stub, unlike Unity, which returns the object's Transform.
        /// </summary>
        public T GetComponent<T>() where T : class
        {
            foreach (Component component in components)
            {
                if (component is T found) return found;
            }
            return null;
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        /// <summary>Calls the named method, public or private, on every behaviour of this object.</summary>
        public void SendMessage(string methodName)
        {
            Send(methodName);
        }

        internal void Send(string methodName, params object[] args)
        {
            foreach (Component component in components.ToArray())
            {
                Engine.Send(component, methodName, args);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>The first T on this object, else on its children, depth first.</summary>
        public T GetComponentInChildren<T>() where T : class
        {
            // Inactive objects are searched too in this stub, unlike Unity's
            // GetComponentInChildren<T>(), which by default skips inactive objects.
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
            {
                found = transform.GetChild(i).GetComponentInChildren<T>();
            }
            return found;
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }

        internal Component CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield now, then one step a frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            if (routine.MoveNext())
            {
                Engine.coroutines.Add(coroutine);
            }
            return coroutine;
        }
    }

    public sealed class Coroutine
    {
        internal readonly IEnumerator routine;
        internal readonly int startFrame;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
            startFrame = Engine.frameCount;
        }
    }

    /// <summary>Position and rotation, relative to the parent's when there is one (no scale).</summary>
    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                // Setting the parent keeps localPosition and localRotation, so the world position
                // moves with the new parent, unlike Unity, where this setter keeps the world
                // position.
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>Turns by the Euler angles, in degrees, about the object's own axes.</summary>
        public void Rotate(Vector3 eulers)
        {
            localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    }
}
