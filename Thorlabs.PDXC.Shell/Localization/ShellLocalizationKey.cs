namespace Thorlabs.PDXC.Shell.Localization
{
	/// <summary>
	/// The shell's text keys; the text of each stands in Languages/{language}/ShellLocalizationKey.txt.
	/// </summary>
	public enum ShellLocalizationKey
	{
		None = 0,
		ConnectRibbonButton,
		DisconnectRibbonButton,
		ConnetionError,
		Dark,
		Light,
		Knob,
		AoOffsetDegree,
		AoOffsetMm,
		Load,
		LoadAll,
		Save,
		SaveAll,
		NoData,
		RestoreFail,
		RestoreSucess,
		SetFail,
		StoreMessage,
		SettingsConnectingTip,
		SettingsFailTip0,
		SettingsFailTip1,
		SettingsSuccessTip,

		// Slot names, parsed from the options window's device names ("Secondary 2" → Secondary2).
		Main,
		Secondary1,
		Secondary2,
		Secondary3,
		Secondary4,
		Secondary5,
		Secondary6,
		Secondary7,
		Secondary8,
		Secondary9,
		Secondary10,
		Secondary11,
	}
}
