/*
 * Drives a Bluetooth LE NFC scanner through a six-state machine and turns its notifications into
 * tag callbacks, while also passing LED commands to DalnoviaLedAttributes. initialize registers
 * the state handlers and must run before update, which is meant to be called every frame to watch
 * the link, poll battery level and run the current state. connect waits for the controller,
 * connects by device name, enables the scanner notifications and then polls for tags. A new tag ID
 * leads to reading its data pages, and commitDataToTag or resetTagData lead from scanning to
 * writing them. mNotificationBuffer and mValues are scratch space shared by every step.
 */
using UnityEngine;
using System;

public class DalnoviaWrapper
{
	public const int kDalnoviaVersion_1 = 1;	//hardware version
	public const int kDalnoviaVersion_2 = 2;	//hardware version

	public const string kDalnoviaName_ES1 = "GAMAYA";

	/// <summary>
	/// Page range used for both the read request and the write loop; with 0 and 1 a read waits for
	/// two page notifications.
	/// </summary>
	private const int kStartPage = 0;			//for 'select' command.
	private const int kEndPage = 1;				//for 'select' command.


	/// <summary>
	/// Service and characteristic IDs passed to DalnoviaControllerAPI; once connected,
	/// notifications are enabled on the scanner result, read and write characteristics.
	/// </summary>
	public const int kBTLE_SERVICE_LED = 0xFF00;
	public const int kBTLE_SERVICE_SCANNER = 0xFF10;

	public const int kBTLE_CHARACTERISTIC_LED_CONTROL = 0xFF01;
	public const int kBTLE_CHARACTERISTIC_LED_PARAMS = 0xFF02;

	public const int kBTLE_CHARACTERISTIC_SCANNER_MODE = 0xFF11;
	public const int kBTLE_CHARACTERISTIC_SCANNER_RESULT = 0xFF12;
	public const int kBTLE_CHARACTERISTIC_SCANNER_TAG_SELECT = 0xFF14;
	public const int kBTLE_CHARACTERISTIC_SCANNER_TAG_READ = 0xFF15;
	public const int kBTLE_CHARACTERISTIC_SCANNER_TAG_WRITE = 0xFF16;




	//set mode
	private const int kSCANNER_MODE_OFF = 0;
	/// <summary>
	/// Values written to the scanner mode characteristic: ON by startScanning, OFF by stopScanning,
	/// SELECT before each tag select.
	/// </summary>
	private const int kSCANNER_MODE_ON = 1;
	private const int kSCANNER_MODE_SELECT = 2;

	//notifications
	private const int kSCANNER_READWRITE_NOTIFICATION_OK = 0;
	/// <summary>
	/// Of these codes, only OK is compared in this class; any other first byte in a read or write
	/// notification is handled as not OK.
	/// </summary>
	private const int kSCANNER_READWRITE_NOTIFICATION_FAIL = 1;
	private const int kSCANNER_READWRITE_NOTIFICATION_TAG_NOT_FOUND = 2;


	private const int kNotificationBufferSize = 18; //max NFC tag payload is 16 for type 2 + 2 more bytes(response code and data length)
	private const float kScanDelay = 0.1f;			//NFC reader requires 100ms delay between queries
	private const float kWriteDataTimeOut = 10f;	//NFC reader will send a writeNotification, but if that fails, we'll timeout.
	private const float kReadDataTimeOut = 13f;	//NFC reader will send a readNotification, but if that fails, we'll timeout.

	private const float kBatteryLevelCheckDelay = 600f; //this delay is because it is not cached on ios, so we have to request it from android bluetooth lib

	private const float kConnectToDeviceTimeout = 10f;	//if after 10 seconds, not connected, then retry.

	/// <summary>
	/// TagRemoved and LostConnection are sent with a null tag; the other messages carry
	/// mCurrentTag, the same object getCurrentToy returns.
	/// </summary>
	public enum eMessage
	{
		TagDetected,
		TagRemoved,
		TagDataRead,
		TagDataReadError,
		TagDataWriteBegin,
		TagDataWriteEnd,
		TagDataWriteError,
		LostConnection
	};

