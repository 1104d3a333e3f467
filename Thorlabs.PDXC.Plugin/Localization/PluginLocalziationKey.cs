using System;

namespace Thorlabs.PDXC.Plugin.Localization
{
	/// <summary>
	/// Members after Empty are numbered implicitly, so inserting or reordering shifts every later
	/// value; any resource or stored number keyed by the integer would then point at the wrong
	/// text.
	/// </summary>
	public enum PluginLocalziationKey
	{
		/// <summary>
		/// Zero is the default value, so an unset key reads as Empty.
		/// </summary>
		Empty = 0,

		//Buttons, labels
		OK,
		PluginMainContent,
		Home,				//Home
		Move,				//Move
		Position,           //Position
		Speed,              //Speed
		Velocity,
		OpenLoop,			//OpenLoop
		CloseLoop,			//ClosedLoop
		Travel,             //Travel
		Acc,                 //Acceleration
		ManualMode,
		TriggerMode,
		TriggerEdge,
		TriggerEdgeDisable,
		TriggerEdgeRising,
		TriggerEdgeFalling,

		//Change unit
		PositionUnit,       //Position(Change unit)
		PositionUnitDegrees,    //Position (Degrees)
		SpeedUnit,          //Speed (Change unit)
		SpeedUnitDegrees,   //Speed (Degrees)

		//Jog
		JogStepUnit,        //Jog Step(Change unit)
		JogStepUnitPulse,        //Jog Step(Pulse)
		JogStepUnitStep,        //Jog Step(Step)
		JogStepUnitDegrees, //Jog Step (Degrees)

		//AnalogIn/AnalogOut
		Second,
		AiGain,						//AI Gain
		AiOffset,						//Ai Offset
		AiMin,					//AI Min
		AiMax,					//AI Max
		AoMin,				//AO Min
		AoMax,				//AO Max

		//Diagrams
		TargetPosition,

		//Right side control buttons and jog panel
		VelocityUnit,       //Velocity(Change  unit)
		JogStep,            //Jog step
		JogSize,
		Jog,				//Jog
		JogSpeed,                //Jog Speed
		JogSpeedLv1,            //Jog Speed Lv.1
		JogSpeedLv2,            //Jog Speed Lv.2
		JogSpeedLv3,            //Jog Speed Lv.3
		JogSpeedLv4,            //Jog Speed Lv.4
		JogSpeedLv5,            //Jog Speed Lv.5
		Drive,              //Move
		Stop,               //Stop

		//Status
		StatusMessage,      //Status Message
		StatusType,         //Status Type
		StatusType1,        //Normal
		StatusType2,        //Displaying all error information
		StatusType3,        //Highest-level error message displayed only
		StatusType4,        //Customized

		//Set Parameters
		Voltage,
		Frequency,
		Accelaration,
		VoltageUnit,
		AccelarationUnit,

		//PopupMessages
		SaveSucess,
		JogOutRangeError,
		JogNotHomeError,
		JogPrompt,
		MoveError,
		MoveOutOfRange,
		AiParasOutRange,
		AoParasOutRange,

		//Report result
		Apply,
		Cancel,		//Cancel 

		//Report device information
        XAxisName,
        FFTPosition,
		HomeCompleted,
		MoveCompleted,
		StoreCompleted,
		ConnectedSuccessfully,
		ConnectedFailed,
        ExportSucess,
		NoData,

		ChainSettings,	//Chain settings

		//Tip
		SettingsSuccessTip,
		SettingsFailTip0,
		SettingsFailTip1,
		SettingsConnectingTip,

        DeviceDisconnected,

        /// <summary>
        /// Node
        /// </summary>
        Node,

		//Pag
		PShare,
		/// <summary>
		/// The status-info keys below reuse the DeviceErrorMessage names, which allows a lookup by
		/// name; their integer values do not match that enum, and EXCESSIVE comes before
		/// STAGEMOVEABNORMAL here.
		/// </summary>
		IShare,
		DShare,
		AcceLimit,
		AbnormalMoveDetect,
		Refresh,
		SaveAs,
		
		//Status Info
		Blocked,
		NOTDEFINED,
		OUTOFRANGE,
		FAILEXC,
		NOWAVEFORM,
		STAGENEEDHOME,
		WORKINWRONGMODE,
		EXCESSIVE,
		TEMPERATURE,
		STAGEMOVEABNORMAL,
		WRONGSTAGEDETECTED,
		UNKNOW,

		ConnetionError,
		SetFail,

		//Restore Settings
		RestoreB,
		RestoreTips,
		RestoreMessge,
		Enable,
		Store,
		StoreTip,
		RestoreSucess,
		RestoreFail,
		Disable,

		//Configuration
		ConfigureSettinng,
		Mode,				//Mode
		SN,					//SN
		Port,				//Port
		Description,		//Description
		Sync,				//Sync
		SyncToMain,			//Sync To Main
		StoreMessage,		//Are you sure you want to store chain configuration to EEPROM?

		DaisyChainConnect,	//Daisy-chain connection established!

		//Operations
		Operations,			//Operations Tab
		AnalogIn,			//Analog in
		AnalogInTipForSMC,	//SMC can't analog in
		FixedStepSize,
		FixedPositions,
		mm,
		mmSpeed,
		degrees,
		degreesFull,
		degreesSpeed,
		V,
		Edge,
		StepSize,
		Pos1,
		Pos2,
		ErrorDifferentType,

		//Analog out
		AnalogOut,			//Analog Out
		Min,				//Min
		Max,				//Max
		PositionRangeLimit,	//Position Range Limit
		StageInformation,	//Stage Information
		SerialNum,			//Serial Number
		ItemNum,
		On,
		Off,
		/// <summary>
		/// Channel keys share their order with SMCChannelModeEnum, but the values differ by offset.
		/// </summary>
		Channel1,
		Channel2,
		SMCStepSize,
		VelocityUnitHz,
		JogLeft,
		JogRight,
		Jogging,

		ForwardAmplitude,
        BackwardAmplitude,

		/// <summary>
		/// Chain-role keys use the same names as DaisyChainModeEnum members, so a role can find its
		/// text by name; the numbers here are sequential, not flag bits.
		/// </summary>
		StandAlone,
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

		GetDaisyChainStatusFailed,

        SaveProfileSucceeded,
        SaveProfileFailed,

        LoadProfileSucceeded,
        LoadProfileFailed,

        InconsistentStageTypeLoadError,

        Message_FwFirst
	}
}
