// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement): not the
// engine, only the members that src/Assembly-CSharp.cs uses, doing just enough for its scripts to run
// in a console host. No rotation, no rendering; the camera is orthographic and centred on the origin.
// EngineHost, at the bottom, is the stand-in's own scene and frame loop, in place of the engine's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  public class Object {
    public virtual string name { get; set; }

    public static T FindObjectOfType<T>() where T : Object {
      return EngineHost.SceneComponents().OfType<T>().FirstOrDefault();
    }

    public static GameObject Instantiate(GameObject original) {
      GameObject clone = original.Clone();
      clone.name = original.name + "(Clone)";
      return clone;
    }

    // As in the engine, a destroyed object goes at the end of the frame.
    public static void Destroy(Object obj) {
      EngineHost.destroyed.Add((GameObject)obj);
    }
  }

  public sealed class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    // A prefab is kept out of the scene: not found, not updated; its clones are in it.
    public bool isPrefab;

    public GameObject(string name) {
      this.name = name;
      this.transform = this.Attach(new Transform());
      EngineHost.objects.Add(this);
    }

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;

    internal bool inScene {
      get {
        Transform parent = this.transform.parent;
        return this.activeSelf && (parent == null ? !this.isPrefab : parent.gameObject.inScene);
      }
    }

    public void SetActive(bool value) {
      this.activeSelf = value;
    }

    public static GameObject Find(string name) {
      return EngineHost.SceneObjects().FirstOrDefault(o => o.name == name);
    }

    public T AddComponent<T>() where T : Component, new() {
      return this.Attach(new T());
    }

    private T Attach<T>(T component) where T : Component {
      component.gameObject = this;
      this.components.Add(component);
      return component;
    }

    public T GetComponent<T>() {
      return this.components.OfType<T>().FirstOrDefault();
    }

    public T GetComponentInChildren<T>() {
      return this.GetComponentsInChildren<T>().FirstOrDefault();
    }

    // Itself first, then its children, depth first.
    public T[] GetComponentsInChildren<T>() {
      return this.components.OfType<T>()
        .Concat(this.transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>()))
        .ToArray();
    }

    // Calls the method of that name on each of its behaviours that has one.
    public void SendMessage(string methodName) {
      foreach (MonoBehaviour behaviour in this.components.OfType<MonoBehaviour>().ToList()) {
        EngineHost.Call(behaviour, methodName);
      }
    }

    // A copy with its components (their fields copied) and its children, out of any parent.
    internal GameObject Clone() {
      GameObject clone = new GameObject(this.name) { activeSelf = this.activeSelf };
      clone.transform.localPosition = this.transform.localPosition;
      clone.transform.localScale = this.transform.localScale;
      foreach (Component component in this.components.Where(c => !(c is Transform))) {
        Component copy = component.Copy();
        copy.started = false;
        clone.Attach(copy);
      }
      foreach (Transform child in this.transform.children) {
        child.gameObject.Clone().transform.Attach(clone.transform);
      }
      return clone;
    }

    internal void Remove() {
      this.transform.Attach(null);
      foreach (Transform t in this.GetComponentsInChildren<Transform>()) {
        EngineHost.objects.Remove(t.gameObject);
      }
    }
  }

  public class Component : Object {
    internal bool started;

    public GameObject gameObject { get; internal set; }
    public Transform transform { get { return this.gameObject.transform; } }

    public override string name {
      get { return this.gameObject.name; }
      set { this.gameObject.name = value; }
    }

    public T GetComponent<T>() { return this.gameObject.GetComponent<T>(); }
    public T GetComponentInChildren<T>() { return this.gameObject.GetComponentInChildren<T>(); }
    public T[] GetComponentsInChildren<T>() { return this.gameObject.GetComponentsInChildren<T>(); }

    internal Component Copy() { return (Component)this.MemberwiseClone(); }
  }

  public class MonoBehaviour : Component {
  }

  public class Transform : Component, IEnumerable {
    private Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

    // As in the engine, a new parent keeps the world position and scale.
    public Transform parent {
      get { return this.parentTransform; }
      set {
        Vector3 worldPosition = this.position;
        Vector3 worldScale = this.lossyScale;
        this.Attach(value);
        this.position = worldPosition;
        this.localScale = Vector3.Divide(worldScale, this.ParentScale);
      }
    }

    public Vector3 lossyScale { get { return Vector3.Scale(this.ParentScale, this.localScale); } }

    public Vector3 position {
      get { return this.ParentPosition + Vector3.Scale(this.ParentScale, this.localPosition); }
      set { this.localPosition = Vector3.Divide(value - this.ParentPosition, this.ParentScale); }
    }

    private Vector3 ParentScale {
      get { return this.parentTransform == null ? new Vector3(1, 1, 1) : this.parentTransform.lossyScale; }
    }

    private Vector3 ParentPosition {
      get { return this.parentTransform == null ? new Vector3(0, 0, 0) : this.parentTransform.position; }
    }

    // Moves it under a parent as it is, with its local values.
    internal void Attach(Transform parent) {
      this.parentTransform?.children.Remove(this);
      this.parentTransform = parent;
      parent?.children.Add(this);
    }

    public IEnumerator GetEnumerator() {
      return this.children.ToList().GetEnumerator();
    }
  }

  public class RectTransform : Transform {
  }

  public struct Vector3 {
    public float x, y, z;

    public Vector3(float x, float y, float z) {
      this.x = x; this.y = y; this.z = z;
    }

    public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
    internal static Vector3 Divide(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }

    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
    public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
    public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
    public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    public override bool Equals(object other) { return other is Vector3 v && this == v; }
    public override int GetHashCode() { return (this.x, this.y, this.z).GetHashCode(); }
  }

  public struct Vector2 {
    public float x, y;

    public Vector2(float x, float y) {
      this.x = x; this.y = y;
    }
  }

  public struct Color {
    public float r, g, b, a;

    public Color(float r, float g, float b, float a) {
      this.r = r; this.g = g; this.b = b; this.a = a;
    }
  }

  public static class Time {
    public static float deltaTime { get; internal set; }
  }

  public enum KeyCode { Escape }

  // What the host sets for one frame; EngineHost.Step clears the keys pressed and the axes at its end.
  public static class Input {
    public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
    public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
    public static Vector3 mousePosition { get; set; }

    public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

    public static float GetAxis(string axisName) {
      return axes.TryGetValue(axisName, out float value) ? value : 0f;
    }
  }

  public class CanvasGroup : Component {
    public float alpha { get; set; } = 1f;
  }

  public class Renderer : Component {
    public bool isVisible { get { return Camera.main.Sees(this.transform.position); } }
  }

  // orthographicSize is half the view's height in world units; pixelWidth x pixelHeight is the
  // window, its pixels counted from the bottom left.
  public class Camera : Component {
    public float orthographicSize = 5f;
    public int pixelWidth;
    public int pixelHeight;

    public static Camera main { get { return FindObjectOfType<Camera>(); } }

    private float HalfWidth { get { return this.orthographicSize * this.pixelWidth / this.pixelHeight; } }

    public Vector3 ScreenToWorldPoint(Vector3 p) {
      return new Vector3(
        (p.x / this.pixelWidth * 2 - 1) * this.HalfWidth, (p.y / this.pixelHeight * 2 - 1) * this.orthographicSize, p.z);
    }

    public Vector3 WorldToScreenPoint(Vector3 p) {
      return new Vector3(
        (p.x / this.HalfWidth + 1) / 2 * this.pixelWidth, (p.y / this.orthographicSize + 1) / 2 * this.pixelHeight, p.z);
    }

    internal bool Sees(Vector3 p) {
      return Math.Abs(p.x) <= this.HalfWidth && Math.Abs(p.y) <= this.orthographicSize;
    }
  }

  public static class RectTransformUtility {
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
      return cam.WorldToScreenPoint(worldPoint);
    }
  }
}

