using System.Configuration;

namespace MEdiaSpaceOffice.Properties
{
	/// <summary>
	/// The office node's settings; the home node's address and port are saved per user.
	/// </summary>
	public sealed class Settings : ApplicationSettingsBase
	{
		/// <summary>The settings in use.</summary>
		public static Settings Default { get; } = (Settings)Synchronized(new Settings());
		
		/// <summary>Address of the home node, saved after a good connection.</summary>
		[UserScopedSetting, DefaultSettingValue("127.0.0.1")]
		public string OfficeIP { get { return (string)this["OfficeIP"]; } set { this["OfficeIP"] = value; } }
		
		/// <summary>Port of the home node, saved after a good connection.</summary>
		[UserScopedSetting, DefaultSettingValue("5000")]
		public int OfficePort { get { return (int)this["OfficePort"]; } set { this["OfficePort"] = value; } }
		
		/// <summary>Use the first board that attaches.</summary>
		[ApplicationScopedSetting, DefaultSettingValue("True")]
		public bool InterfaceKitFirst { get { return (bool)this["InterfaceKitFirst"]; } }
		
		/// <summary>Serial of the board to use when InterfaceKitFirst is off.</summary>
		[ApplicationScopedSetting, DefaultSettingValue("0")]
		public int InterfaceKitSerial { get { return (int)this["InterfaceKitSerial"]; } }
		
		/// <summary>Output of the door motor.</summary>
		[ApplicationScopedSetting, DefaultSettingValue("0")]
		public int DoorMotorPort { get { return (int)this["DoorMotorPort"]; } }
		
		/// <summary>Seconds the door motor stays on.</summary>
		[ApplicationScopedSetting, DefaultSettingValue("1.5")]
		public double DoorMotorDelay { get { return (double)this["DoorMotorDelay"]; } }
		
		/// <summary>Input of the doorbell.</summary>
		[ApplicationScopedSetting, DefaultSettingValue("0")]
		public int DoorbellPort { get { return (int)this["DoorbellPort"]; } }
		
		/// <summary>Sensor of the motion detector.</summary>
		[ApplicationScopedSetting, DefaultSettingValue("0")]
		public int MotionSensorPort { get { return (int)this["MotionSensorPort"]; } }
		
		/// <summary>Play a sound when the office doorbell rings.</summary>
		[ApplicationScopedSetting, DefaultSettingValue("True")]
		public bool DoorbellSound { get { return (bool)this["DoorbellSound"]; } }
		
		/// <summary>Sound file of the office doorbell.</summary>
		[ApplicationScopedSetting, DefaultSettingValue("doorbell.wav")]
		public string DoorbellSoundFile { get { return (string)this["DoorbellSoundFile"]; } }
		
		/// <summary>Flash the window when the office doorbell rings.</summary>
		[ApplicationScopedSetting, DefaultSettingValue("True")]
		public bool DoorbellFlash { get { return (bool)this["DoorbellFlash"]; } }
		
		/// <summary>Times the window flashes.</summary>
		[ApplicationScopedSetting, DefaultSettingValue("5")]
		public int DoorbellFlashCount { get { return (int)this["DoorbellFlashCount"]; } }
		
		/// <summary>Bring the window to the front when the office doorbell rings.</summary>
		[ApplicationScopedSetting, DefaultSettingValue("True")]
		public bool DoorbellFocus { get { return (bool)this["DoorbellFocus"]; } }
		
		/// <summary>Folder for received files.</summary>
		[ApplicationScopedSetting, DefaultSettingValue("Received Files")]
		public string FileTransferFolder { get { return (string)this["FileTransferFolder"]; } }
	}
}
