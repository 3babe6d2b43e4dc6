// Stand-in for the Unity engine's UnityEngine assembly, which is not served here: only the members
// that the plugin, the other stand-ins, the start and the tests call. The transform math is real and
// handed on to System.Numerics, which multiplies row vectors, so every product is swapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Numerics = System.Numerics;

[assembly: InternalsVisibleTo("UnityEngine.ImageConversionModule")]

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        // The engine's own destroy also detaches the object from its parent at once.
        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject gameObject) gameObject.transform.SetParent(null, false);
        }

        // A deep copy: tag, active state, transform, the other components and every child.
        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = new GameObject(original.name) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.Components)
            {
                if (!(component is Transform)) component.CopyTo(copy);
            }
            foreach (Transform child in original.transform)
            {
                Instantiate(child.gameObject).transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // As the engine does, the new component's Awake runs at once, even when it is private.
        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            Components.Add(component);
            componentType.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public bool CompareTag(string tag) => gameObject.tag == tag;

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform node, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !node.gameObject.activeSelf) return;
            found.AddRange(node.gameObject.Components.OfType<T>());
            foreach (Transform child in node) Collect(child, includeInactive, found);
        }

        // Fields are copied as they are, so a copied MeshFilter keeps its mesh.
        internal void CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            owner.Components.Add(copy);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parent == null ? local : parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Matrix4x4 world = localToWorldMatrix;
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
            if (!worldPositionStays) return;
            Matrix4x4 local = newParent == null ? world : newParent.worldToLocalMatrix * world;
            Numerics.Matrix4x4.Decompose(local.Value, out Numerics.Vector3 scale,
                out Numerics.Quaternion rotation, out Numerics.Vector3 position);
            localPosition = Vector3.From(position);
            localRotation = new Quaternion(rotation);
            localScale = Vector3.From(scale);
        }

        public IEnumerator GetEnumerator() => _children.GetEnumerator();
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public struct Bounds
    {
        private readonly Vector3 _center;
        private readonly Vector3 _size;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _size = size;
        }

        public Vector3 min => Vector3.From(_center.ToNumerics() - _size.ToNumerics() / 2f);
        public Vector3 max => Vector3.From(_center.ToNumerics() + _size.ToNumerics() / 2f);
    }

    // Only handed to Sprite.Create, which keeps no pivot.
    public struct Vector2
    {
        public Vector2(float x, float y)
        {
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        internal Numerics.Vector3 ToNumerics() => new Numerics.Vector3(x, y, z);
        internal static Vector3 From(Numerics.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        internal readonly Numerics.Quaternion Value;

        internal Quaternion(Numerics.Quaternion value) => Value = value;

        public static Quaternion identity => new Quaternion(Numerics.Quaternion.Identity);

        // Degrees, applied about z, then x, then y: System.Numerics' roll, pitch, yaw order.
        public static Quaternion Euler(float x, float y, float z) => new Quaternion(
            Numerics.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
    }

    public struct Matrix4x4
    {
        internal readonly Numerics.Matrix4x4 Value;

        private Matrix4x4(Numerics.Matrix4x4 value) => Value = value;

        // The engine's a * b applies b first.
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.Value * a.Value);

        public Matrix4x4 inverse
        {
            get
            {
                Numerics.Matrix4x4.Invert(Value, out Numerics.Matrix4x4 result);
                return new Matrix4x4(result);
            }
        }

        public Vector3 MultiplyPoint3x4(Vector3 point) =>
            Vector3.From(Numerics.Vector3.Transform(point.ToNumerics(), Value));

        // Scale first, then rotation, then translation.
        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) => new Matrix4x4(
            Numerics.Matrix4x4.CreateScale(scale.ToNumerics())
            * Numerics.Matrix4x4.CreateFromQuaternion(rotation.Value)
            * Numerics.Matrix4x4.CreateTranslation(position.ToNumerics()));
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);

        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture2D : Object
    {
        // The format and mip chain matter only to a renderer, which is not rebuilt.
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    // Only handed to Sprite.Create, which keeps no rect.
    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        // The rect and pivot only place the sprite when it is drawn, which nothing here does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
}
