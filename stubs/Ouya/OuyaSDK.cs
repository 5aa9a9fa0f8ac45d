// Stand-in for the OUYA ODK Unity plugin (OuyaSDK): no OUYA console or controller is here. Menu listeners are kept; no button is ever pressed.
using System.Collections.Generic;

public class OuyaSDK {

	public interface IMenuAppearingListener {
		void OuyaMenuAppearing();
	}

	static readonly List<IMenuAppearingListener> sMenuAppearingListeners = new List<IMenuAppearingListener>();

	public static void registerMenuAppearingListener(IMenuAppearingListener listener) {
		if (!sMenuAppearingListeners.Contains(listener)) {
			sMenuAppearingListeners.Add(listener);
		}
	}

	public static void unregisterMenuAppearingListener(IMenuAppearingListener listener) {
		sMenuAppearingListeners.Remove(listener);
	}

	public static class OuyaInput {
		public static bool GetButton(int player, int button) {
			return false;
		}

		public static bool GetButtonDown(int player, int button) {
			return false;
		}

		public static bool GetButtonUp(int player, int button) {
			return false;
		}
	}
}
