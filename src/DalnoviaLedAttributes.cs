using UnityEngine;
using System;

/// <summary>
/// The base station's two LED zones (the detection zone under the toy and the eyes) and how they
/// are sent over the LED service. Each zone is off, on, cycling or flashing.
///
/// LED control (8 bytes): detection zone mode, r, g, b, then eyes mode, r, g, b.
/// LED params (16 bytes): detection zone initial, target, cycle time, 0, hold time 1 (ms, 2 bytes),
/// hold time 2 (ms, 2 bytes), then eyes second colour r, g, b, cycle time, hold time 1, hold time 2.
/// </summary>
public class DalnoviaLedAttributes
{
	public enum SendType
	{
		ControlValuesOnly,
		AllValues
	}

	private const byte kModeOff = 0;
	private const byte kModeOn = 1;
	private const byte kModeCycle = 2;
	private const byte kModeFlash = 3;

	private const int kControlSize = 8;
	private const int kParamsSize = 16;

	private byte[] mControl = new byte[kControlSize];
	private byte[] mParams = new byte[kParamsSize];

	/// <summary>
	/// Both zones off, no parameters. Nothing is sent: the base station is not connected yet.
	/// </summary>
	public void init()
	{
		Array.Clear(mControl, 0, mControl.Length);
		Array.Clear(mParams, 0, mParams.Length);
	}

	public void turnOnDetectionZoneLed(int r, int g, int b)
	{
		setDetectionZone(kModeOn, r, g, b);
	}

	public void turnOffDetectionZoneLed()
	{
		setDetectionZone(kModeOff, 0, 0, 0);
	}

	/// <summary>
	/// Brightness cycles between initial and target; cycleTimeConst sets the speed.
	/// </summary>
	public void cycleDetectionZoneLed(int r, int g, int b, int initial, int target, int cycleTimeConst)
	{
		setDetectionZone(kModeCycle, r, g, b);
		setDetectionZoneParams(initial, target, cycleTimeConst, 0, 0);
	}

	/// <summary>
	/// Brightness holds at initial for holdTime1Ms, then at target for holdTime2Ms, and repeats.
	/// </summary>
	public void flashDetectionZoneLed(int r, int g, int b, int initial, int target, int holdTime1Ms, int holdTime2Ms)
	{
		setDetectionZone(kModeFlash, r, g, b);
		setDetectionZoneParams(initial, target, 0, holdTime1Ms, holdTime2Ms);
	}

	public void turnOnEyesLed(int r, int g, int b)
	{
		setEyes(kModeOn, r, g, b);
	}

	public void turnOffEyesLed()
	{
		setEyes(kModeOff, 0, 0, 0);
	}

	/// <summary>
	/// The colour cycles between the first and the second colour; cycleTimeConst sets the speed.
	/// </summary>
	public void cycleEyesLed(int r1, int g1, int b1, int r2, int g2, int b2, int cycleTimeConst)
	{
		setEyes(kModeCycle, r1, g1, b1);
		setEyesParams(r2, g2, b2, cycleTimeConst, 0, 0);
	}

	/// <summary>
	/// The first colour for holdTime1Ms, the second for holdTime2Ms, and repeat.
	/// </summary>
	public void flashEyesLed(int r1, int g1, int b1, int r2, int g2, int b2, int holdTime1Ms, int holdTime2Ms)
	{
		setEyes(kModeFlash, r1, g1, b1);
		setEyesParams(r2, g2, b2, 0, holdTime1Ms, holdTime2Ms);
	}

	/// <summary>
	/// With AllValues the parameters go first, so a mode change never runs with old parameters.
	/// </summary>
	public void sendValuesToHardware(SendType sendType)
	{
		if (sendType == SendType.AllValues)
		{
			DalnoviaControllerAPI.writeValue5(DalnoviaWrapper.kBTLE_SERVICE_LED, DalnoviaWrapper.kBTLE_CHARACTERISTIC_LED_PARAMS,
				bytesToUint(mParams[0], mParams[1], mParams[2], mParams[3]),
				bytesToUint(mParams[4], mParams[5], mParams[6], mParams[7]),
				bytesToUint(mParams[8], mParams[9], mParams[10], mParams[11]),
				bytesToUint(mParams[12], mParams[13], mParams[14], mParams[15]),
				0,
				kParamsSize);
		}

		DalnoviaControllerAPI.writeValue3(DalnoviaWrapper.kBTLE_SERVICE_LED, DalnoviaWrapper.kBTLE_CHARACTERISTIC_LED_CONTROL,
			bytesToUint(mControl[0], mControl[1], mControl[2], mControl[3]),
			bytesToUint(mControl[4], mControl[5], mControl[6], mControl[7]),
			0,
			kControlSize);
	}

	/// <summary>
	/// Four bytes as one uint, b0 lowest: the order in which the base station receives them.
	/// </summary>
	public static uint bytesToUint(byte b0, byte b1, byte b2, byte b3)
	{
		return (uint)b0 | ((uint)b1 << 8) | ((uint)b2 << 16) | ((uint)b3 << 24);
	}

	private void setDetectionZone(byte mode, int r, int g, int b)
	{
		mControl[0] = mode;
		mControl[1] = toByte(r);
		mControl[2] = toByte(g);
		mControl[3] = toByte(b);
	}

	private void setEyes(byte mode, int r, int g, int b)
	{
		mControl[4] = mode;
		mControl[5] = toByte(r);
		mControl[6] = toByte(g);
		mControl[7] = toByte(b);
	}

	private void setDetectionZoneParams(int initial, int target, int cycleTimeConst, int holdTime1Ms, int holdTime2Ms)
	{
		mParams[0] = toByte(initial);
		mParams[1] = toByte(target);
		mParams[2] = toByte(cycleTimeConst);
		mParams[3] = 0;
		setHoldTimes(4, holdTime1Ms, holdTime2Ms);
	}

	private void setEyesParams(int r2, int g2, int b2, int cycleTimeConst, int holdTime1Ms, int holdTime2Ms)
	{
		mParams[8] = toByte(r2);
		mParams[9] = toByte(g2);
		mParams[10] = toByte(b2);
		mParams[11] = toByte(cycleTimeConst);
		setHoldTimes(12, holdTime1Ms, holdTime2Ms);
	}

	private void setHoldTimes(int offset, int holdTime1Ms, int holdTime2Ms)
	{
		ushort hold1 = (ushort)Math.Max(0, Math.Min(holdTime1Ms, (int)ushort.MaxValue));
		ushort hold2 = (ushort)Math.Max(0, Math.Min(holdTime2Ms, (int)ushort.MaxValue));
		mParams[offset] = (byte)(hold1 & 0xFF);
		mParams[offset + 1] = (byte)(hold1 >> 8);
		mParams[offset + 2] = (byte)(hold2 & 0xFF);
		mParams[offset + 3] = (byte)(hold2 >> 8);
	}

	private static byte toByte(int value)
	{
		return (byte)Math.Max(0, Math.Min(value, 255));
	}
}
