// Stand-in for the toy base station's native Bluetooth plug-in: a base station with one toy pad, its scanner and LED services.
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Plays the base station the game talks to over Bluetooth LE. There is one toy pad; the host
/// places a virtual toy on it (PlaceToy) or lifts it (LiftToy). A toy is its id (the 8-byte serial
/// given as the UUID, its toy type and the physical-toy category) and two
/// 16-byte data pages of tag memory, kept in a file under Application.persistentDataPath so that
/// what the game writes is there the next time the toy is placed.
///
/// Writes go to a characteristic; answers come back as notifications, queued per characteristic
/// (only for characteristics whose notifications are enabled) and taken one per getNotificationData
/// call. The scanner characteristics answer in the layout DalnoviaWrapper reads:
///   scan result: 18 bytes: result code, id length (0 = pad empty), tag type, id bytes;
///   tag read:    18 bytes per page: result code (0 = OK), data length (16), page data;
///                1 byte (the result code) when the read cannot be done;
///   tag write:   18 bytes: result code, 0, sent once the last page is written or at the first error.
/// LED writes and the battery level are kept as state.
/// </summary>
public static class DalnoviaControllerAPI
{
	// The device's Bluetooth LE services and characteristics.
	private const int kServiceLed = 0xFF00;
	private const int kServiceScanner = 0xFF10;
	private const int kCharacteristicLedControl = 0xFF01;
	private const int kCharacteristicLedParams = 0xFF02;
	private const int kCharacteristicScannerMode = 0xFF11;
	private const int kCharacteristicScanResult = 0xFF12;
	private const int kCharacteristicTagSelect = 0xFF14;
	private const int kCharacteristicTagRead = 0xFF15;
	private const int kCharacteristicTagWrite = 0xFF16;

	// A toy's id: its 8-byte serial (least significant byte first), its toy type, its category.
	private const int kIdSize = 10;
	private const int kSerialSize = 8;
	private const int kToyTypeByte = 8;
	private const int kCategoryByte = 9;
	private const byte kCategoryPhysicalToy = 1;

	private const int kNotificationSize = 18;
	private const int kResultHeaderSize = 2;
	private const int kScanIdOffset = 3;
	private const byte kTagTypeNfcType2 = 2;

	private const int kNumDataPages = 2;
	private const int kDataPageSize = 16;
	private const int kWriteHeaderSize = 3;

	private const uint kScannerModeOff = 0;
	private const uint kScannerModeOn = 1;
	private const uint kScannerModeSelect = 2;

	private const byte kResultOk = 0;
	private const byte kResultFail = 1;
	private const byte kResultTagNotFound = 2;

	private const int kFullBatteryLevel = 100;
	private const string kToyFolder = "BaseStation";

	private static readonly object sLock = new object();

	private static bool sInitialized;
	private static bool sSwitchedOn = true;
	private static bool sConnected;
	private static uint sScannerMode = kScannerModeOff;
	private static byte[] sSelectedId;
	private static HashSet<int> sEnabledNotifications = new HashSet<int>();
	private static Dictionary<int, Queue<byte[]>> sNotifications = new Dictionary<int, Queue<byte[]>>();

	// The toy on the pad: null when the pad is empty.
	private static byte[] sToyId;
	private static byte[] sToyMemory;

	private static byte[] sLedControl = new byte[0];
	private static byte[] sLedParams = new byte[0];

	private static int sBatteryLevel = kFullBatteryLevel;
	private static int sLastBatteryLevel;

	// ---- the host's side: the toy pad ----

	/// <summary>
	/// Puts a toy on the pad (a toy already there is lifted first). Its tag memory is loaded from
	/// its file, or is blank for a toy never written.
	/// </summary>
	public static void PlaceToy(ulong uuid, int toyType)
	{
		lock (sLock)
		{
			if (sToyId != null)
			{
				liftToyLocked();
			}

			byte[] id = new byte[kIdSize];
			for (int i = 0; i < kSerialSize; ++i)
			{
				id[i] = (byte)(uuid >> (8 * i));
			}
			id[kToyTypeByte] = (byte)toyType;
			id[kCategoryByte] = kCategoryPhysicalToy;

			sToyId = id;
			sToyMemory = loadToyMemory(id);
			Debug.Log("Base station: toy " + toHex(id) + " placed on the pad");

			if (sConnected && sScannerMode == kScannerModeOn)
			{
				postScanResult();
			}
		}
	}

	/// <summary>
	/// Switches the base station on or off (off: out of reach; a connection it had drops).
	/// </summary>
	public static void SwitchOn(bool on)
	{
		lock (sLock)
		{
			sSwitchedOn = on;
			Debug.Log("Base station: switched " + (on ? "on" : "off"));
			if (!on && sConnected)
			{
				disconnectFromDevice();
			}
		}
	}

