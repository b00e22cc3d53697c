// Stand-in for SharpDX.DirectInput (Windows DirectInput devices): not the library, only the members
// that KeyInputScript uses. The host plays the hardware through Devices: the keys held on the
// keyboard, and the gamepads or joysticks plugged in, each with an X axis and 128 buttons.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharpDX.DirectInput {
  public enum Key { Q, W, E, R, T, Y, U, I, O }
  public enum DeviceType { Joystick, Gamepad }
  public enum DeviceEnumerationFlags { AllDevices }
  [Flags] public enum DeviceObjectTypeFlags { RelativeAxis = 1, AbsoluteAxis = 2, Axis = 3 }

  public static class Devices {
    public static readonly HashSet<Key> keysHeld = new HashSet<Key>();
    public static readonly List<Pad> plugged = new List<Pad>();
  }

  public class Pad {
    public DeviceType type = DeviceType.Gamepad;
    public readonly Guid guid = Guid.NewGuid();
    public int x;
    public readonly bool[] buttons = new bool[128];
    public InputRange xRange;
  }

  public struct InputRange {
    public int Minimum, Maximum;

    public InputRange(int minimum, int maximum) {
      this.Minimum = minimum; this.Maximum = maximum;
    }
  }

  public class DeviceInstance {
    public Guid InstanceGuid { get; internal set; }
  }

  public struct DeviceObjectId {
    public DeviceObjectTypeFlags Flags { get; internal set; }
  }

  public class DeviceObjectInstance {
    public DeviceObjectId ObjectId { get; internal set; }
  }

  public class DeviceProperties {
    public int BufferSize { get; set; }
  }

  // The properties of the pad's one axis, X.
  public class ObjectProperties {
    private readonly Pad pad;

    internal ObjectProperties(Pad pad) { this.pad = pad; }

    public InputRange Range {
      get { return this.pad.xRange; }
      set { this.pad.xRange = value; }
    }
  }

  public class KeyboardState {
    public List<Key> PressedKeys { get; } = Devices.keysHeld.ToList();
  }

  public class JoystickState {
    public int X { get; internal set; }
    public bool[] Buttons { get; internal set; }
  }

  public class DirectInput {
    public IList<DeviceInstance> GetDevices(DeviceType type, DeviceEnumerationFlags flags) {
      return Devices.plugged.Where(p => p.type == type)
        .Select(p => new DeviceInstance { InstanceGuid = p.guid }).ToList();
    }
  }

  // States are read as the host holds them, so acquiring and polling have nothing to fill.
  public class Device {
    public DeviceProperties Properties { get; } = new DeviceProperties();
    public void Acquire() { }
    public void Poll() { }
  }

  public class Keyboard : Device {
    public Keyboard(DirectInput directInput) { }

    public KeyboardState GetCurrentState() { return new KeyboardState(); }
  }

  public class Joystick : Device {
    private readonly Pad pad;

    public Joystick(DirectInput directInput, Guid instanceGuid) {
      this.pad = Devices.plugged.First(p => p.guid == instanceGuid);
    }

    public IList<DeviceObjectInstance> GetObjects() {
      DeviceObjectId x = new DeviceObjectId { Flags = DeviceObjectTypeFlags.AbsoluteAxis };
      return new List<DeviceObjectInstance> { new DeviceObjectInstance { ObjectId = x } };
    }

    public ObjectProperties GetObjectPropertiesById(DeviceObjectId objectId) {
      return new ObjectProperties(this.pad);
    }

    public JoystickState GetCurrentState() {
      return new JoystickState { X = this.pad.x, Buttons = (bool[])this.pad.buttons.Clone() };
    }
  }
}