	public delegate void tagCallback(eMessage message,ToyNfcTag tag);

	//private memebers
	private uint[] mValues;
	/// <summary>
	/// This buffer is refilled by readNfcTagId and by both data states, so each overwrites what the
	/// previous step received; mValues, given five slots in initialize, is likewise reused for
	/// every multi-value write.
	/// </summary>
	private byte[] mNotificationBuffer = new byte[kNotificationBufferSize];

	private DalnoviaLedAttributes mLedAttributes = new DalnoviaLedAttributes();

	private float mfTimer;
	/// <summary>
	/// mCurrentTag is the tag being tracked and handed out; mNewTag is scratch that readNfcTagId
	/// refills on each scan poll before its ID is compared.
	/// </summary>
	private ToyNfcTag mCurrentTag = new ToyNfcTag();
	private ToyNfcTag mNewTag = new  ToyNfcTag();
	/// <summary>
	/// Set by connect; stateWaitingForDeviceToBeReady moves on to connecting only while this is
	/// true.
	/// </summary>
	private bool mbConnectWhenReady;

	/// <summary>
	/// True from a successful connection until connect clears it; update uses it to gate battery
	/// polling and to report a dropped link once per drop.
	/// </summary>
	private bool mbConnectedToDevice;

	private bool mbWaitForWriteNotification;

	/// <summary>
	/// Pages still expected in the current read; readNfcTagData sets it and each OK page
	/// notification decrements it.
	/// </summary>
	private int miNumPagesToRead;

	/// <summary>
	/// Starts at 0, so the first connected update after initialize requests a battery refresh at
	/// once, then again every kBatteryLevelCheckDelay seconds.
	/// </summary>
	private float mfAutoBatteryCheckTimer = 0;

	private StateMachine mStateMachine = new StateMachine();

	private tagCallback mTagCallbackFn;

	/// <summary>
	/// State IDs registered in initialize; update also maps them to names for the debug text.
	/// </summary>
	private const int kState_NotConnected = 0;
	private const int kState_Connecting = 1;
	private const int kState_Scanning = 2;
	private const int kState_ReadingData = 3;
	private const int kState_WritingData = 4;
	private const int kState_WaitingForDeviceToBeReady = 5;

	private float mfConnectToDeviceTimeout;

	//constructor
	public DalnoviaWrapper()
	{
	}

	/// <summary>
	/// Battery and link checks run only with real hardware. When the link drops, connect clears
	/// mbConnectedToDevice, so LostConnection fires once and the machine goes back to waiting for
	/// the device.
	/// </summary>
	public void update()
	{
		if(DalnoviaControllerAPI.runningWithRealHardware())
		{
			if(mbConnectedToDevice)
			{
				mfAutoBatteryCheckTimer -= Time.unscaledDeltaTime;
				if(mfAutoBatteryCheckTimer <= 0f)
				{
					mfAutoBatteryCheckTimer = kBatteryLevelCheckDelay;
					DalnoviaControllerAPI.refreshBatteryLevel();
				}
			}

			if(mbConnectedToDevice && !DalnoviaControllerAPI.isConnected())
			{
				if(mTagCallbackFn != null)
				{
					mTagCallbackFn(eMessage.LostConnection,null);
				}
				mCurrentTag.reset();
				connect();
			}
		}

		// A state without a case shows as "error" in the debug text.
		string sState = "error";
		switch(mStateMachine.currentState())
		{
		case kState_NotConnected:
			sState = "not_connected";
			break;
		case kState_Connecting:
			sState = "connecting";
			break;
		case kState_Scanning:
			sState = "scanning";
			break;
		case kState_ReadingData:
			sState = "reading_data";
			break;
		case kState_WritingData:
			sState = "writing_data";
			break;
		case kState_WaitingForDeviceToBeReady:
			sState = "waiting_for_device";
			break;
		}
		GameManager.GetInstance().AddDebugText("dalnoviawrapper state: " + sState);

		// Runs after the link check, so a state change made by connect above is already set when
		// the handlers run.
		mStateMachine.runStates();
	}

