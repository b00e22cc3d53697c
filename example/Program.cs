// The host's part, as the engine would play it: builds the scene that the scripts of
// src/Assembly-CSharp.cs look up, runs one frame for each line typed, and after each line prints
// what the scene then shows. The tokens of a line are listed in README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SharpDX.DirectInput;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Viewer {
  // A 32nd of a second is exact in binary, so frame times add up without rounding.
  public const float FrameSeconds = 1f / 32;

  /// <summary>
  /// Plugged in by the constructor as the only device; x= and b0 to b6 write straight into it, and
  /// Screen prints the X range set on it.
  /// </summary>
  public readonly Pad gamepad = new Pad();
  public readonly Camera camera;
  public readonly ConfigScript config;
  public readonly InputTypeScript inputType;
  public readonly NoteLaneContainerScript container;
  public readonly PlayPauseButtonScript playPause;
  public readonly TimeBarKnobScript knob;
  public readonly GameObject tooltip;
  private readonly Toggle controller;
  private readonly Toggle keyboard;
  /// <summary>
  /// Kept across lines so that a later leave token sends OnMouseExit to the same note; null when
  /// the hovered lane had no notes.
  /// </summary>
  private GameObject hovered;

  public Viewer() {
    // Reset must come first because every new GameObject joins EngineHost's list; without it a
    // second Viewer, as one test makes, would leave the first one's objects ahead in that list,
    // where Find would return them.
    EngineHost.Reset();
    Devices.keysHeld.Clear();
    Devices.plugged.Clear();
    Devices.plugged.Add(this.gamepad);
    UnityRawInput.RawKeyInput.Start();

    this.camera = new GameObject("Main Camera").AddComponent<Camera>();
    // With orthographicSize 5, 800 by 600 gives a half width of 5 * 800 / 600 = 6.67 world units
    // and a half height of 5.
    this.camera.pixelWidth = 800;
    this.camera.pixelHeight = 600;
    new GameObject("LastTimeText").AddComponent<Text>();
    new GameObject("CurrentTimeText").AddComponent<Text>();
    this.tooltip = new GameObject("Tooltip");
    // Screen finds each bar by its lane name: an Image alpha above 0.5 reads as lit, and its only
    // Text is the Count child.
    foreach (string laneName in NoteLaneContainerScript.KEYS) {
      GameObject bar = new GameObject(laneName);
      bar.AddComponent<Image>();
      Child(bar, "Count").AddComponent<Text>();
    }

    this.config = new GameObject("Config").AddComponent<ConfigScript>();
    this.config.configPanel = new GameObject("ConfigPanel").AddComponent<CanvasGroup>();
    this.config.buttonsPanel = new GameObject("ButtonsPanel").AddComponent<CanvasGroup>();

    this.inputType = new GameObject("InputType").AddComponent<InputTypeScript>();
    this.inputType.toggleGroup = this.inputType.gameObject.AddComponent<ToggleGroup>();
    this.controller = this.AddToggle("Controller");
    this.keyboard = this.AddToggle("Keyboard");
    // Set after both toggles exist, since isOn turns off the other toggles of the group found in
    // the scene.
    this.controller.isOn = true;

    new GameObject("KeyInput").AddComponent<KeyInputScript>();
    this.container = new GameObject("NoteLaneContainer").AddComponent<NoteLaneContainerScript>();
    // The names passed on to clones are what NotesOf and Screen match: a SCRATCH1 or SCRATCH2
    // prefix, and Charge.
    this.container.whiteNote = Prefab("WhiteNote", 0.8f, 0.2f);
    this.container.whiteChargeNote = Prefab("WhiteChargeNote", 0.8f, 0.2f);
    this.container.blackNote = Prefab("BlackNote", 0.8f, 0.2f);
    this.container.blackChargeNote = Prefab("BlackChargeNote", 0.8f, 0.2f);
    this.container.scratch1Note = Prefab("SCRATCH1Note", 0.8f, 0.2f);
    this.container.scratch1ChargeNote = Prefab("SCRATCH1ChargeNote", 0.8f, 0.2f);
    this.container.scratch2Note = Prefab("SCRATCH2Note", 0.8f, 0.2f);
    this.container.scratch2ChargeNote = Prefab("SCRATCH2ChargeNote", 0.8f, 0.2f);
    this.container.keyNoteLane = Prefab("KeyNoteLane", 1f, 1f);
    this.container.scratchNoteLane = Prefab("ScratchNoteLane", 1.5f, 1f);
    this.container.laneSeparator = Prefab("LaneSeparator", 0.05f, 10f);

    this.playPause = new GameObject("PlayPauseButton").AddComponent<PlayPauseButtonScript>();
    Child(this.playPause.gameObject, "Text").AddComponent<Text>();

    GameObject timeBar = new GameObject("TimeBar");
    timeBar.transform.localPosition = new Vector3(-5f, -4.5f, 0);
    timeBar.transform.localScale = new Vector3(10f, 0.2f, 1);
    // Child keeps the knob's world position and scale, so its local values turn into bar units:
    // scale (0.1, 5, 1), and local x 0 at the bar's left end (world -5) up to 1 at its right end
    // (world 5).
    this.knob = Child(timeBar, "Knob").AddComponent<TimeBarKnobScript>();
    this.knob.transform.localPosition = new Vector3(1f, 0, 0);
  }

  private static GameObject Child(GameObject parent, string name) {
    GameObject child = new GameObject(name);
    child.transform.parent = parent.transform;
    return child;
  }

  private Toggle AddToggle(string caption) {
    Toggle toggle = new GameObject(caption + "Toggle").AddComponent<Toggle>();
    toggle.group = this.inputType.toggleGroup;
    Text label = Child(toggle.gameObject, "Label").AddComponent<Text>();
    label.text = caption;
    return toggle;
  }

  private static GameObject Prefab(string name, float width, float height) {
    GameObject prefab = new GameObject(name) { isPrefab = true };
    prefab.transform.localScale = new Vector3(width, height, 1);
    if (name.EndsWith("Note")) {
      prefab.AddComponent<NoteScript>();
      prefab.AddComponent<Renderer>();
    }
    return prefab;
  }

  // Runs the line's frame, as many times as a number first asks, and returns what the scene shows.
  public string Run(string line) {
    // Only the first token may be a count: "3 E" holds E for three frames, while "E 3" reports 3
    // as unknown. A count of 0 or less runs no frame, yet the screen is still printed.
    List<string> tokens = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
    int times = 1;
    if (tokens.Count > 0 && int.TryParse(tokens[0], out int repeat)) {
      times = repeat;
      tokens.RemoveAt(0);
    }
    for (int i = 0; i < times; i++) {
      this.Frame(tokens, i == 0);
    }
    return this.Screen();
  }

  private void Frame(List<string> tokens, bool report) {
    // Keys and buttons last only through the frames whose line names them, but the pad's x stays
    // until another x= token, so a turntable position persists over empty frames.
    Devices.keysHeld.Clear();
    Array.Clear(this.gamepad.buttons);
    // Clicks and pointer actions are queued to run inside Step, after Awake and Start and before
    // Update; keys, axes and the pad are set now so that Update reads them.
    List<Action> events = new List<Action>();
    foreach (string token in tokens) {
      string name = token.Split('=')[0];
      // The value is whatever follows the first '=', and is empty when there is none.
      string value = token.Substring(name.Length).TrimStart('=');
      switch (name) {
        case "esc": Input.keysDown.Add(KeyCode.Escape); break;
        case "wheel": Input.axes["Mouse ScrollWheel"] = Number(value); break;
        case "x": this.gamepad.x = int.Parse(value); break;
        case "size":
          this.camera.pixelWidth = int.Parse(value.Split('x')[0]);
          this.camera.pixelHeight = int.Parse(value.Split('x')[1]);
          break;
        case "config": events.Add(this.config.OnButtonClick); break;
        case "playpause": events.Add(this.playPause.OnClick); break;
        case "controller": events.Add(() => this.Choose(this.controller)); break;
        case "keyboard": events.Add(() => this.Choose(this.keyboard)); break;
        case "1P": case "2P": events.Add(() => this.container.SetPlaySide(name)); break;
        case "drag": events.Add(() => this.Drag(Number(value))); break;
        // A hover whose value is not a lane name fails the guard and falls through to default,
        // where it is reported as unknown.
        case "hover" when NoteLaneContainerScript.KEYS.Contains(value): events.Add(() => this.Hover(value)); break;
        case "leave": events.Add(() => this.hovered?.SendMessage("OnMouseExit")); break;
        default:
          // Only whole tokens match: Q to O are keyboard keys, b0 to b6 press pad buttons 0 to 6,
          // and b7 or anything else is unknown.
          if (Enum.GetNames(typeof(Key)).Contains(token)) {
            Devices.keysHeld.Add(Enum.Parse<Key>(token));
          } else if (token.Length == 2 && token[0] == 'b' && token[1] >= '0' && token[1] <= '6') {
            this.gamepad.buttons[token[1] - '0'] = true;
          } else if (report) {
            Console.Error.WriteLine("unknown token: " + token);
          }
          break;
      }
    }
    EngineHost.Step(FrameSeconds, () => events.ForEach(e => e()));
  }

  private static float Number(string text) {
    return float.Parse(text, CultureInfo.InvariantCulture);
  }

  private void Choose(Toggle toggle) {
    // isOn comes first so the group's other toggle is already off when onClick runs.
    toggle.isOn = true;
    this.inputType.onClick();
  }

  // The pointer goes to that fraction along the time bar, and the knob is dragged there.
  private void Drag(float fraction) {
    Transform bar = this.knob.transform.parent;
    // At fraction 0.5 the point is world (0, -4.5), which the 800 by 600 camera maps to screen
    // (400, 30). Fractions outside 0 to 1 are passed on unclamped.
    Vector3 pointer = bar.position + new Vector3(fraction * bar.lossyScale.x, 0, 0);
    Input.mousePosition = this.camera.WorldToScreenPoint(pointer);
    this.knob.gameObject.SendMessage("OnMouseDrag");
  }

  private void Hover(string laneName) {
    // The last child is the lane's newest note; with none, nothing is hovered and no message goes
    // out. The note hovered before gets no OnMouseExit.
    this.hovered = this.NotesOf(laneName).LastOrDefault()?.gameObject;
    this.hovered?.SendMessage("OnMouseEnter");
  }

  // The lanes stand left to right in play-side order; the two scratch lanes share one, where each
  // note's name tells which of them drew it.
  public List<Transform> NotesOf(string laneName) {
    // SCRATCH2 is dropped so that list indexes line up with the container's lanes, where one lane
    // serves both scratch directions.
    List<string> lanes = NoteLaneContainerScript.PLAYSIDE_KEYS[this.container.playSide]
      .Where(k => k != "SCRATCH2").ToList();
    Transform lane = this.container.transform.Cast<Transform>().OrderBy(l => l.position.x)
      .ElementAt(lanes.IndexOf(laneName == "SCRATCH2" ? "SCRATCH1" : laneName));
    return lane.Cast<Transform>()
      .Where(n => !laneName.StartsWith("SCRATCH") || n.name.StartsWith(laneName)).ToList();
  }

  // Texts, the button's label, each lane (lit or off, its count, each charge note as its time and
  // length), the panels' alpha, the input type, the knob's place on the bar, the tooltip, the pad.
  public string Screen() {
    List<string> parts = new List<string> {
      GameObject.Find("LastTimeText").GetComponent<Text>().text + " "
        + GameObject.Find("CurrentTimeText").GetComponent<Text>().text
        + " [" + this.playPause.GetComponentInChildren<Text>().text + "]"
    };
    foreach (string laneName in NoteLaneContainerScript.PLAYSIDE_KEYS[this.container.playSide]) {
      GameObject bar = GameObject.Find(laneName);
      IEnumerable<string> notes = this.NotesOf(laneName).Where(n => n.name.Contains("Charge"))
        .Select(n => Format(n.localPosition.y / this.container.highSpeed) + ":" + Format(n.localScale.y));
      parts.Add(laneName + (bar.GetComponent<Image>().color.a > 0.5f ? " lit " : " off ")
        + bar.GetComponentInChildren<Text>().text + " " + string.Join(" ", notes));
    }
    Vector3 tip = this.tooltip.transform.position;
    parts.Add("config " + this.config.configPanel.alpha + " buttons " + this.config.buttonsPanel.alpha
      + " " + this.inputType.inputType + " knob " + Format(this.knob.transform.localPosition.x)
      + " tooltip " + (this.tooltip.activeSelf ? Format(tip.x) + "," + Format(tip.y) : "off")
      + " pad " + this.gamepad.xRange.Minimum + ".." + this.gamepad.xRange.Maximum);
    return string.Join(" | ", parts);
  }

  private static string Format(float value) {
    return value.ToString("0.00", CultureInfo.InvariantCulture);
  }

  // At the end of input the behaviours are disabled, as the engine does on quit.
  public void Quit() {
    EngineHost.Quit();
    // Printed after OnDisable has reached every behaviour, so it shows whether that stopped the
    // hook the constructor started.
    Console.WriteLine("quit: raw key input " + (UnityRawInput.RawKeyInput.IsRunning ? "running" : "stopped"));
  }

  public static void Main() {
    Viewer viewer = new Viewer();
    string line;
    while ((line = Console.ReadLine()) != null) {
      Console.WriteLine(viewer.Run(line));
    }
    viewer.Quit();
  }
}