namespace UnityEngine.UI {
  public class Text : Component {
    public string text { get; set; } = "";
  }

  public class Image : Component {
    public Color color { get; set; } = new Color(1, 1, 1, 1);
  }

  public class Toggle : Component {
    public ToggleGroup group;
    private bool on;

    // As in the engine, a toggle turned on turns the others of its group off.
    public bool isOn {
      get { return this.on; }
      set {
        if (value && this.group != null) {
          foreach (Toggle other in this.group.Toggles()) {
            other.on = false;
          }
        }
        this.on = value;
      }
    }
  }

  public class ToggleGroup : Component {
    internal IEnumerable<Toggle> Toggles() {
      return EngineHost.SceneComponents().OfType<Toggle>().Where(t => t.group == this);
    }

    public IEnumerable<Toggle> ActiveToggles() {
      return this.Toggles().Where(t => t.isOn);
    }
  }
}

namespace UnityEngine.SceneManagement {
  // Not an engine API: the stand-in's scene (every object made and not destroyed) and its frame.
  public static class EngineHost {
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<GameObject> destroyed = new List<GameObject>();

    public static void Reset() {
      objects.Clear();
      destroyed.Clear();
      Input.keysDown.Clear();
      Input.axes.Clear();
    }

    public static List<GameObject> SceneObjects() {
      return objects.Where(o => o.inScene).ToList();
    }

    internal static IEnumerable<Component> SceneComponents() {
      return SceneObjects().SelectMany(o => o.components);
    }

    // One frame: Awake then Start to the behaviours new to it, then the host's input events, then
    // Update to all, each while it is active; then what was destroyed goes.
    public static void Step(float deltaTime, Action inputEvents) {
      Time.deltaTime = deltaTime;
      List<MonoBehaviour> behaviours = SceneComponents().OfType<MonoBehaviour>().ToList();
      List<MonoBehaviour> fresh = behaviours.Where(b => !b.started).ToList();
      fresh.ForEach(b => b.started = true);
      Send(fresh, "Awake");
      Send(fresh, "Start");
      inputEvents();
      Send(behaviours, "Update");

      destroyed.ForEach(o => o.Remove());
      destroyed.Clear();
      Input.keysDown.Clear();
      Input.axes.Clear();
    }

    // As on quit, every behaviour is disabled.
    public static void Quit() {
      Send(SceneComponents().OfType<MonoBehaviour>().ToList(), "OnDisable");
    }

    private static void Send(List<MonoBehaviour> behaviours, string methodName) {
      foreach (MonoBehaviour behaviour in behaviours) {
        if (behaviour.gameObject.inScene) {
          Call(behaviour, methodName);
        }
      }
    }

    internal static void Call(MonoBehaviour behaviour, string methodName) {
      MethodInfo method = behaviour.GetType().GetMethod(
        methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
      method?.Invoke(behaviour, null);
    }
  }
}