	/// <summary>
    /// Sets the delegates.
	/// At the moment, there is only one delegate, which is the tag callback.
	/// At some point in future, there may be more delegates.
    /// </summary>
    /// <param name="tagCallbackFn">Tag callback function.</param>
	public void setDelegates(tagCallback tagCallbackFn)
	{
		mTagCallbackFn = tagCallbackFn;
	}

	/// <summary>
	/// Must run before update or any select or write: it allocates mValues and registers every
	/// state handler. It then starts in kState_NotConnected, which does nothing until connect is
	/// called.
	/// </summary>
	public void initialize()
	{
		DalnoviaControllerAPI.initialize();

		//init parameters, initial values
		mLedAttributes.init();

		mValues = new uint[5];
		mbConnectWhenReady = false;
		mfAutoBatteryCheckTimer = 0;

		mbWaitForWriteNotification = false;

		mStateMachine.registerStateHandler(kState_NotConnected,stateNotConnected);
		mStateMachine.registerStateHandler(kState_Connecting,stateConnecting);
		mStateMachine.registerStateHandler(kState_WaitingForDeviceToBeReady,stateWaitingForDeviceToBeReady);
		mStateMachine.registerStateHandler(kState_Scanning,stateScanning);
		mStateMachine.registerStateHandler(kState_ReadingData,stateReadingData);
		mStateMachine.registerStateHandler(kState_WritingData,stateWritingData);

		mStateMachine.changeState(kState_NotConnected);
	}

	/// <summary>
	/// Called both by the game and by update on a dropped link; it does not talk to the device, it
	/// only arms the wait-then-connect path.
	/// </summary>
	public void connect()
	{
		mbConnectedToDevice = false;
		mbConnectWhenReady = true;
		mStateMachine.changeState(kState_WaitingForDeviceToBeReady);
	}

	/// <summary>
	/// A write starts only when the current tag is valid, has a dirty page, and the machine is
	/// scanning. A commit asked for while reading or writing is dropped, not queued. Without real
	/// hardware, a clean or missing tag just logs.
	/// </summary>
	public void commitDataToTag()
	{
		if(mCurrentTag.isValid() && mCurrentTag.isAnyDataPageDirty())
		{
			int currentState = mStateMachine.currentState();
			if(currentState == kState_Scanning)
			{
				mStateMachine.changeState(kState_WritingData);
			}
		}
		else
		{
			if(!DalnoviaControllerAPI.runningWithRealHardware())
			{
				Debug.Log("Commit data to toy tag (sync toy)\n");
			}
		}
	}

	public bool isCommitingDataToTag()
	{
		return mStateMachine.currentState() == kState_WritingData;
	}

	public bool isReadingDataFromTag()
	{
		return mStateMachine.currentState() == kState_ReadingData;
	}

	public bool isScanning()
	{
		return mStateMachine.currentState() == kState_Scanning;
	}

	/// <summary>
	/// Resets the tag data and commits it right now.
	/// Unlike commitDataToTag, this operation does not wait for the
	/// tag to be in the 'reading and ready to possibly have stuff
	/// written to it' state, but just writes the expected blank
	/// data straight to it.. the game is thus taken to be finished.
	/// </summary>
	public bool resetTagData()
	{
		// Returns false and leaves the tag untouched unless a valid tag is held and the machine is
		// scanning. On success the data is reinitialized before the write state packs it on its
		// first frame.
		if(mCurrentTag.isValid())
		{
			int currentState = mStateMachine.currentState();
			if(currentState == kState_Scanning)
			{
				mCurrentTag.reinitialize();
				mStateMachine.changeState(kState_WritingData);
				return true;
			}
		}

		return false;
	}


