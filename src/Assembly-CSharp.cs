/*
 * Records presses from the keyboard or a DirectInput gamepad or joystick for nine named lanes and
 * draws them as a chart of notes that scrolls down the screen, with pause, mouse-wheel scrolling
 * and time-bar scrubbing. KeyInputScript polls the devices each frame, logs the pressed lanes by
 * elapsed time, and asks NoteLaneContainerScript to add a note on a new press or to stretch the
 * held one. NoteLaneContainerScript lays the lanes out for the chosen play side and moves its
 * container down by highSpeed units per second. Pausing stops that movement; scrolling then
 * destroys the notes and replays the part of the log that fits on screen. The lane names in
 * NoteLaneContainerScript.KEYS tie the classes together, keying KEY_MAP, the press counters, the
 * lane table and the scene bars that are found by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using SharpDX.DirectInput;

/// <summary>
/// Holds the scene's config panel, button panel and the shared tooltip that NoteScript shows over
/// hovered notes.
/// </summary>
public class ConfigScript : MonoBehaviour {
  public CanvasGroup configPanel;
  public CanvasGroup buttonsPanel;
  private GameObject tooltip;

	void Start () {
    // The first toggle runs at start, so the config panel opens with the opposite of the alpha it
    // has in the scene.
    OnButtonClick();
    // GameObject.Find only finds active objects, so the tooltip must be active in the scene; it is
    // hidden only once its reference is stored.
    tooltip = GameObject.Find("Tooltip");
    tooltip.SetActive(false);
	}
	void Update () {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      // Flips the alpha between 0 and 1: an alpha of 1 gives 2 % 2 = 0, and an alpha of 0 gives 1.
      buttonsPanel.alpha = (buttonsPanel.alpha + 1) % 2;
    }
	}
  public void OnButtonClick () {
    this.configPanel.alpha = (this.configPanel.alpha + 1) % 2;
  }
  public GameObject GetTooltip() {
    return tooltip;
  }
}

public class InputCountScript : MonoBehaviour {
  void Start () {
  }
	void Update () {
	}
}

public class InputTypeScript : MonoBehaviour {
  public ToggleGroup toggleGroup;
  public enum InputType { JOYPAD, KEYBOARD };
  public InputType inputType;

  public void onClick() {
    // Reads the first line of the active toggle's child Text named Label; First throws if no
    // toggle is active or if no child Text has that name.
    String label = toggleGroup.ActiveToggles()
      .First()
      .GetComponentsInChildren<Text>()
      .Where(t => t.name == "Label")
      .First()
      .text
      .Split(new char[] { '\n', '\r' })
      .First();
    // Any label other than Controller selects keyboard input.
    if (label == "Controller") {
      inputType = InputType.JOYPAD;
    } else {
      inputType = InputType.KEYBOARD;
    }
  }
}

public class KeyInputScript : MonoBehaviour {
  /// <summary>
  /// Minimum time a lane must be held before its note starts to stretch, for key lanes and scratch
  /// lanes, in seconds.
  /// </summary>
  public float minKeyInputtingSeconds = 0.1f;
  public float minScratchInputtingSeconds = 0.4f;

  private float secondsFromStart;
  private float prevFrameSeconds;

  /// <summary>
  /// The order of the values matters: isInputJoyButton uses a key's position here as the controller
  /// button index, so KEY1 to KEY7 read buttons 0 to 6.
  /// </summary>
  Dictionary<String, SharpDX.DirectInput.Key> KEY_MAP = new Dictionary<string, Key>() {
    { "KEY1",     Key.E },
    { "KEY2",     Key.R },
    { "KEY3",     Key.T },
    { "KEY4",     Key.Y },
    { "KEY5",     Key.U },
    { "KEY6",     Key.I },
    { "KEY7",     Key.O },
    { "SCRATCH1", Key.W },
    { "SCRATCH2", Key.Q },
  };

  private NoteLaneContainerScript noteLaneContainerScript;
  private InputTypeScript inputTypeScript;

  /// <summary>
  /// Pressed lanes for each frame, keyed by this script's elapsed seconds; ReDrawInputs replays a
  /// time window of it.
  /// </summary>
  private Dictionary<float, List<string>> inputHistory = new Dictionary<float, List<string>>();
  private Dictionary<String, int> inputCounts = new Dictionary<string, int>();
  /// <summary>
  /// Lanes whose note is still being held, with that note's start data; a lane with no entry starts
  /// a new note on its next press.
  /// </summary>
  private Dictionary<String, InputtingNoteInfo> inputtingNotes = new Dictionary<string, InputtingNoteInfo>();

  private SharpDX.DirectInput.Keyboard keyboard;
  private SharpDX.DirectInput.Joystick _joy;
  /// <summary>
  /// Scratch state shared between calls: prevX starts at a value the axis cannot report, so the
  /// first read only records a position.
  /// </summary>
  private float prevStickChangeSecond = -9999f;
  private int prevX = -999999;
  private int STICK_RANGE = 10000;
  private float STICK_WAIT_TIME_SECONDS = 0.1f;
  private Key prevDirection;

  void Start()
  {
    this.noteLaneContainerScript = FindObjectOfType<NoteLaneContainerScript>();
    this.inputTypeScript = FindObjectOfType<InputTypeScript>();

    NoteLaneContainerScript.KEYS.ToList().ForEach(laneName => {
      inputCounts[laneName] = 0;
    });

    DirectInput directInput = new SharpDX.DirectInput.DirectInput();
    Guid joystickGuid = Guid.Empty;

    keyboard = new SharpDX.DirectInput.Keyboard(directInput);
    keyboard.Properties.BufferSize = 128;

    // Search a gamepad first
    foreach (SharpDX.DirectInput.DeviceInstance deviceInstance in directInput.GetDevices(SharpDX.DirectInput.DeviceType.Gamepad, DeviceEnumerationFlags.AllDevices))
    {
      joystickGuid = deviceInstance.InstanceGuid;
      break;
    }

    // If not found, search a joystick
    if (joystickGuid == Guid.Empty)
    {
      foreach (SharpDX.DirectInput.DeviceInstance deviceInstance in directInput.GetDevices(SharpDX.DirectInput.DeviceType.Joystick, DeviceEnumerationFlags.AllDevices))
      {
        joystickGuid = deviceInstance.InstanceGuid;
        break;
      }
    }
    if (joystickGuid != Guid.Empty)
    {
      // Instanciate
      _joy = new Joystick(directInput, joystickGuid);
      _joy.Properties.BufferSize = 128;

      // Enumerate axes
      foreach (DeviceObjectInstance deviceObject in _joy.GetObjects())
      {
        DeviceObjectTypeFlags flags = deviceObject.ObjectId.Flags;
        // Only objects whose flags equal one of these three values exactly get a range.
        if (flags == DeviceObjectTypeFlags.Axis
            || flags == DeviceObjectTypeFlags.AbsoluteAxis
            || flags == DeviceObjectTypeFlags.RelativeAxis)
        {
          ObjectProperties properties = _joy.GetObjectPropertiesById(deviceObject.ObjectId);
          if (properties != null) {
            try {
              // With a range of minus to plus STICK_RANGE, a jump larger than STICK_RANGE in
              // isInputScratch means that the axis wrapped around. A failure here is ignored and
              // the device keeps its own range.
              properties.Range = new InputRange(-STICK_RANGE, STICK_RANGE);
            } catch (Exception e) {
            }
          }
        }
      }
    }
  }

	void Update() {
    keyboard.Acquire();
    keyboard.Poll();

    _joy?.Acquire();
    _joy?.Poll();

    // This clock runs on its own and is not reset by pausing, so recording goes on while the chart
    // is paused.
    secondsFromStart += Time.deltaTime;

    // Lanes are tested in KEYS order, so SCRATCH1 (W) is tested before SCRATCH2 (Q) in each frame,
    // and isInputScratch depends on that order.
    List<string> inputKeys = NoteLaneContainerScript.KEYS
      .Where(laneName => {
        return this.isInput(KEY_MAP[laneName]);
      }).ToList();

    NoteLaneContainerScript.KEYS.ToList().ForEach(laneName => {
      GameObject bar = GameObject.Find(laneName);
      Image barImage = bar.GetComponent<Image>();

      // Released lanes dim their scene bar and are not counted.
      if (!inputKeys.Contains(laneName)) {
        barImage.color = new Color(barImage.color.r, barImage.color.g, barImage.color.b, 0.25f);
        return;
      }
      barImage.color = new Color(barImage.color.r, barImage.color.g, barImage.color.b, 0.9f);

      // A lane still in inputtingNotes was drawn as pressed in the previous frame, so only the
      // first frame of each press adds to the counter. This check has to run before DrawInputs
      // changes the set.
      if (inputtingNotes.ContainsKey(laneName)) {
        return;
      }

      inputCounts[laneName]++;
      Text barCountText = bar.GetComponentInChildren<Text>();
      barCountText.text = inputCounts[laneName].ToString();
		});

    inputHistory.Add(secondsFromStart, inputKeys);
    DrawInputs(secondsFromStart, inputKeys);
  }

  /// <summary>
  /// Rebuilds the chart from the log: every note is destroyed and held state is cleared, then each
  /// frame logged within start..end is replayed.
  /// </summary>
  public void ReDrawInputs (float start, float end) {
    noteLaneContainerScript.RemoveAllNotes();
    inputtingNotes.Clear();

    inputHistory
      .Where(kv => (kv.Key >= start && kv.Key <= end))
      .ToList()
      .ForEach(kv => DrawInputs(kv.Key, kv.Value));
  }

  /// <summary>
  /// Adds a note for each newly pressed lane, stretches the note of each lane that is still held,
  /// then ends the hold of every lane that is absent from keys.
  /// </summary>
  private void DrawInputs (float time, List<string> keys) {
    keys.ForEach(laneName => {
      if (inputtingNotes.ContainsKey(laneName)) {
        ApplyInputtingNote(laneName, time);
        return;
      }
      AddNote(laneName, time);
		});

    // 押されなくなったものに対しての残筆反映
    List<string> endedKeys = inputtingNotes.Keys
      .Where(laneName => {return !keys.Contains(laneName) ;}).ToList();
    foreach (string laneName in endedKeys) {
      inputtingNotes.Remove(laneName);
    }
  }

  private bool isInput (Key key) {
    // In Keyboard mode every lane is read from the keyboard; otherwise Q and W, the scratch keys in
    // KEY_MAP, are read from the joystick axis, and with no gamepad or joystick no lane is input.
    if (inputTypeScript.inputType == InputTypeScript.InputType.KEYBOARD) {
      return isInputKeyboard(key);
    }
    else if (_joy == null) {
      return false;
    }
    else if (key == Key.Q || key == Key.W) {
      return isInputScratch(key);
    }
    return isInputJoyButton(key);
  }

  private bool isInputKeyboard (Key key) {
    KeyboardState s = keyboard.GetCurrentState();
    return s.PressedKeys.Contains(key);
  }

  private bool isInputJoyButton (Key key) {
      // Maps a key lane to a controller button by its position in KEY_MAP, e.g. KEY3 (T) is index
      // 2, so it reads Buttons[2].
      int keyIndex = KEY_MAP.Values.ToList().IndexOf(key);
      return _joy.GetCurrentState().Buttons[keyIndex];
  }

  /// <summary>
  /// Treats X-axis movement as scratch input: W reports movement with direction 1 and Q reports
  /// direction -1. A still axis keeps the last direction reported for STICK_WAIT_TIME_SECONDS after
  /// its last change.
  /// </summary>
  private bool isInputScratch (Key key) {
    JoystickState state = _joy.GetCurrentState();

    // 最初
    if (prevX == -999999) {
      prevX = _joy.GetCurrentState().X;
      return false;
    }

    // 皿の速さを入力秒数で区切る
    if (prevX == state.X) {
      // No movement: the scratch counts as held only if the last direction change was under 0.1 s
      // ago and was for this key.
      return (secondsFromStart - prevStickChangeSecond) < STICK_WAIT_TIME_SECONDS
        && prevDirection == key;
      // 同じ値なので計算する必要なし
    }
    // 皿を置く位置によっては逆向きに回転になるかもだからもっかい調べる
    int direction;
    if (prevX > state.X) {
      // 反時計回り
      direction = 1;
    } else {
      // 時計回り
      direction = -1;
    }
    // 一周していたら方向を逆にする
    if (Math.Abs(state.X - prevX) > STICK_RANGE) {
      direction *= -1;
    }

    // スクラッチの切り替わりの瞬間
    if (key == Key.W && direction == 1 || key == Key.Q && direction == -1) {
      prevX = state.X;
      prevDirection = key;
      prevStickChangeSecond = secondsFromStart;
    }
    return key == Key.W && direction == 1 || key == Key.Q && direction == -1;
  }

  /// <summary>
  /// Starts a held note for the lane. The stored note is the charge object, the one that
  /// ApplyInputtingNote stretches.
  /// </summary>
  private void AddNote(string key, float time) {
    GameObject note = noteLaneContainerScript.AddNote(key, time);

    InputtingNoteInfo info = new InputtingNoteInfo();
    info.startSeconds = time;
    info.note = note;
    info.initialScale = note.transform.localScale;
    info.initialPosition = note.transform.localPosition;
    inputtingNotes.Add(key, info);
	}

  private void ApplyInputtingNote(string key, float time) {
    InputtingNoteInfo prevInfo = inputtingNotes[key];
    float d = time - prevInfo.startSeconds;
    // Lanes whose names start with KEY or SCRATCH get their own threshold; a lane with another
    // prefix is never held back.
    if ((key.StartsWith("KEY") && d < minKeyInputtingSeconds)
      || (key.StartsWith("SCRATCH") && d < this.minScratchInputtingSeconds)) {
      return;
    }

    // Stretches the note to the held duration, e.g. 0.3 s at highSpeed 5 gives a y scale of 1.5.
    Vector3 newScale = noteLaneContainerScript.CalcInputtingNoteScale(
      prevInfo.initialScale, prevInfo.startSeconds, time);
    prevInfo.note.transform.localScale = newScale;
	}

  void OnDisable()
  {
    UnityRawInput.RawKeyInput.Stop();
  }
}

/// <summary>
/// Per-lane record of a note that is being held, kept in KeyInputScript.inputtingNotes.
/// </summary>
class InputtingNoteInfo
{
  public float startSeconds { get; set; }
  public GameObject note { get; set; }
  public Vector3 initialScale { get; set; }
  public Vector3 initialPosition { get; set; }
}

/// <summary>
/// Builds the lanes, places notes at time times highSpeed inside them, and scrolls, pauses and
/// scrubs the chart by moving this container.
/// </summary>
public class NoteLaneContainerScript : MonoBehaviour {
  public GameObject whiteNote;
  public GameObject whiteChargeNote;
  public GameObject blackNote;
  public GameObject blackChargeNote;
  public GameObject scratch1Note;
  public GameObject scratch1ChargeNote;
  public GameObject scratch2Note;
  public GameObject scratch2ChargeNote;

  public GameObject keyNoteLane;
  public GameObject scratchNoteLane;
  public GameObject laneSeparator;

  public float highSpeed = 5.0f;
  public string playSide = "1P";

  public float widthRatio = 0.6f;

  private bool isAutoScroll = true;
  private float secondsFromStart;

  private float viewportTop;
  private float viewportBottom;

  /// <summary>
  /// Hours, minutes, seconds and tenths, e.g. 75.34 s is shown as 00:01:15.3.
  /// </summary>
  private readonly string TIME_FORMAT = "hh\\:mm\\:ss\\.f";

  public static readonly string[] KEYS = {
    "KEY1", "KEY2", "KEY3", "KEY4", "KEY5", "KEY6", "KEY7", "SCRATCH1", "SCRATCH2"
  };
  /// <summary>
  /// Lane order from left to right for each play side; SCRATCH1 must come before SCRATCH2 because
  /// SCRATCH2 reuses the lane created just before it.
  /// </summary>
  public static readonly Dictionary<String, String[]> PLAYSIDE_KEYS = new Dictionary<string, String[]>() {
    { "1P", new string[]{ "SCRATCH1", "SCRATCH2", "KEY1", "KEY2", "KEY3", "KEY4", "KEY5", "KEY6", "KEY7" } },
    { "2P", new string[]{ "KEY1", "KEY2", "KEY3", "KEY4", "KEY5", "KEY6", "KEY7", "SCRATCH1", "SCRATCH2" } },
  };

  private Vector3 prevViewportLeftTop;
  private Dictionary<string, LaneNoteInfo> keyLane;

  private void Awake () {
    // SCRATCH2 is marked isSameAsPrevLane, so both scratch note types are drawn in one lane object
    // and only one separator is made for them.
    keyLane = new Dictionary<String, LaneNoteInfo>() {
      { "SCRATCH1", new LaneNoteInfo() { lanePrefab = scratchNoteLane, notePrefab = scratch1Note, chargeNotePrefab = scratch1ChargeNote } },
      { "SCRATCH2", new LaneNoteInfo() { lanePrefab = scratchNoteLane, notePrefab = scratch2Note, chargeNotePrefab = scratch2ChargeNote, isSameAsPrevLane = true } },

      { "KEY1",     new LaneNoteInfo() { lanePrefab = keyNoteLane, notePrefab = whiteNote, chargeNotePrefab = whiteChargeNote } },
      { "KEY2",     new LaneNoteInfo() { lanePrefab = keyNoteLane, notePrefab = blackNote, chargeNotePrefab = blackChargeNote } },
      { "KEY3",     new LaneNoteInfo() { lanePrefab = keyNoteLane, notePrefab = whiteNote, chargeNotePrefab = whiteChargeNote } },
      { "KEY4",     new LaneNoteInfo() { lanePrefab = keyNoteLane, notePrefab = blackNote, chargeNotePrefab = blackChargeNote } },
      { "KEY5",     new LaneNoteInfo() { lanePrefab = keyNoteLane, notePrefab = whiteNote, chargeNotePrefab = whiteChargeNote } },
      { "KEY6",     new LaneNoteInfo() { lanePrefab = keyNoteLane, notePrefab = blackNote, chargeNotePrefab = blackChargeNote } },
      { "KEY7",     new LaneNoteInfo() { lanePrefab = keyNoteLane, notePrefab = whiteNote, chargeNotePrefab = whiteChargeNote } },
    };
  }

  private KeyInputScript keyInputScript;
  private TimeBarKnobScript timeBarKnobScript;

  private GameObject firstSeparator;

  void Start () {
    keyInputScript = FindObjectOfType<KeyInputScript>();
    timeBarKnobScript = FindObjectOfType<TimeBarKnobScript>();

    Vector3 viewportLeftTop = this.GetViewportLeftTop();
    this.viewportTop = -viewportLeftTop.y;

    Vector3 viewportRightBottom = GetViewportRightBottom();
    this.viewportBottom = -viewportRightBottom.y;

    AddLanes();
    this.prevViewportLeftTop = viewportLeftTop;

    Vector3 before = this.gameObject.transform.localPosition;
    this.gameObject.transform.localPosition = new Vector3(
      before.x, this.viewportTop, before.z);

    AddFirstSeparator();
    ResetLanePosition();
  }

  /// <summary>
  /// Creates one lane and one separator for each lane name not marked isSameAsPrevLane, and parents
  /// the lanes to this container so that moving it scrolls them.
  /// </summary>
  private void AddLanes () {
    LaneNoteInfo prevLaneInfo = null;
    foreach(string laneName in PLAYSIDE_KEYS[playSide]) {
      LaneNoteInfo ln = keyLane[laneName];
      // 同色のレーンが初出だったらそのまま
      if (ln.isSameAsPrevLane) {
        ln.lane = prevLaneInfo.lane;
        continue;
      }

      GameObject lane = Instantiate(ln.lanePrefab);
      // 初期状態のサイズを保持
      ln.initialScale = lane.transform.localScale;
      lane.transform.localScale = CalcRatioScale(lane.transform.localScale);
      lane.transform.parent = this.gameObject.transform;
      ln.lane = lane;

      GameObject separator = Instantiate(laneSeparator);
      ln.separator = separator;

      prevLaneInfo = ln;
    }
  }

  private void AddFirstSeparator () {
    this.firstSeparator = Instantiate(laneSeparator);
  }

  private void ResetLanePosition () {
    // Replaces the inspector value with the x/y ratio of the viewport point, plus 10%; e.g. a
    // point at (-8, -5) gives 8 / 5 * 1.1 = 1.76.
    this.widthRatio = GetViewportLeftTop().x / GetViewportLeftTop().y * 1.1f;

    float totalWidth = 0;
    foreach(string laneName in PLAYSIDE_KEYS[playSide]) {
      LaneNoteInfo ln = keyLane[laneName];
      if (!ln.isSameAsPrevLane) {
        ln.lane.transform.localScale = CalcRatioScale(ln.initialScale);
        totalWidth += ln.lane.transform.localScale.x;
      }
    }

    // Centers the lanes: the container's left edge goes to minus half the total lane width.
    Vector3 before = this.gameObject.transform.localPosition;
    this.gameObject.transform.localPosition = new Vector3(
      (-totalWidth / 2), before.y, before.z);
    float left = this.gameObject.transform.localPosition.x;

    foreach(string laneName in PLAYSIDE_KEYS[playSide]) {
      LaneNoteInfo ln = keyLane[laneName];
      if (ln.isSameAsPrevLane) {
        continue;
      }
      // Lanes sit side by side from that edge, and each lane's separator marks its right edge.
      ln.lane.transform.position = new Vector3(left, ln.lane.transform.position.y, ln.lane.transform.position.z);
      left += ln.lane.transform.localScale.x;

      ln.separator.transform.localPosition = new Vector3(left, 0f, 0f);
    }

    this.firstSeparator.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x, 0f, 0f);
  }

  private Vector3 GetViewportLeftTop () {
    return Camera.main.ScreenToWorldPoint(new Vector3(0, 1, 0));
  }

  private Vector3 GetViewportRightBottom () {
    return Camera.main.ScreenToWorldPoint(new Vector3(1, 0, 0));
  }

  private float currentShowSeconds;
  private Nullable<float> pauseSeconds;

	// Update is called once per frame
	void Update () {
    secondsFromStart += Time.deltaTime;

    Vector3 viewportLeftTop = GetViewportLeftTop();

    // A change in the camera's visible area triggers a new layout.
    if (this.prevViewportLeftTop != viewportLeftTop) {
      this.prevViewportLeftTop = viewportLeftTop;
      ResetLanePosition();
    }

    float wheel = Input.GetAxis("Mouse ScrollWheel");
    if (wheel != 0f) {
      Pause();
      // Each wheel step moves the view 3 s per unit of axis; e.g. 0.1 scrolls 0.3 s later.
      float after = currentShowSeconds + wheel * 3f;
      ScrollToTime(after);
      // Pause has set pauseSeconds, so this is the fraction of the recorded time; SetPosition
      // keeps values past either end on the bar.
      timeBarKnobScript.SetPosition(after / (pauseSeconds ?? 0));
    }

    if (!this.isAutoScroll) {
      return;
    }

    Text lastTimeText = GameObject.Find("LastTimeText").GetComponent<Text>();
    TimeSpan timeSpan = TimeSpan.FromSeconds(secondsFromStart);
    lastTimeText.text = timeSpan.ToString(this.TIME_FORMAT);

    Text currentTimeText = GameObject.Find("CurrentTimeText").GetComponent<Text>();
    timeSpan = TimeSpan.FromSeconds(0);
    currentTimeText.text = timeSpan.ToString(this.TIME_FORMAT);

    // A note added at time t sits t * highSpeed up in its lane, so the container moves down by the
    // same amount and the newest notes appear near viewportTop.
    float seconds = secondsFromStart * highSpeed;
    Vector3 before = this.gameObject.transform.localPosition;
    this.gameObject.transform.localPosition = new Vector3(
      before.x, this.viewportTop - seconds, before.z);

    this.currentShowSeconds = secondsFromStart;
  }

  /// <summary>
  /// Called by the time bar: ratio 0 is the start of recording and 1 is the moment of pausing.
  /// </summary>
  public void ScrollToRatio (float ratio) {
    Pause();
    ScrollToTime((pauseSeconds ?? 0) * ratio);
  }

  private void ScrollToTime (float end) {
    float redrawPadding = 0.5f;
    // The window start is the time that is one screen height earlier, (viewportTop + viewportBottom)
    // / highSpeed seconds before end.
    float start = end - ((viewportTop + viewportBottom) / highSpeed);
    // A null pauseSeconds makes this comparison false. When end is clamped to pauseSeconds, start
    // moves back by the same amount so the window keeps its length, e.g. end 12 and pause 10 with
    // a 2 s window give start 8 and end 10.
    if (end > pauseSeconds) {
      start -= (end - (pauseSeconds ?? 0));
      end = (pauseSeconds ?? 0);
    }
    if (end < 0) {
      end = 0;
    }
    // Puts the note for time end at viewportTop, the same position auto scroll gives at that time.
    float py = -1 * (end * highSpeed) + viewportTop;

    Vector3 before = this.gameObject.transform.localPosition;
    this.gameObject.transform.localPosition = new Vector3(
      before.x, py, before.z);

    // Replays half a second beyond each side of the window, so notes that are partly on screen are
    // drawn too.
    keyInputScript.ReDrawInputs(start - redrawPadding, end + redrawPadding);

    GameObject.Find("CurrentTimeText").GetComponent<Text>().text
      = TimeSpan.FromSeconds(end).ToString(this.TIME_FORMAT);
    currentShowSeconds = end;
  }

  /// <summary>
  /// Creates the tap note and the charge note at the same place in the lane and returns the charge
  /// note, which KeyInputScript stretches while the lane is held.
  /// </summary>
  public GameObject AddNote (string key, float time) {
    GameObject lane = this.keyLane[key].lane;
    GameObject notePrefab = this.keyLane[key].notePrefab;
    GameObject chargePrefab = this.keyLane[key].chargeNotePrefab;

    GameObject charge = Instantiate(chargePrefab);
    GameObject note = Instantiate(notePrefab);
    charge.transform.localScale = CalcRatioScale(charge.transform.localScale);
    note.transform.localScale = CalcRatioScale(note.transform.localScale);

    charge.transform.parent = lane.transform;
    charge.transform.localPosition = new Vector3(0.5f, time * highSpeed, 0);

    note.transform.parent = lane.transform;
    note.transform.localPosition = new Vector3(0.5f, time * highSpeed, 0);

    return charge;
  }

  public Vector3 CalcInputtingNoteScale(Vector3 initialScale, float startSeconds, float time) {
    float newY = (time - startSeconds) * highSpeed;
    return new Vector3(initialScale.x, newY, initialScale.z);
  }

  public Vector3 CalcInputtingNotePosition(Vector3 initialPosition, Vector3 newScale) {
    return new Vector3(initialPosition.x, initialPosition.y, initialPosition.z);
  }

  /// <summary>
  /// Only lays out the existing lanes in the other order; lanes are not created again.
  /// </summary>
  public void SetPlaySide (string newPlaySide) {
    if (newPlaySide == playSide) {
      return;
    }
    playSide = newPlaySide;
    ResetLanePosition();
  }

  private Vector3 CalcRatioScale (Vector3 scale) {
    return new Vector3(scale.x * this.widthRatio, scale.y, scale.z);
  }

  /// <summary>
  /// Does nothing while paused, so pauseSeconds keeps the first pause time, the upper limit for
  /// scrolling.
  /// </summary>
  public void Pause () {
    if (!isAutoScroll) {
      return;
    }
    isAutoScroll = false;
    pauseSeconds = secondsFromStart;

    Text lastTimeText = GameObject.Find("LastTimeText").GetComponent<Text>();
    lastTimeText.text = TimeSpan.FromSeconds(secondsFromStart).ToString(this.TIME_FORMAT);
  }

  /// <summary>
  /// The clock kept running during the pause, so auto scroll jumps to the current time. Replayed
  /// notes are removed and drawing continues live.
  /// </summary>
  public void Play () {
    if (isAutoScroll) {
      return;
    }
    this.isAutoScroll = true;
    pauseSeconds = null;

    RemoveAllNotes();
  }

  public bool IsAutoScroll () {
    return this.isAutoScroll;
  }

  /// <summary>
  /// Destroys the children of each lane, which are the notes; the lanes stay. Separators are not
  /// parented here, so they also stay.
  /// </summary>
  public void RemoveAllNotes () {
    foreach (Transform childLane in this.gameObject.transform) {
      foreach (Transform child in childLane.transform) {
        GameObject.Destroy(child.gameObject);
      }
    }
  }
}

class LaneNoteInfo
{
  public GameObject lane { get; set; }
  public GameObject separator { get; set; }
  public GameObject lanePrefab { get; set; }
  public GameObject notePrefab { get; set; }
  public GameObject chargeNotePrefab { get; set; }
  /// <summary>
  /// Set for a lane that shares the previous lane's object; such an entry gets no separator or
  /// initialScale.
  /// </summary>
  public bool isSameAsPrevLane = false;
  public Vector3 initialScale;
}

public class NoteScript : MonoBehaviour {
  /// <summary>
  /// Becomes true in the first frame the note is visible; after that, the note is destroyed once it
  /// leaves view. A note that is never seen stays.
  /// </summary>
  private new bool enabled = false;
  private new Renderer renderer;
  private new RectTransform rectTransform;

	void Start () {
    renderer = GetComponent<Renderer>();
    rectTransform = GetComponent<RectTransform>();
    configScript = FindObjectOfType<ConfigScript>();
	}

	void Update () {
    if (!this.enabled && this.renderer.isVisible) {
      this.enabled = true;
      return;
    }

    if (this.enabled && !this.renderer.isVisible) {
      Destroy(this.gameObject);
    }
	}

  private ConfigScript configScript;

  void OnMouseEnter()
  {
    float y = this.gameObject.transform.lossyScale.y / 2;
    Vector3 noteTop = this.gameObject.transform.position + new Vector3(0, y, 0);
    // The tooltip goes 1.6 units toward the screen center from the note's top, e.g. to the right
    // for a note at x = -2.
    Vector3 outside = new Vector3(this.gameObject.transform.position.x < 0 ? 1.6f : -1.6f, 0, 0);
    Vector3 onScreenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, noteTop + outside);

    GameObject tooltip = this.configScript.GetTooltip();
    tooltip.SetActive(true);
    tooltip.transform.position = onScreenPos;
  }

  void OnMouseExit()
  {
    this.configScript.GetTooltip().SetActive(false);
  }
}

public class PlayPauseButtonScript : MonoBehaviour {
  private NoteLaneContainerScript noteLaneContainerScript;
  void Start () {
    this.noteLaneContainerScript = FindObjectOfType<NoteLaneContainerScript>();
	}

	/// <summary>
	/// The label names the action a click will take: Pause while the chart scrolls, Play while
	/// paused.
	/// </summary>
	void Update () {
    if (this.noteLaneContainerScript.IsAutoScroll()) {
      this.gameObject.GetComponentsInChildren<Text>().First().text = "Pause";
    } else {
      this.gameObject.GetComponentsInChildren<Text>().First().text = "Play";
    }
	}

  public void OnClick () {
    if (this.noteLaneContainerScript.IsAutoScroll()) {
      this.noteLaneContainerScript.Pause();
    } else {
      this.noteLaneContainerScript.Play();
    }
  }
}

public class TimeBarKnobScript : MonoBehaviour {
  private NoteLaneContainerScript noteLaneContainerScript;
  void Start () {
    this.noteLaneContainerScript = FindObjectOfType<NoteLaneContainerScript>();
  }

  /// <summary>
  /// The knob is a child of the time bar, whose local x runs from 0 at its left end to 1 at its
  /// right end; a ratio past either end keeps the knob on the bar.
  /// </summary>
  public void SetPosition (float ratio) {
    Vector3 before = this.gameObject.transform.localPosition;
    this.gameObject.transform.localPosition = new Vector3(
      Math.Max(0f, Math.Min(1f, ratio)), before.y, before.z);
  }

  /// <summary>
  /// Turns the pointer into a ratio along the bar; e.g. a bar at x = -3 with width 6 and the
  /// pointer at x = 0 gives 0.5, which is half of the recorded time after the clamp.
  /// </summary>
  void OnMouseDrag () {
    Transform bar = this.gameObject.transform.parent;
    Vector3 pointer = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    SetPosition((pointer.x - bar.position.x) / bar.lossyScale.x);
    this.noteLaneContainerScript.ScrollToRatio(this.gameObject.transform.localPosition.x);
  }
}
