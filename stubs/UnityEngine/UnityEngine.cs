// Stand-in for the Unity engine: only the members called here. Transform math is real, handed on
// to System.Numerics, whose row vectors swap every product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Numerics = System.Numerics;

namespace UnityEngine;

public class Object
{
    public string name { get; set; }

    // Destroying an object detaches it from its parent at once.
    public static void DestroyImmediate(Object obj) => (obj as GameObject)?.transform.SetParent(null, false);

    public static GameObject Instantiate(GameObject original)
    {
        // The copy keeps the original's name unchanged, whereas Unity names a clone with "(Clone)"
        // appended.
        GameObject copy = new GameObject(original.name) { tag = original.tag };
        copy.SetActive(original.activeSelf);
        Transform from = original.transform, to = copy.transform;
        to.localPosition = from.localPosition;
        to.localRotation = from.localRotation;
        to.localScale = from.localScale;
        // The stub calls no Awake on the copied components and copies every field shallowly; Unity
        // runs Awake on an active clone's scripts and copies only serialized fields.
        foreach (Component component in original.Components.Where(component => component is not Transform)) component.CopyTo(copy);
        foreach (Transform child in from) Instantiate(child.gameObject).transform.SetParent(to, false);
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
    /// <summary>
    /// Any string is accepted as a tag in this stub, unlike Unity, which throws when a tag is not
    /// defined in the project.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public bool activeSelf { get; private set; } = true;

    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    // As in the engine, the new component's Awake runs at once, private or not.
    public Component AddComponent(Type componentType)
    {
        Component component = (Component)Activator.CreateInstance(componentType);
        component.gameObject = this;
        Components.Add(component);
        // Only Awake is called here; Unity also calls OnEnable right away on an active object and
        // Start before its next frame.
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
        if (!includeInactive && !gameObject.activeSelf) return new T[0];
        return gameObject.Components.OfType<T>().Concat(transform.Cast<Transform>()
            .SelectMany(child => child.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    // Fields are copied as they are, so a MeshFilter keeps its mesh.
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
    public Quaternion localRotation { get; set; } = new Quaternion(Numerics.Quaternion.Identity);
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
        localPosition = new Vector3(position);
        localRotation = new Quaternion(rotation);
        localScale = new Vector3(scale);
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
    public Bounds(Vector3 center, Vector3 size)
    {
        min = new Vector3(center.Value - size.Value / 2f);
        max = new Vector3(center.Value + size.Value / 2f);
    }

    public Vector3 min { get; }
    public Vector3 max { get; }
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
    internal readonly Numerics.Vector3 Value;

    public Vector3(float x, float y, float z) => Value = new Numerics.Vector3(x, y, z);
    internal Vector3(Numerics.Vector3 value) => Value = value;

    public float x => Value.X;
    public float y => Value.Y;
    public float z => Value.Z;

    public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
}

public struct Quaternion
{
    internal readonly Numerics.Quaternion Value;

    internal Quaternion(Numerics.Quaternion value) => Value = value;

    // Degrees, about z, then x, then y: System.Numerics' roll, pitch, yaw.
    public static Quaternion Euler(float x, float y, float z) => new Quaternion(
        Numerics.Quaternion.CreateFromYawPitchRoll(y / Mathf.Rad2Deg, x / Mathf.Rad2Deg, z / Mathf.Rad2Deg));
}

public struct Matrix4x4
{
    internal readonly Numerics.Matrix4x4 Value;

    private Matrix4x4(Numerics.Matrix4x4 value) => Value = value;

    // a * b applies b first.
    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.Value * a.Value);

    // A matrix with no inverse gives the zero matrix, as in the engine.
    public Matrix4x4 inverse => Numerics.Matrix4x4.Invert(Value, out Numerics.Matrix4x4 result) ? new Matrix4x4(result) : default;

    public Vector3 MultiplyPoint3x4(Vector3 point) => new Vector3(Numerics.Vector3.Transform(point.Value, Value));

    public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) => new Matrix4x4(
        Numerics.Matrix4x4.CreateScale(scale.Value) * Numerics.Matrix4x4.CreateFromQuaternion(rotation.Value)
        * Numerics.Matrix4x4.CreateTranslation(position.Value));
}

public static class Mathf
{
    public const float Rad2Deg = (float)(180.0 / Math.PI);

    public static float Sqrt(float f) => (float)Math.Sqrt(f);
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    public static float Max(float a, float b) => Math.Max(a, b);
}

public enum TextureFormat
{
    RGBA32
}

// The format and mip chain matter only to a renderer, which is not rebuilt.
public class Texture2D : Object
{
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        this.width = width;
        this.height = height;
    }

    public int width { get; set; }
    public int height { get; set; }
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

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
}
