
/*
 * Turns a one-byte tracker status into mode, state and sub-state values. InitFromByteArray is the
 * only way to fill them: it builds an instance, and a single switch over the byte sets the
 * properties, whose private setters keep them fixed after decoding. Any property a case leaves
 * alone keeps its enum default, and input that is not exactly one byte, or a byte with no case,
 * returns an instance with all three at default.
 */
namespace DalroTec
{
	public class HybridTrackerState
	{
		public HybridTrackerMode Mode { get; private set; }
		public HybridTrackerStates State { get; private set; }
		public HybridTrackerSubState SubState { get; private set; }

		/// <summary>
		/// For example, input { 0x29 } gives Mode Roaming, State Active and SubState Motion, while
		/// { 0x30 } gives LimitedZone and Passive with SubState left at its default.
		/// </summary>
		public static HybridTrackerState InitFromByteArray(byte[] data)
		{
			var instance = new HybridTrackerState();
			// Bad input returns an object, not null, so callers never get null here and must rely
			// on the default values to spot it.
			if (data == null || data.Length != 1)
				return instance;

			// Decode bitmap
			switch (data[0])
			{
				// The high nibble picks the mode group (0x0 factory, 0x1 configuration, 0x2
				// roaming, 0x3 limited zone, 0x5 indoor) and the low nibble the state within it.
				case 0x00: // | 0x00 0000 | Factory Test | 
					instance.Mode = HybridTrackerMode.Factory;
					instance.State = HybridTrackerStates.FactoryTest;
					break;
				case 0x01: // 0x00 0001 | Factory ON | 
					instance.Mode = HybridTrackerMode.Factory;
					instance.State = HybridTrackerStates.Awake;
					break;
				case 0x02: // 0x00 0010 | Factory Shipping | 
					instance.Mode = HybridTrackerMode.Factory;
					instance.State = HybridTrackerStates.Shipping;
					break;
				// Configuration cases set only SubState and leave State at its default; 0x14 below
				// is the one configuration byte that sets State instead.
				case 0x10: // 0x01 0000 | Configuration_Unconfigured | 
					instance.Mode = HybridTrackerMode.Configuration;
					instance.SubState = HybridTrackerSubState.Unconfigured;
					break;
				case 0x11: // 0x01 0001 | Configuration_Roaming | 
					instance.Mode = HybridTrackerMode.Configuration;
					instance.SubState = HybridTrackerSubState.Roaming;
					break;
				case 0x12: // 0x01 0010 | Configuration_LimitedZone | 
					instance.Mode = HybridTrackerMode.Configuration;
					instance.SubState = HybridTrackerSubState.LimitedZone;
					break;
				// 0x20 and 0x21 are both Passive and differ only in SubState; the low bit splits
				// NoMotion from Motion the same way in 0x28 and 0x29, while indoor uses 0x55 and
				// 0x56.
				case 0x20: // 0x10 0000 | Roaming | 
					instance.Mode = HybridTrackerMode.Roaming;
					instance.State = HybridTrackerStates.Passive;
					instance.SubState = HybridTrackerSubState.NoMotion;
					break;
				case 0x21: // 0x10 0001 | Roaming Passive Motion | 
					instance.Mode = HybridTrackerMode.Roaming;
					instance.State = HybridTrackerStates.Passive;
					instance.SubState = HybridTrackerSubState.Motion;
					break;
				case 0x24: // 0x10 0100 | Roaming Paused | 
					instance.Mode = HybridTrackerMode.Roaming;
					instance.State = HybridTrackerStates.Paused;
					break;
				case 0x25: // 0x10 0101 | Roaming Armed | 
					instance.Mode = HybridTrackerMode.Roaming;
					instance.State = HybridTrackerStates.Armed;
					break;
				case 0x28: // 0x10 1000 | Roaming Active No Motion | 
					instance.Mode = HybridTrackerMode.Roaming;
					instance.State = HybridTrackerStates.Active;
					instance.SubState = HybridTrackerSubState.NoMotion;
					break;
				case 0x29: // 0x10 1001 | Roaming Active Motion | 
					instance.Mode = HybridTrackerMode.Roaming;
					instance.State = HybridTrackerStates.Active;
					instance.SubState = HybridTrackerSubState.Motion;
					break;
				case 0x30: // 0x11 0000 | LimitedZone Passive | 
					instance.Mode = HybridTrackerMode.LimitedZone;
					instance.State = HybridTrackerStates.Passive;
					break;
				case 0x34: // 0x11 0100 | LimitedZone  Paused | 
					instance.Mode = HybridTrackerMode.LimitedZone;
					instance.State = HybridTrackerStates.Paused;
					break;
				case 0x38: // 0x11 1000 | LimitedZone Active | 
					instance.Mode = HybridTrackerMode.LimitedZone;
					instance.State = HybridTrackerStates.Active;
					break;

				// LXG 3.4 Indoor Mode
				case 0x14: // 0x01_0100 | Configuration_Indoor | 
					instance.Mode = HybridTrackerMode.Configuration;
					instance.State = HybridTrackerStates.Indoor;
					break;
				case 0x54: // 0x05_0100 | Indoor Paused | 
					instance.Mode = HybridTrackerMode.Indoor;
					instance.State = HybridTrackerStates.Paused;
					break;
				case 0x55: // 0x05_0101 | Indoor Active No Motion | 
					instance.Mode = HybridTrackerMode.Indoor;
					instance.State = HybridTrackerStates.Active;
					instance.SubState = HybridTrackerSubState.NoMotion;
					break;
				case 0x56: // 0x05_0110 | Indoor Active Motion | 
					instance.Mode = HybridTrackerMode.Indoor;
					instance.State = HybridTrackerStates.Active;
					instance.SubState = HybridTrackerSubState.Motion;
					break;
			}
			// Bytes with no case, such as 0x03 or 0x22, reach here with every property at its
			// default.
			return instance;
		}

	}
}