	public ToyNfcTag getCurrentToy()
	{
		// Returns null rather than the blank tag object while no tag is held.
		if(mCurrentTag.isValid())
		{
			return mCurrentTag;
		}
		return null;
	}

	void stateNotConnected(bool bFirstFrame)
	{
		if(bFirstFrame)
		{
		}
	}

	void stateWaitingForDeviceToBeReady(bool bFirstFrame)
	{
		if(bFirstFrame)
		{
		}

		// readyToConnect is polled every frame, so this state waits however long the controller
		// takes.
		if(mbConnectWhenReady && readyToConnect())
		{
			mStateMachine.changeState(kState_Connecting);
		}
	}

	void stateConnecting(bool bFirstFrame)
	{
		if(bFirstFrame)
		{
			findAndConnectToDevice();
			mfConnectToDeviceTimeout = kConnectToDeviceTimeout;
		}

		// Every kConnectToDeviceTimeout seconds without a link, the attempt is dropped and
		// restarted, for example at 10 s and again at 20 s.
		mfConnectToDeviceTimeout -= Time.unscaledDeltaTime;
		if(mfConnectToDeviceTimeout <= 0)
		{
			disconnectFromDevice();
			findAndConnectToDevice();
			mfConnectToDeviceTimeout = kConnectToDeviceTimeout;
		}

		// Notifications for the three scanner characteristics polled by the scan, read and write
		// states are enabled before scanning starts.
		if(isConnected())
		{
			mbConnectedToDevice = true;
			DalnoviaControllerAPI.enableNotification(kBTLE_SERVICE_SCANNER,kBTLE_CHARACTERISTIC_SCANNER_TAG_READ);
			DalnoviaControllerAPI.enableNotification(kBTLE_SERVICE_SCANNER,kBTLE_CHARACTERISTIC_SCANNER_RESULT);
			DalnoviaControllerAPI.enableNotification(kBTLE_SERVICE_SCANNER,kBTLE_CHARACTERISTIC_SCANNER_TAG_WRITE);
			mStateMachine.changeState(kState_Scanning);
		}
	}

	void stateScanning(bool bFirstFrame)
	{
		if(bFirstFrame)
		{
			// The scanner is switched on once on entry; after that, results are polled every
			// kScanDelay seconds.
			startScanning();
			mfTimer = kScanDelay;
		}

		mfTimer -= Time.unscaledDeltaTime;
		if(mfTimer <= 0)
		{
			mfTimer = kScanDelay;

			// False means no result notification arrived since the last poll, so nothing changes.
			if(readNfcTagId(mNewTag))
			{
				if(mNewTag.isValid())
				{
					// A matching ID means the held tag is still present. Only a different ID
					// resets the held tag, sends TagDetected and starts a data read.
					if(!ToyId.compare(mNewTag.Id,mCurrentTag.Id))
					{
						mCurrentTag.reset();
						// The ID is copied into the existing mCurrentTag, so references already
						// handed out stay the same object.
						System.Array.Copy(mNewTag.IdBytes,mCurrentTag.IdBytes,mCurrentTag.IdBytes.Length);

						if(mTagCallbackFn != null)
						{
							mTagCallbackFn(eMessage.TagDetected,mCurrentTag);
						}

						mStateMachine.changeState(kState_ReadingData);
					}
				}
				else
				{
					// A notification without a valid ID is taken as removal; TagRemoved is sent
					// for each such notification, even when no tag was held.
					if(mTagCallbackFn != null)
					{
						mTagCallbackFn(eMessage.TagRemoved,null);
					}
					mCurrentTag.reset();
				}
			}
		}
	}

