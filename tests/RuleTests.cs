/*
 * Tests feed typed lines to the shared viewer, then read note scales, lit lanes, the time text and
 * the knob to check charge notes, turntable lighting, joystick pickup and wheel clamping.
 */
using System.Linq;
using SharpDX.DirectInput;
using Xunit;

// The rules the jobs rest on. A frame is 1/32 s.
public class RuleTests : SceneTest {
  [Fact]
  public void HoldsShorterThanTheirThresholdKeepTheChargeNoteSize() {
    this.viewer.Run("keyboard");
    this.viewer.Run("4 E");
    this.viewer.Run("5 R");
    this.viewer.Run("13 W");
    this.viewer.Run("14 Q");
    // KEY1 and SCRATCH1 keep the 0.2 size, while KEY2 and SCRATCH2 stretch to 4 and 13 frames of
    // 1/32 s times 5.
    Assert.Equal(
      new[] { 0.2f, 4 / 32f * 5, 0.2f, 13 / 32f * 5 },
      new[] { "KEY1", "KEY2", "SCRATCH1", "SCRATCH2" }.Select(l => this.viewer.NotesOf(l)[0].localScale.y));
  }

  [Fact]
  public void TurntableStaysLitATenthAndAJumpPastHalfTheRangeTurnsBack() {
    this.viewer.Run("x=9000");
    this.viewer.Run("x=9100");
    this.viewer.Run("3");
    Assert.Equal(new[] { "SCRATCH2" }, LitLanes());
    this.viewer.Run("");
    Assert.Empty(LitLanes());
    // From 9100, a jump to -9000 is past half the range, so it counts as turning back and relights
    // SCRATCH2.
    this.viewer.Run("x=-9000");
    Assert.Equal(new[] { "SCRATCH2" }, LitLanes());
  }

  [Fact]
  public void JoystickIsTakenWithoutAGamepad() {
    // Clearing first leaves the joystick as the only device.
    Devices.plugged.Clear();
    Pad joystick = new Pad { type = DeviceType.Joystick };
    // Button index 6 lights lane KEY7.
    joystick.buttons[6] = true;
    Devices.plugged.Add(joystick);
    this.viewer.Run("");
    Assert.Equal(new[] { "KEY7" }, LitLanes());
  }

  [Fact]
  public void WheelScrollStaysWithinZeroAndThePause() {
    this.viewer.Run("63");
    this.viewer.Run("wheel=-5");
    Assert.Equal("00:00:00.0", TextOf("CurrentTimeText"));
    Assert.Equal(0f, Knob());
    this.viewer.Run("wheel=5");
    // Scrolling forward stops at the pause, 2.0 s, with the knob at 1.
    Assert.Equal("00:00:02.0", TextOf("CurrentTimeText"));
    Assert.Equal(1f, Knob());
  }
}
