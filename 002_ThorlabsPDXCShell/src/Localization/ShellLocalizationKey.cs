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
	}
}
