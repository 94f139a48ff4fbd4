// Stand-in for the InControl input library, which can't be had here: actions bound to keys and pad
// controls, which the host holds down frame by frame; only the members that the game's scripts call.
using System.Collections.Generic;
using System.Linq;

namespace InControl {
	public enum Key { Space, Tab, Escape, Q, W, A, S, D, UpArrow, DownArrow, LeftArrow, RightArrow }

	public enum InputControlType { Action1, Action3, Action4, Command, LeftStickLeft, LeftStickRight, LeftStickDown, LeftStickUp,
		RightStickLeft, RightStickRight, RightStickDown, RightStickUp }

	public class InputDevice {
		// Host entry point, not InControl's API: the controls held this frame and the frame before.
		public HashSet<InputControlType> held = new HashSet<InputControlType>(), before = new HashSet<InputControlType>();
	}

	public static class InputManager {
		public static List<InputDevice> Devices = new List<InputDevice>();
		// Host entry points, not InControl's API: the keys held this frame and the frame before, and the
		// start of a new frame, with nothing held yet.
		public static HashSet<Key> keys = new HashSet<Key>(), keysBefore = new HashSet<Key>();
		public static void nextFrame() {
			keysBefore = keys;
			keys = new HashSet<Key>();
			foreach (InputDevice d in Devices) {
				d.before = d.held;
				d.held = new HashSet<InputControlType>();
			}
		}
	}

	public class PlayerAction {
		internal PlayerActionSet owner;
		List<Key> keys = new List<Key>();
		List<InputControlType> controls = new List<InputControlType>();
		public void AddDefaultBinding(Key key) => keys.Add(key);
		public void AddDefaultBinding(InputControlType control) => controls.Add(control);

		bool down(bool now) => keys.Any((now ? InputManager.keys : InputManager.keysBefore).Contains)
			|| InputManager.Devices.Any(d => (owner.Device == null || owner.Device == d) && controls.Any((now ? d.held : d.before).Contains));
		public bool IsPressed => down(true);
		public bool WasPressed => down(true) && !down(false);
		internal float Value => IsPressed ? 1 : 0;
	}

	public class PlayerTwoAxisAction {
		internal PlayerAction left, right, down, up;
		public float X => right.Value - left.Value;
		public float Y => up.Value - down.Value;
	}

	public class PlayerActionSet {
		// Null listens to every pad.
		public InputDevice Device;
		protected PlayerAction CreatePlayerAction(string name) => new PlayerAction { owner = this };
		protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY) =>
			new PlayerTwoAxisAction { left = negativeX, right = positiveX, down = negativeY, up = positiveY };
	}
}
