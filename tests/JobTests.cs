/*
 * Tests type lines into the viewer as a user would, one Run per line, then check the objects and
 * texts the scripts left in the scene. Frame counts are chosen so times land on round values, 32
 * frames making one second. The tests run from lighting and counting presses, through the
 * timeline, pause, wheel and knob seeking, to lane layout, panels, the tooltip and the choice of
 * device.
 */
using System.Collections.Generic;
using System.Linq;
using SharpDX.DirectInput;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// One test for each thing the viewer does. A frame is 1/32 s.
public class JobTests : SceneTest {
  [Fact]
  public void KeyboardKeysLightCountAndDrawNotes() {
    this.viewer.Run("keyboard");
    // The keyboard line is frame 1, so E is held through frames 2 to 6 and counts as one press.
    this.viewer.Run("5 E");
    Assert.Equal(0.9f, Alpha("KEY1"));
    Assert.Equal(0.25f, Alpha("KEY2"));
    Assert.Equal("1", Count("KEY1"));
    // The empty line, frame 7, dims KEY1; pressing again on frame 8 counts a second press.
    this.viewer.Run("");
    Assert.Equal(0.25f, Alpha("KEY1"));
    this.viewer.Run("E");
    Assert.Equal("2", Count("KEY1"));

    // A note and a charge note for each press; the first held 4 frames past its start.
    List<Transform> notes = this.viewer.NotesOf("KEY1");
    Assert.Equal(4, notes.Count);
    // Each charge time is the frame of its press over 32.
    Assert.Equal(new[] { 2 / 32f, 8 / 32f }, ChargeTimes("KEY1"));
    Assert.Equal(4 / 32f * 5, notes[0].localScale.y);
    Assert.Equal(0.2f, notes[1].localScale.y);
  }

  [Fact]
  public void InputTypeChoosesButtonsOrKeys() {
    for (int i = 0; i < 7; i++) {
      // The controller is chosen at start, so b0 to b6 light KEY1 to KEY7 and the E held alongside
      // is ignored.
      this.viewer.Run("E b" + i);
      Assert.Equal(new[] { "KEY" + (i + 1) }, LitLanes());
    }
    this.viewer.Run("keyboard");
    // On keyboard the button is ignored and E lights KEY1; back on controller, b1 lights KEY2.
    this.viewer.Run("E b1");
    Assert.Equal(new[] { "KEY1" }, LitLanes());
    this.viewer.Run("controller");
    this.viewer.Run("E b1");
    Assert.Equal(new[] { "KEY2" }, LitLanes());
  }

  [Fact]
  public void TurntableLightsScratchLanesByDirection() {
    this.viewer.Run("x=0");
    // x persists between lines, so the four empty frames hold it at -100 before it jumps to 100.
    this.viewer.Run("x=-100");
    Assert.Equal(new[] { "SCRATCH1" }, LitLanes());
    this.viewer.Run("4");
    this.viewer.Run("x=100");
    Assert.Equal(new[] { "SCRATCH2" }, LitLanes());

    this.viewer.Run("keyboard");
    this.viewer.Run("W");
    Assert.Equal(new[] { "SCRATCH1" }, LitLanes());
    this.viewer.Run("Q");
    Assert.Equal(new[] { "SCRATCH2" }, LitLanes());
  }

  [Fact]
  public void TimelineShowsTimeAndScrollsNotesDown() {
    this.viewer.Run("31");
    this.viewer.Run("b0");
    Assert.Equal("00:00:01.0", TextOf("LastTimeText"));
    Transform note = this.viewer.NotesOf("KEY1")[1];
    Assert.Equal(Top, note.position.y, 4);
    this.viewer.Run("16");
    // Sixteen frames, half a second, move the note 2.5 units down.
    Assert.Equal(Top - 2.5f, note.position.y, 4);
  }