	void stateReadingData(bool bFirstFrame)
	{
		if(bFirstFrame)
		{
			// Clears any earlier read notification so a stale page is not counted toward this
			// read.
			DalnoviaControllerAPI.clearNotificationData(kBTLE_SERVICE_SCANNER,kBTLE_CHARACTERISTIC_SCANNER_TAG_READ);

			selectNfcTag(mCurrentTag);
			readNfcTagData(mCurrentTag,kStartPage,kEndPage);

			mfTimer = kReadDataTimeOut;
		}

		mfTimer -= Time.unscaledDeltaTime;
		// On timeout, a read error is reported and scanning resumes. The same tag is not read
		// again while present, because its ID still matches mCurrentTag.
		if(mfTimer <= 0)
		{
			//failed to read data -- go back to scanning state
			if(mTagCallbackFn != null)
			{
				mTagCallbackFn(eMessage.TagDataReadError,mCurrentTag);
			}
			miNumPagesToRead = 0;
			mStateMachine.changeState(kState_Scanning);
			return;
		}

		int bytesRead = DalnoviaControllerAPI.getNotificationData(kBTLE_CHARACTERISTIC_SCANNER_TAG_READ,mNotificationBuffer);

		// A one-byte notification is treated as an immediate read failure.
		if(bytesRead == 1)
		{
			if(mTagCallbackFn != null)
			{
				mTagCallbackFn(eMessage.TagDataReadError,mCurrentTag);
			}
			miNumPagesToRead = 0;
			mStateMachine.changeState(kState_Scanning);
			return;
		}

		// Only full-size notifications carry a page: byte 0 is the response code, byte 1 the data
		// length, and data starts at byte 2. Other sizes are ignored, and a non-OK code leaves the
		// state waiting for more notifications or the timeout.
		if(bytesRead == kNotificationBufferSize)
		{
			int responseCode = mNotificationBuffer[0];
			int dataLength = mNotificationBuffer[1];

			if(responseCode == kSCANNER_READWRITE_NOTIFICATION_OK)
			{
				mCurrentTag.copyData(dataLength,2,mNotificationBuffer);

				miNumPagesToRead--;

				if(miNumPagesToRead == 0)
				{
					// doneReadingTagData calls entitleIfNew before TagDataRead is sent.
					doneReadingTagData(mCurrentTag);
					mStateMachine.changeState(kState_Scanning);
					return;
				}
			}
			else
			{
				//failed to start reading (wrong mode, wrong tag id etc)
			}
		}
	}

	void stateWritingData(bool bFirstFrame)
	{
		if(bFirstFrame)
		{
			// Clears any old write notification so only the reply to this write ends the state.
			DalnoviaControllerAPI.clearNotificationData(kBTLE_SERVICE_SCANNER,kBTLE_CHARACTERISTIC_SCANNER_TAG_WRITE);

			// selectNfcTag leaves the tag ID in mValues, which the write loop below then
			// overwrites.
			selectNfcTag(mCurrentTag);
			mfTimer = kWriteDataTimeOut;
			mbWaitForWriteNotification = true;

			// Sends one write per page from kStartPage to kEndPage, each as five uints from
			// getDataAsUint with length 19. The byte bounds passed are 0 and 1 for kEndPage, and 9
			// and 9 for any other page.
			for(int iDataPage=kStartPage;iDataPage<=kEndPage;iDataPage++){

				int delay = 9;

				bool first = iDataPage == kEndPage;

				int startByte = first ? 0 : delay;
				int endByte = first ? 1 : delay;

				mCurrentTag.getDataAsUint(iDataPage,startByte,endByte,ref mValues[0],ref mValues[1],ref mValues[2],ref mValues[3],ref mValues[4]);
				DalnoviaControllerAPI.writeValue5(kBTLE_SERVICE_SCANNER,kBTLE_CHARACTERISTIC_SCANNER_TAG_WRITE,mValues[0],mValues[1],mValues[2],mValues[3],mValues[4],19);//bytes(3) + 2 data pages(16)
			}

			if(mTagCallbackFn != null)
			{
				mTagCallbackFn(eMessage.TagDataWriteBegin,mCurrentTag);
			}
		}

		// If no write notification arrives within kWriteDataTimeOut seconds, a write error is
		// reported and the dirty flags stay set.
		mfTimer -= Time.unscaledDeltaTime;
		if(mfTimer <= 0)
		{
			//failed safety net of getting the write notification
			Debug.Log("writing data timed out!\n\n");
			mbWaitForWriteNotification = false;
			if(mTagCallbackFn != null)
			{
				mTagCallbackFn(eMessage.TagDataWriteError,mCurrentTag);
			}
			mStateMachine.changeState(kState_Scanning);
			return;
		}

		// Any non-empty notification ends the write. Dirty flags are cleared only on an OK code,
		// so after a failed write the data can be committed again.
		if(mbWaitForWriteNotification && DalnoviaControllerAPI.getNotificationData(kBTLE_CHARACTERISTIC_SCANNER_TAG_WRITE,mNotificationBuffer) > 0)
		{
			int responseCode = mNotificationBuffer[0];
			if(responseCode == kSCANNER_READWRITE_NOTIFICATION_OK)
			{
				if(mTagCallbackFn != null)
				{
					mTagCallbackFn(eMessage.TagDataWriteEnd,mCurrentTag);
				}

				mCurrentTag.clearDirtyFlagForAllPages();
			}
			else
			{
				if(mTagCallbackFn != null)
				{
					mTagCallbackFn(eMessage.TagDataWriteError,mCurrentTag);
				}
				Debug.LogWarning("Write tag data failed!");
			}
			mStateMachine.changeState(kState_Scanning);
			mbWaitForWriteNotification = false;
		}
	}

