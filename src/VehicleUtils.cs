/// <summary>
/// Shared vehicle constants and enums: speed unit factors, drive layout and wheel slots.
/// </summary>
public static class VehicleUtils
{
	/// <summary>Metres per second to kilometres per hour.</summary>
	public const float ToKmh = 3.6f;

	/// <summary>Kilometres per hour to metres per second.</summary>
	public const float ToMetersPerSecs = 1.0f / 3.6f;

	/// <summary>
	/// Which axle the engine drives. The vehicle's differentials are indexed in this order:
	/// 0 front, 1 rear, 2 centre (all-wheel).
	/// </summary>
	public enum Traction
	{
		FrontWheelDrive,
		RearWheelDrive,
		AllWheelDrive
	}

	/// <summary>
	/// Wheel slots as the vehicle physics indexes them: 0 front left, 1 front right, 2 rear left,
	/// 3 rear right.
	/// </summary>
	public enum WheelPos
	{
		FRONT_LEFT,
		FRONT_RIGHT,
		REAR_LEFT,
		REAR_RIGHT
	}
}