  [Fact]
  public void PauseFreezesTheViewAndPlayGoesLive() {
    this.viewer.Run("b0");
    this.viewer.Run("31");
    Assert.Equal("Pause", Label());
    this.viewer.Run("playpause");
    Assert.Equal("Play", Label());
    float y = this.viewer.container.transform.position.y;
    // While paused, 32 frames leave the last time at 1.0 and the container where it was.
    this.viewer.Run("32");
    Assert.Equal("00:00:01.0", TextOf("LastTimeText"));
    Assert.Equal(y, this.viewer.container.transform.position.y);

    this.viewer.Run("wheel=-0.2");
    Assert.Equal(2, this.viewer.NotesOf("KEY1").Count);
    this.viewer.Run("playpause");
    Assert.Equal("Pause", Label());
    // 67 frames, 2.09 s, read as 00:00:02.0, and the first frame's press has scrolled out.
    Assert.Equal("00:00:02.0", TextOf("LastTimeText"));
    Assert.Empty(this.viewer.NotesOf("KEY1"));
  }

  [Fact]
  public void WheelScrollsBackAndRedrawsTheWholeView() {
    this.viewer.Run("32");
    // Presses land on frame 33 (1.03 s) and frame 129 (4.03 s); the wheel turns on frame 187.
    this.viewer.Run("b0");
    this.viewer.Run("95");
    this.viewer.Run("b0");
    this.viewer.Run("57");
    this.viewer.Run("wheel=-1");
    // wheel=-1 pauses and steps 96 frames, 3 s, back from 186/32 = 5.81 s to 2.81 s; the knob
    // reads 90 of 187 frames.
    Assert.Equal("Play", Label());
    Assert.Equal("00:00:02.8", TextOf("CurrentTimeText"));
    Assert.Equal((186 - 96) / 187f, Knob(), 5);
    // The view shows 2.81 s back to 0.81 s: the press at 1.03 s near its bottom, not the one at 4.03 s.
    Assert.Equal(new[] { 33 / 32f }, ChargeTimes("KEY1"));
  }

  [Fact]
  public void DraggingTheKnobSeeksThatFraction() {
    this.viewer.Run("64");
    this.viewer.Run("drag=0.5");
    Assert.Equal("Play", Label());
    Assert.Equal(0.5f, Knob());
    Assert.Equal("00:00:01.0", TextOf("CurrentTimeText"));
    // A pointer past the bar's end leaves the knob at 1, the latest time.
    this.viewer.Run("drag=1.5");
    Assert.Equal(1f, Knob());
    Assert.Equal("00:00:02.0", TextOf("CurrentTimeText"));
  }

  [Fact]
  public void LanesFollowThePlaySideAndTheWindow() {
    this.viewer.Run("");
    Assert.Equal("ScratchNoteLane(Clone)", this.Lanes().First().name);
    // Half the view's width is 4/3 * 5 at 800 by 600 and 2 * 5 at 1200 by 600.
    this.AssertLaidOut(4 / 3f * 5 / Top * 1.1f);
    this.viewer.Run("2P");
    Assert.Equal("ScratchNoteLane(Clone)", this.Lanes().Last().name);
    this.viewer.Run("size=1200x600");
    this.AssertLaidOut(2 * 5 / Top * 1.1f);
  }

  private List<Transform> Lanes() {
    return this.viewer.container.transform.Cast<Transform>().OrderBy(l => l.position.x).ToList();
  }

  // Seven key lanes of width 1 and the turntable's of 1.5, times the ratio, side by side and
  // centred, with a separator at each edge.
  private void AssertLaidOut(float widthRatio) {
    List<Transform> lanes = this.Lanes();
    float total = lanes.Sum(l => l.lossyScale.x);
    Assert.Equal(8.5f * widthRatio, total, 4);
    // A lane's position x is its left edge, so the first one starts at minus half the total.
    Assert.Equal(-total / 2, lanes[0].position.x, 4);
    // One edge per separator: each lane's left x plus the last lane's right end, both lists
    // rounded to 4 places against float error.
    IEnumerable<double> edges = lanes.Select(l => l.position.x)
      .Append(lanes.Last().position.x + lanes.Last().lossyScale.x).Select(x => System.Math.Round(x, 4));
    IEnumerable<double> separators = EngineHost.SceneObjects().Where(o => o.name == "LaneSeparator(Clone)")
      .Select(o => System.Math.Round(o.transform.position.x, 4)).OrderBy(x => x);
    Assert.Equal(edges, separators);
  }