	public static void LiftToy()
	{
		lock (sLock)
		{
			liftToyLocked();
		}
	}

	// ---- the native API the game calls ----

	public static void initialize()
	{
		lock (sLock)
		{
			sInitialized = true;
		}
	}

	public static bool runningWithRealHardware()
	{
		return true;
	}

	/// <summary>
	/// Bluetooth is up once the plug-in is initialized.
	/// </summary>
	public static bool readyToConnect()
	{
		lock (sLock)
		{
			return sInitialized;
		}
	}

	/// <summary>
	/// Asked for the name the base station advertises, it connects.
	/// </summary>
	public static void findAndConnectToDevice(string deviceName)
	{
		lock (sLock)
		{
			if (sInitialized && sSwitchedOn && deviceName == DalnoviaWrapper.kDalnoviaName_ES1 && !sConnected)
			{
				sConnected = true;
				Debug.Log("Base station: " + deviceName + " found and connected");
			}
		}
	}

	public static bool isConnected()
	{
		lock (sLock)
		{
			return sConnected;
		}
	}

	/// <summary>
	/// Dropping the link stops the scanner and loses notification settings and pending
	/// notifications, as a new connection starts fresh.
	/// </summary>
	public static void disconnectFromDevice()
	{
		lock (sLock)
		{
			sConnected = false;
			sScannerMode = kScannerModeOff;
			sSelectedId = null;
			sEnabledNotifications.Clear();
			sNotifications.Clear();
		}
	}

	public static void enableNotification(int service, int characteristic)
	{
		lock (sLock)
		{
			if (sConnected)
			{
				sEnabledNotifications.Add(characteristic);
			}
		}
	}

	public static void clearNotificationData(int service, int characteristic)
	{
		lock (sLock)
		{
			sNotifications.Remove(characteristic);
		}
	}

	/// <summary>
	/// Takes the oldest pending notification of the characteristic into buffer and returns its
	/// length, or 0 when there is none.
	/// </summary>
	public static int getNotificationData(int characteristic, byte[] buffer)
	{
		lock (sLock)
		{
			Queue<byte[]> queue;
			if (!sNotifications.TryGetValue(characteristic, out queue) || queue.Count == 0)
			{
				return 0;
			}
			byte[] notification = queue.Dequeue();
			int count = Math.Min(notification.Length, buffer.Length);
			Array.Copy(notification, buffer, count);
			return count;
		}
	}

	public static void writeValue1(int service, int characteristic, uint value, int length)
	{
		write(service, characteristic, toBytes(length, value));
	}

	public static void writeValue3(int service, int characteristic, uint value1, uint value2, uint value3, int length)
	{
		write(service, characteristic, toBytes(length, value1, value2, value3));
	}

	public static void writeValue5(int service, int characteristic, uint value1, uint value2, uint value3, uint value4, uint value5, int length)
	{
		write(service, characteristic, toBytes(length, value1, value2, value3, value4, value5));
	}

	public static void refreshBatteryLevel()
	{
		lock (sLock)
		{
			if (sConnected)
			{
				sLastBatteryLevel = sBatteryLevel;
			}
		}
	}

	/// <summary>
	/// The level read by the last refresh (0 before any).
	/// </summary>
	public static int getLastBatteryLevel()
	{
		lock (sLock)
		{
			return sLastBatteryLevel;
		}
	}

	// ---- the device ----

	private static void write(int service, int characteristic, byte[] data)
	{
		lock (sLock)
		{
			// Writes without a link go nowhere.
			if (!sConnected)
			{
				return;
			}

			if (service == kServiceLed)
			{
				if (characteristic == kCharacteristicLedControl)
				{
					sLedControl = data;
				}
				else if (characteristic == kCharacteristicLedParams)
				{
					sLedParams = data;
				}
				return;
			}

			if (service != kServiceScanner || data.Length == 0)
			{
				return;
			}

			switch (characteristic)
			{
			case kCharacteristicScannerMode:
				setScannerMode(data[0]);
				break;
			case kCharacteristicTagSelect:
				sSelectedId = new byte[kIdSize];
				Array.Copy(data, sSelectedId, Math.Min(data.Length, sSelectedId.Length));
				break;
			case kCharacteristicTagRead:
				readTag(data);
				break;
			case kCharacteristicTagWrite:
				writeTag(data);
				break;
			}
		}
	}

	/// <summary>
	/// Turning the scanner on reports what is on the pad (a toy or nothing); from then on each
	/// place and lift is reported. Select mode stops the scanning for tag reads and writes.
	/// </summary>
	private static void setScannerMode(uint mode)
	{
		sScannerMode = mode;
		if (mode != kScannerModeSelect)
		{
			sSelectedId = null;
		}
		if (mode == kScannerModeOn)
		{
			postScanResult();
		}
	}