	public bool isConnected()
	{
		return DalnoviaControllerAPI.isConnected();
	}

	/// <summary>
	/// On and off send only control values; the cycle and flash variants below take timing
	/// arguments and send all values.
	/// </summary>
	public void turnOnDetectionZoneLed(int r,int g,int b)
	{
		mLedAttributes.turnOnDetectionZoneLed(r,g,b);
		mLedAttributes.sendValuesToHardware(DalnoviaLedAttributes.SendType.ControlValuesOnly);
	}


	public void turnOffDetectionZoneLed()
	{
		mLedAttributes.turnOffDetectionZoneLed();
		mLedAttributes.sendValuesToHardware(DalnoviaLedAttributes.SendType.ControlValuesOnly);
	}

	public void cycleDetectionZoneLed(int r,int g,int b,int initial,int target,int cycleTimeConst)
	{
		mLedAttributes.cycleDetectionZoneLed(r,g,b,initial,target,cycleTimeConst);
		mLedAttributes.sendValuesToHardware(DalnoviaLedAttributes.SendType.AllValues);
	}

	public void flashDetectionZoneLed(int r,int g,int b,int initial,int target,int holdTime1Ms,int holdTime2Ms)
	{
		mLedAttributes.flashDetectionZoneLed(r,g,b,initial,target,holdTime1Ms,holdTime2Ms);
		mLedAttributes.sendValuesToHardware(DalnoviaLedAttributes.SendType.AllValues);
	}

	public void turnOnEyesLed(int r,int g,int b)
	{
		mLedAttributes.turnOnEyesLed(r,g,b);
		mLedAttributes.sendValuesToHardware(DalnoviaLedAttributes.SendType.ControlValuesOnly);
	}

	public void turnOffEyesLed()
	{
		mLedAttributes.turnOffEyesLed();
		mLedAttributes.sendValuesToHardware(DalnoviaLedAttributes.SendType.ControlValuesOnly);
	}

	public void cycleEyesLed(int r1,int g1,int b1,int r2,int g2,int b2,int cycleTimeConst)
	{
		mLedAttributes.cycleEyesLed(r1,g1,b1,r2,g2,b2,cycleTimeConst);
		mLedAttributes.sendValuesToHardware(DalnoviaLedAttributes.SendType.AllValues);
	}