  [Fact]
  public void ConfigButtonAndEscapeShowAndHidePanels() {
    this.viewer.Run("");
    Assert.Equal(0f, this.viewer.config.configPanel.alpha);
    this.viewer.Run("config");
    Assert.Equal(1f, this.viewer.config.configPanel.alpha);
    this.viewer.Run("esc");
    Assert.Equal(0f, this.viewer.config.buttonsPanel.alpha);
    this.viewer.Run("esc");
    Assert.Equal(1f, this.viewer.config.buttonsPanel.alpha);
  }

  [Fact]
  public void NotesLeavingTheViewGoAndHoveringShowsTheTooltip() {
    this.viewer.Run("b0");
    this.viewer.Run("64");
    Assert.Empty(this.viewer.NotesOf("KEY1"));

    this.viewer.Run("b0 b6");
    this.viewer.Run("playpause");
    // Paused, hovering targets each lane's newest note; the tooltip sits 1.6 right of KEY1's note
    // and 1.6 left of KEY7's.
    this.viewer.Run("hover=KEY1");
    this.AssertTooltipBeside(this.viewer.NotesOf("KEY1")[1], 1.6f);
    this.viewer.Run("hover=KEY7");
    this.AssertTooltipBeside(this.viewer.NotesOf("KEY7")[1], -1.6f);
    this.viewer.Run("leave");
    Assert.False(this.viewer.tooltip.activeSelf);

    // Drawn above the paused view, a note that was never in view stays.
    this.viewer.Run("b1");
    this.viewer.Run("64");
    Assert.Equal(2, this.viewer.NotesOf("KEY2").Count);
  }

  private void AssertTooltipBeside(Transform note, float side) {
    Assert.True(this.viewer.tooltip.activeSelf);
    // The tooltip's position is in screen pixels, so it is turned back into world units before
    // comparing.
    Vector3 at = this.viewer.camera.ScreenToWorldPoint(this.viewer.tooltip.transform.position);
    Assert.Equal(note.position.x + side, at.x, 3);
    Assert.Equal(note.position.y + note.lossyScale.y / 2, at.y, 3);
  }

  [Fact]
  public void GamepadIsTakenFirstAndQuitStopsRawInput() {
    Pad joystick = new Pad { type = DeviceType.Joystick };
    // The joystick plugged ahead is passed over for the gamepad, whose range becomes ±10000 while
    // the joystick's stays 0.
    Devices.plugged.Insert(0, joystick);
    this.viewer.Run("b0");
    Assert.Equal(new[] { "KEY1" }, LitLanes());
    Assert.Equal(-10000, this.viewer.gamepad.xRange.Minimum);
    Assert.Equal(10000, this.viewer.gamepad.xRange.Maximum);
    Assert.Equal(0, joystick.xRange.Maximum);
    Assert.True(UnityRawInput.RawKeyInput.IsRunning);
    this.viewer.Quit();
    Assert.False(UnityRawInput.RawKeyInput.IsRunning);

    // With nothing plugged in, the controller lanes stay off and the keyboard still drives them.
    Viewer bare = new Viewer();
    // Cleared after the constructor plugged its pad and before the first frame runs Awake and
    // Start, so no device is found.
    Devices.plugged.Clear();
    bare.Run("E");
    Assert.Empty(LitLanes());
    bare.Run("keyboard");
    bare.Run("E");
    Assert.Equal(new[] { "KEY1" }, LitLanes());
  }
}