	private static bool selectedToyOnPad()
	{
		if (sScannerMode != kScannerModeSelect || sToyId == null || sSelectedId == null)
		{
			return false;
		}
		for (int i = 0; i < kIdSize; ++i)
		{
			if (sSelectedId[i] != sToyId[i])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// data: start page, end page. Each page comes back as its own notification.
	/// </summary>
	private static void readTag(byte[] data)
	{
		int characteristic = kCharacteristicTagRead;
		int startPage = data[0];
		int endPage = data.Length > 1 ? data[1] : startPage;

		if (!selectedToyOnPad())
		{
			post(characteristic, new byte[] { kResultTagNotFound });
			return;
		}
		if (endPage < startPage || endPage >= kNumDataPages)
		{
			post(characteristic, new byte[] { kResultFail });
			return;
		}

		for (int page = startPage; page <= endPage; ++page)
		{
			byte[] notification = new byte[kNotificationSize];
			notification[0] = kResultOk;
			notification[1] = kDataPageSize;
			Array.Copy(sToyMemory, page * kDataPageSize, notification, kResultHeaderSize, kDataPageSize);
			post(characteristic, notification);
		}
	}

	/// <summary>
	/// data: page index, two bytes the reader takes as they are, then the page's 16 bytes. The
	/// memory is saved at once; the single OK goes out when the last page is written.
	/// </summary>
	private static void writeTag(byte[] data)
	{
		int characteristic = kCharacteristicTagWrite;
		int page = data[0];

		if (!selectedToyOnPad())
		{
			post(characteristic, writeResult(kResultTagNotFound));
			return;
		}
		if (page >= kNumDataPages || data.Length < kWriteHeaderSize + kDataPageSize)
		{
			post(characteristic, writeResult(kResultFail));
			return;
		}

		Array.Copy(data, kWriteHeaderSize, sToyMemory, page * kDataPageSize, kDataPageSize);
		if (!saveToyMemory(sToyId, sToyMemory))
		{
			post(characteristic, writeResult(kResultFail));
			return;
		}

		if (page == kNumDataPages - 1)
		{
			post(characteristic, writeResult(kResultOk));
		}
	}

	private static byte[] writeResult(byte resultCode)
	{
		byte[] notification = new byte[kNotificationSize];
		notification[0] = resultCode;
		return notification;
	}

	private static void postScanResult()
	{
		byte[] notification = new byte[kNotificationSize];
		notification[0] = kResultOk;
		if (sToyId != null)
		{
			notification[1] = (byte)sToyId.Length;
			notification[2] = kTagTypeNfcType2;
			Array.Copy(sToyId, 0, notification, kScanIdOffset, sToyId.Length);
		}
		post(kCharacteristicScanResult, notification);
	}

	private static void post(int characteristic, byte[] notification)
	{
		if (!sConnected || !sEnabledNotifications.Contains(characteristic))
		{
			return;
		}
		Queue<byte[]> queue;
		if (!sNotifications.TryGetValue(characteristic, out queue))
		{
			queue = new Queue<byte[]>();
			sNotifications[characteristic] = queue;
		}
		queue.Enqueue(notification);
	}

	private static void liftToyLocked()
	{
		if (sToyId == null)
		{
			return;
		}
		Debug.Log("Base station: toy " + toHex(sToyId) + " lifted from the pad");
		sToyId = null;
		sToyMemory = null;
		if (sConnected && sScannerMode == kScannerModeOn)
		{
			postScanResult();
		}
	}

	// The written bytes: each uint least significant byte first, cut to length.
	private static byte[] toBytes(int length, params uint[] values)
	{
		int count = Math.Max(0, Math.Min(length, values.Length * 4));
		byte[] bytes = new byte[count];
		for (int i = 0; i < count; ++i)
		{
			bytes[i] = (byte)(values[i / 4] >> (8 * (i % 4)));
		}
		return bytes;
	}

	private static string toyFilePath(byte[] id)
	{
		return Path.Combine(Path.Combine(Application.persistentDataPath, kToyFolder), "toy_" + toHex(id) + ".bin");
	}

	private static byte[] loadToyMemory(byte[] id)
	{
		byte[] memory = new byte[kNumDataPages * kDataPageSize];
		string path = toyFilePath(id);
		if (File.Exists(path))
		{
			byte[] saved = File.ReadAllBytes(path);
			Array.Copy(saved, memory, Math.Min(saved.Length, memory.Length));
		}
		return memory;
	}

	private static bool saveToyMemory(byte[] id, byte[] memory)
	{
		try
		{
			string path = toyFilePath(id);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, memory);
			return true;
		}
		catch (IOException e)
		{
			Debug.LogWarning("Base station: could not save toy memory: " + e.Message);
			return false;
		}
	}

	private static string toHex(byte[] bytes)
	{
		return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
	}
}
