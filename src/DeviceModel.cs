/// <summary>
/// Enumerates device models: the known ones take 0 to 16 in order, and the three unknown families
/// take 10001 to 10003.
/// </summary>
public enum DeviceModel
{
	Unknown,
	iPhone,
	iPhone3G,
	iPhone3GS,
	iPodTouch1Gen,
	iPodTouch2Gen,
	iPodTouch3Gen,
	iPad1Gen,
	iPhone4,
	iPodTouch4Gen,
	iPad2Gen,
	iPhone4S,
	iPad3Gen,
	iPhone5,
	iPodTouch5Gen,
	iPadMini1Gen,
	iPad4Gen,
	iPhoneUnknown = 10001,
	iPadUnknown,
	iPodTouchUnknown
}
