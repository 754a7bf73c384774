using System;
using System.Reflection;

namespace Agilent.SS.Framework
{
	/// <summary>
	/// Specifies a set of UI parts.
	/// When the new UI updates the information from the underlying Agb.Settings,
	/// the update is conditional. Conditions and the UI elements that can be 
	/// affected by the conditions are defined by the 'UiPart'.
	/// UI development pattern: I)the UI needs (among many other things) three methods:
	/// a) BuildGuiTree method, figures out the tree-like structure of the Item,
	/// b) RefreshItem, decides which 'UiParts' will be updated, and updates them, and the 
	/// meantime do the preparation for all kind of UiParts. Generally, designers put these 
	/// preparation in an 'enum' inside 'RefreshItem'. The UI designer should choose a proper 
	/// UiPart or a set of UiParts based on the GuiState which is sent to the RefreshItem.<br/><br/>
	/// <b>II)GuiState</b> is decided by how the ScpiWatcher parse the current Scpi command, this parse
	/// is done on different hardware platform with different Scpi strings, and UI designer should
	/// decide the GuiState mapping between different platforms.<br/>
	/// In most cases the parsing is exact to the category(Category) and name of the parameter(SettingID).
	/// But sometimes pure mapping from category==name (CategorySpecified) and name==name (SettingIdSpecified)
	/// is not sufficient to cover the functionality of the UI. e.g. it is possible that the same the
	/// Scpi commands are sent to the instrument. Then extra setting names (SettingIdSpecified) have to be
	/// added to the mapping to expose uniqueness. On the other hand some GuiState and CategorySpecified 
	/// values that map to the same UI part are wanted. In that case, mapping (GuiState, CategorySpecified)
	/// to multiple SettingIdSpecified is desirable.<br/>
	/// Example: System.Scpi.ScpiParameter_TimingSkewDelay maps to GuiState 
	/// DelayTime, CategorySpecified Trigout and BER, and the SettingIdSpecified is Delay (Axie) and 
	/// TimingSkewDelay (E5809).<br/>
	/// As shown in the example, in the UI code RefreshItem (in Agilent.SS.Framework.Controls.AppControlBase), 
	/// (DelayTime, Trigout) will appear several times in different application UIs, and __new UiParts__ are necessary 
	/// to expose subitems in Axie. In this example the concerns are circumstances that different platforms have 
	/// totally different Scpi commands to parse to the same GuiState.
	///
	///III)RefreshItem. Based on GuiState 
	///a) update the UI part (UiPart), 
	///b) add normal element to the UiPart 
	///
	///IV)Case Different GuiState match to one UiPart. use (GuiState, CategorySpecified) calculate 
	///String.Comparison, choose the UiPart with largest value.
	/// </summary>
	[Flags]
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum ActionFlags
	{
		/// <summary>
		/// No UI part will get updated.
		/// </summary>
		None = 0x0,

		/// <summary>
		/// The coupling logic of the UI will be executed.
		/// </summary>
		DoCouplings = 1,

		/// <summary>
		/// The ActiveControl of the MainDisplayControl will be updated.
		/// </summary>
		UpdateActiveControl = 2,

		/// <summary>
		/// The GUI tree will be rebuilt during RefreshItem() execution.
		/// </summary>
		BuildGuiTree = 4,

		/// <summary>
		/// The list box that shows the Agb.Settings list will be updated.
		/// </summary>
		BuildScpiTree = 8,

		/// <summary>
		/// A dynamic UiPart that has just been closed will be remove from the display content.
		/// </summary>
		ClearClosedSettings = 16,

		/// <summary>
		/// This UiPart represents the status of the device (currently ON/OFF).. 
		/// </summary>
		Device = 32,

		/// <summary>
		/// Represents a UI part that a user has completed all the SCPI parameters 
		/// for generating a new signal and then the new SCPI parameters have been 
		/// sent to the device. 
		/// </summary>
		ConfigurationCompleted = 64,

		/// <summary>
		/// The next single flag in the bit sequence, value 128.
		/// </summary>
		Sync = 128,

		/// <summary>
		/// Any UI part will be updated.
		/// </summary>
		All = Int32.MaxValue,

		/// <summary>
		/// Default setting is set with DoCouplings and UpdateActiveControl. 
		/// </summary>
		Default = DoCouplings | UpdateActiveControl,

		/// <summary>
		/// Combination value used for updating UI controls.
		/// </summary>
		RefreshUI = DoCouplings | UpdateActiveControl | BuildGuiTree | BuildScpiTree,

		/// <summary>
		/// Combination value used by Agb on start up of the GUI.
		/// </summary>
		Startup = UpdateActiveControl | BuildGuiTree | BuildScpiTree | ConfigurationCompleted
	}
}