	public void flashEyesLed(int r1,int g1,int b1,int r2,int g2,int b2,int holdTime1Ms,int holdTime2Ms)
	{
		mLedAttributes.flashEyesLed(r1,g1,b1,r2,g2,b2,holdTime1Ms,holdTime2Ms);
		mLedAttributes.sendValuesToHardware(DalnoviaLedAttributes.SendType.AllValues);
	}

	/// <summary>
	/// update requests a battery refresh every kBatteryLevelCheckDelay seconds while connected.
	/// </summary>
	public int getLastBatteryLevel()
	{
		return DalnoviaControllerAPI.getLastBatteryLevel();
	}



	private void disconnectFromDevice()
	{
		DalnoviaControllerAPI.disconnectFromDevice();
	}

	private bool readyToConnect()
	{
		return DalnoviaControllerAPI.readyToConnect();
	}

	private void findAndConnectToDevice()
	{
		DalnoviaControllerAPI.findAndConnectToDevice(kDalnoviaName_ES1);
	}

	public void startScanning()
	{
		DalnoviaControllerAPI.writeValue1(kBTLE_SERVICE_SCANNER,kBTLE_CHARACTERISTIC_SCANNER_MODE,kSCANNER_MODE_ON,1);
	}

	public void stopScanning()
	{
		DalnoviaControllerAPI.writeValue1(kBTLE_SERVICE_SCANNER,kBTLE_CHARACTERISTIC_SCANNER_MODE,kSCANNER_MODE_OFF,1);
	}

	/// <summary>
	/// Reads the nfc tag identifier.
	/// </summary>
	/// <param name="tag">Tag.</param>
	private bool readNfcTagId(ToyNfcTag tag)
	{
		// Here byte 1 is the ID length and the ID starts at byte 3. A zero length leaves the tag
		// reset with no ID copied.
		int bytesRead = DalnoviaControllerAPI.getNotificationData(kBTLE_CHARACTERISTIC_SCANNER_RESULT,mNotificationBuffer);

		if(bytesRead > 0)
		{
			int bytesToCopy = mNotificationBuffer[1];

			tag.reset();
			if(bytesToCopy > 0)
			{
				System.Array.Copy(mNotificationBuffer,3,tag.IdBytes,0,tag.IdBytes.Length);
			}
		}

		return bytesRead > 0;

	}

	/// <summary>
	/// Selects the nfc tag.
	/// </summary>
	/// <param name="tag">Tag.</param>
	private void selectNfcTag(ToyNfcTag tag)
	{
		// Packs the tag UUID into three uints, sets the scanner to select mode, then writes the ID
		// with length 10.
		tag.Id.getUUIDAsUint (ref mValues[0], ref mValues[1], ref mValues[2]);
		DalnoviaControllerAPI.writeValue1(kBTLE_SERVICE_SCANNER,kBTLE_CHARACTERISTIC_SCANNER_MODE,kSCANNER_MODE_SELECT,1);
		DalnoviaControllerAPI.writeValue3(kBTLE_SERVICE_SCANNER,kBTLE_CHARACTERISTIC_SCANNER_TAG_SELECT,mValues[0],mValues[1],mValues[2],10);
	}

	private void readNfcTagData(ToyNfcTag tag,int startPage,int endPage)
	{
		// Start and end pages go in the first two bytes of one uint, sent with length 2; for pages
		// 0 and 1 the counter becomes 1 - 0 + 1 = 2.
		uint values = DalnoviaLedAttributes.bytesToUint((byte)startPage,(byte)endPage,0,0);
		DalnoviaControllerAPI.writeValue1(kBTLE_SERVICE_SCANNER,kBTLE_CHARACTERISTIC_SCANNER_TAG_READ,values,2);

		miNumPagesToRead = endPage - startPage + 1;
	}

	private void doneReadingTagData(ToyNfcTag tag)
	{
		tag.entitleIfNew ();
		if(mTagCallbackFn != null)
		{
			mTagCallbackFn(eMessage.TagDataRead,mCurrentTag);
		}
	}

}
