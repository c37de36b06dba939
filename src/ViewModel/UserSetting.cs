/*
 * Binds one named chiller setting to an editable text field, converting between hex register
 * strings and display text. Output decodes the setting's register from the shared ReadSettings
 * array, and ParseFileInput does the same for a file's array, choosing a decoding per setting from
 * the parsing maps. Writing Input runs ValidateInput, which encodes the text into the shared
 * WriteSettings array, where a null slot means unchanged, and returns the field colour. DI and DO
 * selections also rewrite sibling settings found through UserSettingsDictionary, while
 * blockValidation keeps those nested writes from validating again.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using HRR.Model;
using HRR.Model.Chiller;
using static HRR.Model.Chiller.SettingConstants;
using Buffer = System.Buffer;

using static HRR.ViewModel.UserSettingConstants;

namespace HRR.ViewModel
{
	/// <summary>
	/// Each instance is tied to one setting name and holds only its input text, cached output and
	/// field colour; the register data it reads and writes lives in static arrays shared by all
	/// instances.
	/// </summary>
	class UserSetting : ObservableObject
	{
		/// <summary>
		/// This field stops the validation of input text box when loading the values of settings
		/// which can be wrong for a moment as it is loading.
		/// </summary>
		public static bool blockValidation = false;
		/// <summary>
		/// Pending writes indexed by (int)SettingConstants.Setting, each a four-digit hex register
		/// string such as "00FF"; null means the register is unchanged, and readers such as
		/// SetInputBit fall back to ReadSettings. The 80 slots bound the Setting values that can be
		/// written.
		/// </summary>
		public static string[] WriteSettings = new string[80];
		/// <summary>
		/// Register values as hex strings indexed by (int)Setting, loaded when ViewModel is
		/// assigned; every decode here converts an entry with Convert.ToInt16(value, 16), which
		/// reads two's complement, so "FFF6" becomes -10.
		/// </summary>
		public static string[] ReadSettings;
		/// <summary>
		/// Must equal a UserSettingType member name, because the decode and validate methods parse
		/// it with Enum.Parse; ToolTip and the range check in ValidateInput also parse it as a
		/// SettingConstants.Setting name and throw ArgumentException when it is not one.
		/// </summary>
		private readonly string Name;
		private string input = "";
		/// <summary>
		/// Null means Output decodes the register again on each get; once GetDoState assigns text
		/// here, that text is returned instead.
		/// </summary>
		private string output = null;
		private static ViewModel viewModel;
		/// <summary>
		/// Finds sibling settings by name so DI and DO edits can update their companions; the
		/// indexer throws KeyNotFoundException when a name such as "DO2AlarmIsEnabled" is missing,
		/// so the dictionary must be filled before those paths run.
		/// </summary>
		public static Dictionary<string, UserSetting> UserSettingsDictionary;

		/// <summary>
		/// Field background: DefaultBrush until edited, then ValidBrush or InvalidBrush from
		/// ValidateInput, or ValidBrush after a forced or suppressed write.
		/// </summary>
		public SolidColorBrush InputColor { get; set; } = DefaultBrush;
		public static readonly SolidColorBrush DefaultBrush = (SolidColorBrush) new BrushConverter().ConvertFromString("#FF0073BE");
		public static readonly SolidColorBrush InvalidBrush = (SolidColorBrush) new BrushConverter().ConvertFromString("#FFFF6961");
		public static readonly SolidColorBrush ValidBrush = (SolidColorBrush) new BrushConverter().ConvertFromString("#FF77DD77");

		/// <summary>
		/// Lets outside code raise PropertyChanged for any property, for example to make bindings
		/// re-read Output or ToolTip.
		/// </summary>
		public void UpdateProperty(string name)
		{
			OnPropertyChanged(name);
		}

		/// <summary>
		/// Sets the shown text without running ValidateInput, so WriteSettings is untouched;
		/// GetDoState and the DI helpers use it to display derived values. isDefault picks the
		/// neutral colour instead of the valid one.
		/// </summary>
		public void ForceInput(string input, bool isDefault = false)
		{
			this.input = input;
			if (isDefault)
			{
				InputColor = DefaultBrush;
			}
			else
			{
				InputColor = ValidBrush;
			}

			// Both notifications are raised here because the backing field was written directly,
			// bypassing the Input setter that normally raises them.
			OnPropertyChanged(nameof(InputColor));
			OnPropertyChanged(nameof(Input));
		}

		/// <summary>
		/// Only the first instance stores the view model, since the check reads the static
		/// ViewModel property; later instances share it and the ReadSettings it loaded.
		/// </summary>
		public UserSetting(ViewModel viewModel, string name)
		{
			if (ViewModel == null)
			{
				ViewModel = viewModel;
			}

			Name = name;
		}
		/// <summary>
		/// Writing this either validates and encodes the text into WriteSettings or, while
		/// blockValidation is set, only records it as valid.
		/// </summary>
		public string Input
		{
			get => input;
			set
			{
				// Stored before validation because ValidateInput and the DI helpers read the new
				// text through Input and the input field.
				input = value;
				// True while an outer ValidateInput runs, so sibling settings it writes (for
				// example DI2Sel forced to STOP when DI1Sel becomes RUN) take the text without
				// re-encoding or recursing back into validation.
				if (blockValidation)
				{
					InputColor = ValidBrush;
					OnPropertyChanged(nameof(Input));
				}
				else
				{
					// ValidateInput sets blockValidation to true before it does anything else.
					// Dependent settings it updates therefore skip validation, and the flag is
					// only cleared here once the outer call returns or throws.
					try
					{
						// Exceptions from encoding, such as an unknown DiType name or a selection
						// text shorter than five characters, propagate to the caller; the text
						// stays stored while the colour keeps its old value.
						InputColor = ValidateInput(Name);
					}
					finally
					{
						blockValidation = false;
					}
				}

				// Raised in both branches because the colour may have changed either way.
				OnPropertyChanged(nameof(InputColor));
				
				OnPropertyChanged(nameof(Input));
			}
		}
		public string Output
		{
			get
			{

				// No cached text, so the register is decoded now; for DI and DO selections this
				// also updates sibling settings as a side effect.
				if (output == null)
				{

					return ParseUserOutput(Name);
				}
				return output;
			}
			// Private, but GetDoState writes it on sibling instances to cache the alarm or
			// maintenance text it decodes from a DO selection register.
			private set { output = value; }
		}
		
		public string ToolTip
		{
			// Recomputed on every get from the limit tables, in the form "min ; max".
			get => GetTooltip(Name);
		}
		
		/// <summary>
		/// Shared by all instances; assigning a non-null value also reloads ReadSettings.
		/// </summary>
		public static ViewModel ViewModel
		{
			get => viewModel;
			set
			{
				// Null is ignored, leaving the previous view model and ReadSettings in place.
				if (value != null)
				{
					viewModel = value;
					if (viewModel.Shell.Chiller != null)
					{
						// With a connected chiller, its processed settings become the read
						// snapshot.
						ReadSettings = viewModel.Shell.Chiller.Settings.ProcessedSettings;
					}
					else
					{
						// Without a chiller, a new Chiller is created only to obtain its settings
						// array and is disposed right after.
						Chiller chiller = new Chiller();
						ReadSettings = chiller.Settings.ProcessedSettings;
						chiller.Dispose();
					}

				}
			}
		}

		/// <summary>
		/// Strategy per setting: None is a scaled number, BitState one bit with two labels,
		/// CastEnum a whole-register label index, Bits the DiType field in bits 4 and 5, GetAlarm,
		/// GetDi and GetDo dedicated helpers, Selection the DO alarm or maintenance number, and
		/// Skip makes ParseFileInput return "SKIP".
		/// </summary>
		private enum ParsingMethod
		{
			None,
			BitState,
			CastEnum,
			Bits,
			GetAlarm,
			GetDi,
			GetDo,
			Selection,
			Skip
		}

		/// <summary>
		/// Settings whose input must be a whole number; ValidateInput rejects a decimal point for
		/// these before its general numeric parse.
		/// </summary>
		private static readonly UserSettingConstants.UserSettingType[] integerUserSettingTypes =
		{
			UserSettingConstants.UserSettingType.TBTm,
			UserSettingConstants.UserSettingType.TBStrTm,
			UserSettingConstants.UserSettingType.TBOutTm,
			UserSettingConstants.UserSettingType.TOStrTm,
			UserSettingConstants.UserSettingType.TOOutTm,
			UserSettingConstants.UserSettingType.MentDiTm,
			UserSettingConstants.UserSettingType.MentFilterTm,
			UserSettingConstants.UserSettingType.AlmHiPrsTm,
			UserSettingConstants.UserSettingType.AlmLoFlowTm,
			UserSettingConstants.UserSettingType.DI1DelayTm,
			UserSettingConstants.UserSettingType.DI1AlmTm,
			UserSettingConstants.UserSettingType.DI2DelayTm,
			UserSettingConstants.UserSettingType.DI2AlmTm,
			UserSettingConstants.UserSettingType.AlmCommTm,
			UserSettingConstants.UserSettingType.AlmPumpTm,
			UserSettingConstants.UserSettingType.TemperatureControl
		};

		#region Enum_Dictionaries

		/// <summary>
		/// Decoding used by Output. Apart from the DO alarm and maintenance entries, the three
		/// parsing maps give every setting the same method; a type missing from a map makes the
		/// indexer throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<UserSettingConstants.UserSettingType,ParsingMethod> ParsingOutputMap =
			new Dictionary<UserSettingConstants.UserSettingType, ParsingMethod>()
			{
				{UserSettingConstants.UserSettingType.TempSp, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.PumpOutput, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TemperatureControl, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.KeyLock, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.SimpleSetting, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.KeyBuzzer, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.AlarmBuzzer, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.OffsetMd, ParsingMethod.CastEnum},
				{UserSettingConstants.UserSettingType.Offset, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DiType, ParsingMethod.Bits},
				{UserSettingConstants.UserSettingType.DiSp, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DiHys, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TempHBand, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TempLBand, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TBTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TBStrTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TBOutTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TOTempHi, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TOTempLo, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TOSetMethod, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.TOStrTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TOOutTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.MentFilterTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.MentDiTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlarmBehaviour4, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour9, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour10, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour11, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour12, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour13, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour14, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour15, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour17, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour25, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour26, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour28, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour29, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlmHiPrs, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmHiPrsTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmLoFlow, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmLoFlowTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmDiHiusmHi, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlarmState13, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.AlarmState14, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.AlarmState15, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.AlmExTempHi, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmExTempLo, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DI1DelayTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DI1AlmTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DI2DelayTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DI2AlmTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmCommTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmPumpTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmPumpTemp, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.RTUMode, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.SerialProtocol, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.TerminatingResistor, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.CommSAdr, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.CommunicationSpeed, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DI1Sel, ParsingMethod.GetDi},
				{UserSettingConstants.UserSettingType.DI1Type, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DI1Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DI2Sel, ParsingMethod.GetDi},
				{UserSettingConstants.UserSettingType.DI2Type, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DI2Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DO1Sel, ParsingMethod.GetDo},
				{UserSettingConstants.UserSettingType.DO1Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DO1Alarm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DO1Maintenance, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DO2Sel, ParsingMethod.GetDo},
				{UserSettingConstants.UserSettingType.DO2Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DO2Alarm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DO2Maintenance, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DO3Sel, ParsingMethod.GetDo},
				{UserSettingConstants.UserSettingType.DO3Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DO3Alarm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DO3Maintenance, ParsingMethod.None},
			};
		
		/// <summary>
		/// Decoding used by ParseFileInput for a loaded file; the DO alarm and maintenance entries
		/// are Skip, and their values come instead from GetDoState, which decodes them out of the
		/// DO selection register.
		/// </summary>
		private static readonly Dictionary<UserSettingConstants.UserSettingType,ParsingMethod> ParsingFileInputMap =
			new Dictionary<UserSettingConstants.UserSettingType, ParsingMethod>()
			{
				{UserSettingConstants.UserSettingType.TempSp, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.PumpOutput, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TemperatureControl, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.KeyLock, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.SimpleSetting, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.KeyBuzzer, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.AlarmBuzzer, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.OffsetMd, ParsingMethod.CastEnum},
				{UserSettingConstants.UserSettingType.Offset, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DiType, ParsingMethod.Bits},
				{UserSettingConstants.UserSettingType.DiSp, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DiHys, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TempHBand, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TempLBand, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TBTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TBStrTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TBOutTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TOTempHi, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TOTempLo, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TOSetMethod, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.TOStrTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TOOutTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.MentFilterTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.MentDiTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlarmBehaviour4, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour9, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour10, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour11, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour12, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour13, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour14, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour15, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour17, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour25, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour26, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour28, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour29, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlmHiPrs, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmHiPrsTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmLoFlow, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmLoFlowTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmDiHiusmHi, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlarmState13, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.AlarmState14, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.AlarmState15, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.AlmExTempHi, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmExTempLo, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DI1DelayTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DI1AlmTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DI2DelayTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DI2AlmTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmCommTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmPumpTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmPumpTemp, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.RTUMode, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.SerialProtocol, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.TerminatingResistor, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.CommSAdr, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.CommunicationSpeed, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DI1Sel, ParsingMethod.GetDi},
				{UserSettingConstants.UserSettingType.DI1Type, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DI1Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DI2Sel, ParsingMethod.GetDi},
				{UserSettingConstants.UserSettingType.DI2Type, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DI2Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DO1Sel, ParsingMethod.GetDo},
				{UserSettingConstants.UserSettingType.DO1Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DO1Alarm, ParsingMethod.Skip},
				{UserSettingConstants.UserSettingType.DO1Maintenance, ParsingMethod.Skip},
				{UserSettingConstants.UserSettingType.DO2Sel, ParsingMethod.GetDo},
				{UserSettingConstants.UserSettingType.DO2Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DO2Alarm, ParsingMethod.Skip},
				{UserSettingConstants.UserSettingType.DO2Maintenance, ParsingMethod.Skip},
				{UserSettingConstants.UserSettingType.DO3Sel, ParsingMethod.GetDo},
				{UserSettingConstants.UserSettingType.DO3Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DO3Alarm, ParsingMethod.Skip},
				{UserSettingConstants.UserSettingType.DO3Maintenance, ParsingMethod.Skip},
			};

		/// <summary>
		/// Encoding used by ValidateInput; the DO alarm and maintenance entries use Selection,
		/// which writes the two-digit number from text like "AL.05" into the low byte of the DO
		/// selection register.
		/// </summary>
		private static readonly Dictionary<UserSettingConstants.UserSettingType,ParsingMethod> ParsingInputMap =
			new Dictionary<UserSettingConstants.UserSettingType, ParsingMethod>()
			{
				{UserSettingConstants.UserSettingType.TempSp, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.PumpOutput, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TemperatureControl, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.KeyLock, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.SimpleSetting, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.KeyBuzzer, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.AlarmBuzzer, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.OffsetMd, ParsingMethod.CastEnum},
				{UserSettingConstants.UserSettingType.Offset, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DiType, ParsingMethod.Bits},
				{UserSettingConstants.UserSettingType.DiSp, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DiHys, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TempHBand, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TempLBand, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TBTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TBStrTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TBOutTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TOTempHi, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TOTempLo, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TOSetMethod, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.TOStrTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.TOOutTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.MentFilterTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.MentDiTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlarmBehaviour4, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour9, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour10, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour11, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour12, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour13, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour14, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour15, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour17, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour25, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour26, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour28, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlarmBehaviour29, ParsingMethod.GetAlarm},
				{UserSettingConstants.UserSettingType.AlmHiPrs, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmHiPrsTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmLoFlow, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmLoFlowTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmDiHiusmHi, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlarmState13, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.AlarmState14, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.AlarmState15, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.AlmExTempHi, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmExTempLo, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DI1DelayTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DI1AlmTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DI2DelayTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.DI2AlmTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmCommTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmPumpTm, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.AlmPumpTemp, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.RTUMode, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.SerialProtocol, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.TerminatingResistor, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.CommSAdr, ParsingMethod.None},
				{UserSettingConstants.UserSettingType.CommunicationSpeed, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DI1Sel, ParsingMethod.GetDi},
				{UserSettingConstants.UserSettingType.DI1Type, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DI1Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DI2Sel, ParsingMethod.GetDi},
				{UserSettingConstants.UserSettingType.DI2Type, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DI2Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DO1Sel, ParsingMethod.GetDo},
				{UserSettingConstants.UserSettingType.DO1Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DO1Alarm, ParsingMethod.Selection},
				{UserSettingConstants.UserSettingType.DO1Maintenance, ParsingMethod.Selection},
				{UserSettingConstants.UserSettingType.DO2Sel, ParsingMethod.GetDo},
				{UserSettingConstants.UserSettingType.DO2Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DO2Alarm, ParsingMethod.Selection},
				{UserSettingConstants.UserSettingType.DO2Maintenance, ParsingMethod.Selection},
				{UserSettingConstants.UserSettingType.DO3Sel, ParsingMethod.GetDo},
				{UserSettingConstants.UserSettingType.DO3Operation, ParsingMethod.BitState},
				{UserSettingConstants.UserSettingType.DO3Alarm, ParsingMethod.Selection},
				{UserSettingConstants.UserSettingType.DO3Maintenance, ParsingMethod.Selection},
			};

		/// <summary>
		/// Bit index within the register for each BitState setting, used to read its label and by
		/// SetInputBit to write it; KeyLock is bit 1, so register "0002" reads as ON.
		/// </summary>
		public static readonly Dictionary<UserSettingConstants.UserSettingType,int> BitPositions =
			new Dictionary<UserSettingConstants.UserSettingType, int>()
			{
				{UserSettingConstants.UserSettingType.SimpleSetting, 7},
				{UserSettingConstants.UserSettingType.KeyLock, 1},
				{UserSettingConstants.UserSettingType.KeyBuzzer, 0},
				{UserSettingConstants.UserSettingType.AlarmBuzzer, 2},
				{UserSettingConstants.UserSettingType.SerialProtocol, 1},
				{UserSettingConstants.UserSettingType.TerminatingResistor, 2},
				{UserSettingConstants.UserSettingType.CommunicationSpeed, 3},
				{UserSettingConstants.UserSettingType.RTUMode, 0},
				{UserSettingConstants.UserSettingType.TOSetMethod, 4},
				{UserSettingConstants.UserSettingType.AlarmState13, 0},
				{UserSettingConstants.UserSettingType.AlarmState14, 1},
				{UserSettingConstants.UserSettingType.AlarmState15, 2},
				{UserSettingConstants.UserSettingType.DI1Type, (int) SettingConstants.DI1Sel.Type},
				{UserSettingConstants.UserSettingType.DI2Type, (int) SettingConstants.DI2Sel.Type},
				{UserSettingConstants.UserSettingType.DI1Operation, (int) SettingConstants.DI1Sel.Operation},
				{UserSettingConstants.UserSettingType.DI2Operation, (int) SettingConstants.DI2Sel.Operation},
				{UserSettingConstants.UserSettingType.DO1Operation, (int) SettingConstants.DOContent.Operation},
				{UserSettingConstants.UserSettingType.DO2Operation, (int) SettingConstants.DOContent.Operation},
				{UserSettingConstants.UserSettingType.DO3Operation, (int) SettingConstants.DOContent.Operation},
			};

		/// <summary>
		/// Display labels indexed by raw value: for BitState types index 0 is the cleared bit and 1
		/// the set bit; for OffsetMd the whole register value 0 to 3 picks the label, so "0002"
		/// shows MD2.
		/// </summary>
		public static readonly Dictionary<UserSettingConstants.UserSettingType,string[]> EnumDictionary =
			new Dictionary<UserSettingConstants.UserSettingType, string[]>()
			{
				{UserSettingConstants.UserSettingType.CommunicationSpeed, new[] {"9.6", "19.2"}},
				{UserSettingConstants.UserSettingType.SerialProtocol, new [] {"RS485", "RS232C"}}, //MSB
				{UserSettingConstants.UserSettingType.TerminatingResistor, new[] {"OFF", "ON"}},
				{UserSettingConstants.UserSettingType.RTUMode, new[] {"ModbusASCII", "ModbusRTU"}}, //MSB
				{UserSettingConstants.UserSettingType.TOSetMethod, new[] {"rn_st", "PW_on"}},
				{UserSettingConstants.UserSettingType.KeyBuzzer, new[] {"OFF", "ON"}},
				{UserSettingConstants.UserSettingType.KeyLock, new[] {"OFF", "ON"}},
				{UserSettingConstants.UserSettingType.SimpleSetting, new[] {"OFF", "ON"}},
				{UserSettingConstants.UserSettingType.AlarmBuzzer, new[] {"OFF", "ON"}},
				{UserSettingConstants.UserSettingType.AlarmState13, new[] {"OFF", "ON"}},
				{UserSettingConstants.UserSettingType.AlarmState14, new[] {"OFF", "ON"}},
				{UserSettingConstants.UserSettingType.AlarmState15, new[] {"OFF", "ON"}},
				{UserSettingConstants.UserSettingType.OffsetMd, new[] {"OFF", "MD1", "MD2", "MD3"}},
				{UserSettingConstants.UserSettingType.DI1Type, new[] {"ALT", "MT"}},
				{UserSettingConstants.UserSettingType.DI2Type, new[] {"ALT", "MT"}},
				{UserSettingConstants.UserSettingType.DI1Operation, new[] {"A", "B"}},
				{UserSettingConstants.UserSettingType.DI2Operation, new[] {"A", "B"}},
				{UserSettingConstants.UserSettingType.DO1Operation, new[] {"A", "B"}},
				{UserSettingConstants.UserSettingType.DO2Operation, new[] {"A", "B"}},
				{UserSettingConstants.UserSettingType.DO3Operation, new[] {"A", "B"}},
				
			};

		#endregion
		

		/// <summary>
		/// Turns this setting's register in ReadSettings into display text, with ParsingOutputMap
		/// choosing the decoding.
		/// </summary>
		string ParseUserOutput(string name)
		{
			// Enum.Parse throws ArgumentException when name is not a UserSettingType member.
			UserSettingConstants.UserSettingType type = (UserSettingConstants.UserSettingType) Enum.Parse(typeof(UserSettingConstants.UserSettingType), name);
			
			SettingConstants.Setting setting;
			if(UserSettingConstants.SettingsMap.ContainsKey(type))
				setting = UserSettingConstants.SettingsMap[type];
			else
			{
				// Types without a register mapping decode the TempSp register instead.
				setting = SettingConstants.Setting.TempSp;
			}
			string processedInput = ReadSettings[(int) setting];
		
			switch (ParsingOutputMap[type])
			{
				case ParsingMethod.None:
					// The divisor is the fixed-point scale: raw "00FA" is 250, shown as 250 with
					// divisor 1 and as 25.0 with divisor 10; a negative register such as "FFF6"
					// with divisor 10 shows -1.0.
					switch (HrrConstants.ConversionDivisors[(int) setting])
					{
						case 1:
							return Convert.ToInt16(processedInput, 16).ToString();
						case 10:
							// N1 under the invariant culture also inserts a comma group separator,
							// so raw 12345 with divisor 10 shows 1,234.5.
							return (Convert.ToDouble(Convert.ToInt16(processedInput, 16)) / (HrrConstants.ConversionDivisors[(int) setting]))
								.ToString("N1", CultureInfo.InvariantCulture);
						case 100:
							// Divisor 100 is still shown with one decimal, so raw 1234 displays
							// 12.3 rather than 12.34.
							return (Convert.ToDouble(Convert.ToInt16(processedInput, 16)) / (HrrConstants.ConversionDivisors[(int) setting]))
								.ToString("N1", CultureInfo.InvariantCulture);
						case 1000:
							// Divisor 1000 keeps two decimals: raw 1234 shows 1.23.
							return (Convert.ToDouble(Convert.ToInt16(processedInput, 16)) / (HrrConstants.ConversionDivisors[(int) setting]))
								.ToString("N2", CultureInfo.InvariantCulture);
						default:
							// Any other divisor returns the hex text unchanged.
							return processedInput;
					}

				case ParsingMethod.BitState:
					// The bit read at BitPositions[type] is used as the index into the two labels
					// for this type.
					return EnumDictionary[type][Helpers.ExtractBitState(Convert.ToInt16(processedInput, 16), BitPositions[type])];

				case ParsingMethod.CastEnum:
					// The whole register is the label index; a value outside the label array
					// throws IndexOutOfRangeException.
					return EnumDictionary[type][Convert.ToInt16(processedInput, 16)];
					
				case ParsingMethod.Bits:
					// Bits 4 and 5 of the register are extracted and shown as the matching DiType
					// member name.
					return ((DiType) Helpers.ExtractBits(new int[2] {4, 5}, Convert.ToInt16(ReadSettings[(int) setting], 16))).ToString();

				case ParsingMethod.GetAlarm:
					// Removing the first 14 characters, the length of "AlarmBehaviour", leaves the
					// alarm number: AlarmBehaviour25 becomes 25.
					return GetAlarmBehaviour(Convert.ToInt16(Name.Remove(0, 14)));

				case ParsingMethod.GetDi:
					// GetDIState may also force Alarm25IsEnabled or Alarm26IsEnabled on the
					// sibling settings.
					return GetDIState(setting, processedInput);

				case ParsingMethod.GetDo:
					// GetDoState returns the selection text and also caches the decoded alarm or
					// maintenance text in this DO's companion settings.
					return GetDoState(setting);

				default:
					return "";
			}
			
		}

		/// <summary>
		/// Decodes this setting from a loaded file's register array the way Output decodes
		/// ReadSettings, but with ParsingFileInputMap, and passes the file array to the alarm and
		/// DO helpers; the array is indexed by (int)SettingConstants.Setting like ReadSettings.
		/// </summary>
		public string ParseFileInput(string[] FileInput)
		{
			UserSettingConstants.UserSettingType type = (UserSettingConstants.UserSettingType) Enum.Parse(typeof(UserSettingConstants.UserSettingType), Name);
			
			SettingConstants.Setting setting;
			if(UserSettingConstants.SettingsMap.ContainsKey(type))
				setting = UserSettingConstants.SettingsMap[type];
			else
			{
				setting = SettingConstants.Setting.TempSp;
			}
			string processedInput = FileInput[(int) setting];
		
			switch (ParsingFileInputMap[type])
			{
				case ParsingMethod.None:
					switch (HrrConstants.ConversionDivisors[(int) setting])
					{
						case 1:
							return Convert.ToInt16(processedInput, 16).ToString();
						case 10:
							return (Convert.ToDouble(Convert.ToInt16(processedInput, 16)) / (HrrConstants.ConversionDivisors[(int) setting]))
								.ToString("N1", CultureInfo.InvariantCulture);
						case 100:
							return (Convert.ToDouble(Convert.ToInt16(processedInput, 16)) / (HrrConstants.ConversionDivisors[(int) setting]))
								.ToString("N1", CultureInfo.InvariantCulture);
						case 1000:
							return (Convert.ToDouble(Convert.ToInt16(processedInput, 16)) / (HrrConstants.ConversionDivisors[(int) setting]))
								.ToString("N2", CultureInfo.InvariantCulture);
						default:
							return processedInput;
					}

				case ParsingMethod.BitState:
					return EnumDictionary[type][Helpers.ExtractBitState(Convert.ToInt16(processedInput, 16), BitPositions[type])];

				case ParsingMethod.CastEnum:
					return EnumDictionary[type][Convert.ToInt16(processedInput, 16)];
					
				case ParsingMethod.Bits:
					// Reads the DiType field from the file's register, not from ReadSettings.
					return ((DiType) Helpers.ExtractBits(new int[2] {4, 5}, Convert.ToInt16(FileInput[(int) setting], 16))).ToString();

				case ParsingMethod.GetAlarm:
					// Same name-suffix trick as in ParseUserOutput, with the alarm registers taken
					// from the file.
					return GetAlarmBehaviour(Convert.ToInt16(Name.Remove(0, 14)), FileInput);

				case ParsingMethod.GetDi:
					// GetDIState takes the file's register value but still reads the current Input
					// of DI1Sel or DI2Sel from UserSettingsDictionary when choosing between SW and
					// OFF.
					return GetDIState(setting, processedInput);

				case ParsingMethod.GetDo:
					return GetDoState(setting, FileInput);
				
				case ParsingMethod.Skip:
					// Marker returned for the DO alarm and maintenance entries, whose values
					// GetDoState supplies.
					return "SKIP";

				default:
					return "";
			}

		}
		/// <summary>
		/// Builds the range hint shown as ToolTip, with the same decimals as Output uses for the
		/// divisor; limits 5 and 35 with divisor 10 give "5.0 ; 35.0". Divisor 1 concatenates the
		/// nullable limits, where a missing limit prints nothing, while the scaled cases call Value
		/// and throw InvalidOperationException on a missing limit.
		/// </summary>
		private string GetTooltip(string settingName)
		{
			// Parses the name as a SettingConstants.Setting, unlike the decode methods, which
			// parse it as a UserSettingType and map it through SettingsMap.
			SettingConstants.Setting setting = (SettingConstants.Setting) Enum.Parse(typeof(SettingConstants.Setting), settingName);
			switch (HrrConstants.ConversionDivisors[(int) setting])
			{
				case 1:
					return HrrConstants.MinimumSettingLimit[setting] + " ; " + HrrConstants.MaximumSettingLimit[setting];
				case 10:
					return HrrConstants.MinimumSettingLimit[setting].Value.ToString("N1", CultureInfo.InvariantCulture) + " ; " + HrrConstants.MaximumSettingLimit[setting].Value.ToString("N1", CultureInfo.InvariantCulture);
				case 100:
					return HrrConstants.MinimumSettingLimit[setting].Value.ToString("N1", CultureInfo.InvariantCulture) + " ; " +  HrrConstants.MaximumSettingLimit[setting].Value.ToString("N1", CultureInfo.InvariantCulture);
				case 1000:
					return HrrConstants.MinimumSettingLimit[setting].Value.ToString("N2", CultureInfo.InvariantCulture) + " ; " + HrrConstants.MaximumSettingLimit[setting].Value.ToString("N2", CultureInfo.InvariantCulture);
				default:
					return "";
			}
		}

		/// <summary>
		/// Lower bound for the range check in ValidateInput; a null limit makes the lifted
		/// comparison there false, leaving that side unbounded.
		/// </summary>
		private double? GetMinLimit(string settingName)
		{
			SettingConstants.Setting setting = (SettingConstants.Setting) Enum.Parse(typeof(SettingConstants.Setting), settingName);
			return HrrConstants.MinimumSettingLimit[setting];
		}

		/// <summary>
		/// Upper bound, with the same null meaning as GetMinLimit.
		/// </summary>
		private double? GetMaxLimit(string settingName)
		{
			SettingConstants.Setting setting = (SettingConstants.Setting) Enum.Parse(typeof(SettingConstants.Setting), settingName);
			return HrrConstants.MaximumSettingLimit[setting];
		}
		/// <summary>
		/// Sets or clears one bit of a register in WriteSettings, starting from the pending value
		/// when there is one and otherwise from ReadSettings, so several bit edits to one register
		/// accumulate. Pending "0005" with bit 1 and state 1 gives "0007"; then bit 2 and state 0
		/// gives "0003". Any non-zero bitState sets the bit.
		/// </summary>
		private void SetInputBit(int bitPosition, int bitState, int index)
		{
			//WriteSettings is used to store changed settings
			short result;
			if (WriteSettings[index] == null)
			{
				//Setting element in changed settings does not exist, restore it from the read settings
				result = Convert.ToInt16(ReadSettings[index], 16);
			}
			else
			{
				//Restore the changed setting from ChangedSettings
				result = Convert.ToInt16(WriteSettings[index], 16);
			}
			// For bit 15 the mask becomes a negative short, which still masks correctly and is
			// written back as "8000".
			short mask = (short) (1 << bitPosition);
			short maskInverted = (short) ~mask;
			if (bitState == 0)
			{
				result &= maskInverted;
			}
			else
			{
				result |= mask;
			}

			// X4 on a short writes its 16-bit pattern, so -1 is stored as "FFFF".
			WriteSettings[index] = result.ToString("X4");
		}
		/// <summary>
		/// Encodes an alarm's behaviour as one bit in each of two registers: alarms 1 to 16 use bit
		/// index-1 of the 1To16 pair, 17 to 32 bit index-17 of the 17To32 pair. OFF clears both,
		/// Warning sets only the behaviour bit, Fault sets only the critical bit, and any other
		/// text changes nothing. Alarm 25 as Fault clears bit 8 of AlarmBehaviour17To32 and sets
		/// bit 8 of CriticalAlarmBehaviour17To32.
		/// </summary>
		private void SetAlarmBehaviour(int alarmIndex, string value)
		{
			if (alarmIndex <= 16)
			{
				switch (value)
				{
					case "OFF":
						SetInputBit(alarmIndex - 1, 0, (int) SettingConstants.Setting.AlarmBehaviour1To16);
						SetInputBit(alarmIndex - 1, 0, (int) SettingConstants.Setting.CriticalAlarmBehaviour1To16);
						break;
					case "Warning":
						SetInputBit(alarmIndex - 1, 1, (int) SettingConstants.Setting.AlarmBehaviour1To16);
						SetInputBit(alarmIndex - 1, 0, (int) SettingConstants.Setting.CriticalAlarmBehaviour1To16);
						break;
					case "Fault":
						SetInputBit(alarmIndex - 1, 0, (int) SettingConstants.Setting.AlarmBehaviour1To16);
						SetInputBit(alarmIndex - 1, 1, (int) SettingConstants.Setting.CriticalAlarmBehaviour1To16);
						break;
				}
			}
			else
			{
				switch (value)
				{
					case "OFF":
						SetInputBit(alarmIndex - 17, 0, (int) SettingConstants.Setting.AlarmBehaviour17To32);
						SetInputBit(alarmIndex - 17, 0, (int) SettingConstants.Setting.CriticalAlarmBehaviour17To32);
						break;
					case "Warning":
						SetInputBit(alarmIndex - 17, 1, (int) SettingConstants.Setting.AlarmBehaviour17To32);
						SetInputBit(alarmIndex - 17, 0, (int) SettingConstants.Setting.CriticalAlarmBehaviour17To32);
						break;
					case "Fault":
						SetInputBit(alarmIndex - 17, 0, (int) SettingConstants.Setting.AlarmBehaviour17To32);
						SetInputBit(alarmIndex - 17, 1, (int) SettingConstants.Setting.CriticalAlarmBehaviour17To32);
						break;
				}
			}
		}
		/// <summary>
		/// Used for validation
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private SolidColorBrush ValidateInput(string name)
		{
			//Prevents stack overflow when input is forcefully written down in a seperate change
			blockValidation = true;

			// Validates the current Input, encodes it into WriteSettings and returns the field
			// colour, with ParsingInputMap choosing the branch; since blockValidation is already
			// true, every Input write to a sibling setting from here on only stores text.
			UserSettingConstants.UserSettingType type;
			
			type = (UserSettingConstants.UserSettingType) Enum.Parse(typeof(UserSettingConstants.UserSettingType), name);
		
			SettingConstants.Setting setting;
			if(UserSettingConstants.SettingsMap.ContainsKey(type))
			{
				setting = UserSettingConstants.SettingsMap[type];
				//Setting element in changed settings does not exist, restore it from the read settings
				if (WriteSettings[(int) setting] == null)
				{
					// Seeding the pending slot from ReadSettings lets the branches below change
					// single bits or fields while keeping the rest of the register.
					WriteSettings[(int) setting] = ReadSettings[(int) setting];
				}
			}
			else
			{
				setting = SettingConstants.Setting.TempSp;
			}
			// Pending register before any branch edits it; only the GetDi branch passes it on.
			string processedInput = WriteSettings[(int) setting];

			switch (ParsingInputMap[type])
			{
				case ParsingMethod.None:
					//Lots of settings use this method
					if (integerUserSettingTypes.Contains(type) && !double.TryParse(Input, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
					{
						// Clearing the slot drops any pending change for this register, so invalid
						// text is never written and later reads fall back to ReadSettings.
						WriteSettings[(int) setting] = null;
						return InvalidBrush;
					}

					// The general parse allows surrounding spaces, a sign and a decimal point but
					// no group separator or exponent, so "1,000" and "1e2" are invalid.
					if (!double.TryParse(Input, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
						NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint , CultureInfo.InvariantCulture, out double result))
					{
						WriteSettings[(int) setting] = null;
						return InvalidBrush;
					}
					// Compares in display units against the limit tables; a null limit compares as
					// false and does not reject.
					if(result < GetMinLimit(Name) || result > GetMaxLimit(Name))
					{
						WriteSettings[(int) setting] = null;
						return InvalidBrush;
					}
					// Scales back to the raw register: "25.5" with divisor 10 gives 255, written
					// "00FF", and "-5" gives -50, written "FFCE". Convert.ToInt16 rounds to the
					// nearest integer, halves to even, and throws OverflowException when the
					// scaled value leaves the short range.
					if(HrrConstants.ConversionDivisors[(int) setting] == 1)
						WriteSettings[(int) setting] = Convert.ToInt16(result).ToString("X4");
					else
						WriteSettings[(int) setting] = Convert.ToInt16(result * (HrrConstants.ConversionDivisors[(int) setting])).ToString("X4");
					return ValidBrush;
				// Replaces the DiType field: bits 4 and 5 are cleared, then the numeric value of
				// the DiType member named by Input is added; an unknown name makes Enum.Parse
				// throw ArgumentException.
				case ParsingMethod.Bits:
					int registerValue = Convert.ToInt16(WriteSettings[(int) setting], 16);
					int[] bits = new int[2] {4, 5};
					short newValue = Convert.ToInt16(Enum.Parse(typeof(DiType), Input));
					registerValue = Helpers.ResetBits(bits, registerValue);
					WriteSettings[(int) setting] = (registerValue + newValue).ToString("X4");
					return ValidBrush;
				// Only the first label clears the bit; any other text, an empty one included, sets
				// it. KeyLock "OFF" clears bit 1 and "ON" sets it.
				case ParsingMethod.BitState:
					//Used mainly for boolean values (int 0 or 1)
					if (EnumDictionary[type][0].Equals(Input))
					{
						SetInputBit(BitPositions[type],0,(int) setting);
					}
					else
					{
						SetInputBit(BitPositions[type],1,(int) setting);
					}
					return ValidBrush;
				// The label's position becomes the register value, so OffsetMd "MD3" is written as
				// "0003"; text matching no label clears the pending slot and is invalid.
				case ParsingMethod.CastEnum:
					//Used for enums
					for (int i = 0; i < EnumDictionary[type].Length; i++)
					{
						if (EnumDictionary[type][i].Equals(Input))
						{
							//Create settings value from bit index
							WriteSettings[(int) setting] = i.ToString("X4");
							return ValidBrush;
						}
					}

					WriteSettings[(int) setting] = null;
					return InvalidBrush;
				// The number after "AlarmBehaviour" picks the alarm, and the text is matched
				// exactly against OFF, Warning and Fault.
				case ParsingMethod.GetAlarm:
					SetAlarmBehaviour(Convert.ToInt16(name.Remove(0, 14)),Input);
					return ValidBrush;

				// DI selections are encoded by ValidateDigitalInputs, which also moves the paired
				// input and the alarm 25 and 26 settings.
				case ParsingMethod.GetDi:
					ValidateDigitalInputs(setting, processedInput);
					return ValidBrush;
					
				// Puts the two digits at positions 3 and 4 of text like "AL.05" into the cleared
				// low byte, giving 5 there; text shorter than five characters makes Substring
				// throw ArgumentOutOfRangeException.
				case ParsingMethod.Selection:
					bits = new []{0,1,2,3,4,5,6,7};
					int setDo = Helpers.ResetBits(bits, Convert.ToInt16(WriteSettings[(int) setting], 16));
					WriteSettings[(int) setting] = (setDo+Convert.ToInt16(Input.Substring(3,2))).ToString("X4");
					return ValidBrush;

				// Rewrites a DO selection register: the low ten bits are cleared, then either the
				// alarm or the maintenance flag is set with function number 1, or the whole
				// register becomes the chosen DOFunctions value.
				case ParsingMethod.GetDo:
					bits = new []{0,1,2,3,4,5,6,7,8,9};
					// The third character of the name is the DO number, so "DO2Sel" gives "2" for
					// building the companion setting names.
					string DONumber = name.Substring(2,1);
					WriteSettings[(int)setting] = Helpers.ResetBits(bits, Convert.ToInt16(WriteSettings[(int)setting], 16)).ToString("X4");
					switch (Input)
					{
						case "A_SEL":
							SetInputBit((int) SettingConstants.DOContent.Alarm,1,(int) setting);
							// These sibling writes only store text and colour because
							// blockValidation is still true; the register itself is completed by
							// the addition below, not by the Alarm setting's Selection branch.
							UserSettingsDictionary["DO"+DONumber+"AlarmIsEnabled"].Input = "true";
							UserSettingsDictionary["DO"+DONumber+"MaintenanceIsEnabled"].Input = "false";
							UserSettingsDictionary["DO"+DONumber+"Maintenance"].Input = "";
							UserSettingsDictionary["DO"+DONumber+"Alarm"].Input = "AL.01";
							// Adds function number 1 into the cleared low bits, matching the
							// "AL.01" shown in the companion.
							WriteSettings[(int)setting] = (Convert.ToInt16(WriteSettings[(int)setting],16)+1).ToString("X4");
							break;
						case "M_SEL":
							SetInputBit((int) SettingConstants.DOContent.Maintenance,1,(int) setting);
							UserSettingsDictionary["DO"+DONumber+"AlarmIsEnabled"].Input = "false";
							UserSettingsDictionary["DO"+DONumber+"MaintenanceIsEnabled"].Input = "true";
							UserSettingsDictionary["DO"+DONumber+"Alarm"].Input = "";
							UserSettingsDictionary["DO"+DONumber+"Maintenance"].Input = "MT.01";
							// Same default for maintenance: function number 1, matching "MT.01".
							WriteSettings[(int)setting] = (Convert.ToInt16(WriteSettings[(int)setting],16)+1).ToString("X4");
							break;
						default:
							// Assigning the enum value directly replaces the whole register,
							// including any bits above bit 9 that were still set.
							WriteSettings[(int)setting] = ((int) Enum.Parse(typeof(SettingConstants.DOFunctions), Input)).ToString("X4");
							UserSettingsDictionary["DO"+DONumber+"Alarm"].Input = "";
							UserSettingsDictionary["DO"+DONumber+"Maintenance"].Input = "";
							UserSettingsDictionary["DO"+DONumber+"AlarmIsEnabled"].Input = "false";
							UserSettingsDictionary["DO"+DONumber+"MaintenanceIsEnabled"].Input = "false";
							break;
					}

					return ValidBrush;

				default:
					// Types with no encoding branch keep the neutral colour, and WriteSettings
					// keeps only the copy seeded above.
					return DefaultBrush;
			}
		}
		
		/// <summary>
		/// Applies changes to DigitalInput alarm enable states
		/// Called after a change happens to the DigitalInput1Selection or Digital2Selection
		/// </summary>
		/// <param name="type"></param>
		/// <param name="value"></param>
		private void ValidateDigitalInputs(Setting type, string value)
		{
			// Bits cleared before a new DI selection is set: bits 0, 1, 2 and 4 for DI1Sel, bits
			// 0, 1, 2 and 5 for DI2Sel; the members of SettingConstants.DI1Sel and DI2Sel are
			// passed to SetInputBit as the bit indices.
			int[] di1Bits = new []{0,1,2,4};
			int[] di2Bits = new []{0,1,2,5};

			// Both DI registers may be edited below, so both need a pending value; when either is
			// missing, both are copied from ReadSettings.
			if (WriteSettings[(int) Setting.DI1Sel] == null || WriteSettings[(int) Setting.DI2Sel] == null)
			{
				//unchanged DigitalInput settings that are null (false) need to be replaced with their original values from readSettings
				WriteSettings[(int) Setting.DI1Sel] = ReadSettings[(int) Setting.DI1Sel];
				WriteSettings[(int) Setting.DI2Sel] = ReadSettings[(int) Setting.DI2Sel];
			}
			//If Digital Input 1 Selection
			if (type == SettingConstants.Setting.DI1Sel)
			{
				// Clearing DI1's function bits first means only the bit set below is active
				// afterwards.
				WriteSettings[(int) Setting.DI1Sel] = Helpers.ResetBits(di1Bits, Convert.ToInt16(WriteSettings[(int) Setting.DI1Sel], 16)).ToString("X4");
				// Compares the input field, already stored by the Input setter, with the enum
				// member names.
				if(input == DI1Sel.RUN.ToString())
				{
					// RUN on DI1 forces DI2 to STOP, in DI2's shown text and in its register, and
					// disables alarms 25 and 26; the early return skips the SW handling below.
					SetInputBit((int) SettingConstants.DI1Sel.RUN, 1, (int) Setting.DI1Sel);
					
					UserSettingsDictionary[SettingConstants.Setting.DI2Sel.ToString()].Input = SettingConstants.DI2Sel.STOP.ToString();
				
					WriteSettings[(int) Setting.DI2Sel] = Helpers.ResetBits(di2Bits, Convert.ToInt16(WriteSettings[(int) Setting.DI2Sel], 16)).ToString("X4");
					SetInputBit((int) SettingConstants.DI2Sel.STOP, 1, (int) Setting.DI2Sel);
					//sets run stop to stop
					
					UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm25IsEnabled.ToString()].ForceInput("false");
					// Sibling Input writes here are not validated, so the register change for the
					// alarm is made separately by SetAlarmBehaviour.
					UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour25.ToString()].Input = "OFF";
					//sets alarm 25 to off
					SetAlarmBehaviour(25, "OFF");
					
					UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm26IsEnabled.ToString()].ForceInput("false");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour26.ToString()].Input = "OFF";
					//sets alarm 26 to off
					SetAlarmBehaviour(26, "OFF");
					return;
				}
				else if(input == "RN_ST")
				{
					// RN_ST sets its bit and turns alarm 25 off, then continues into the checks
					// below.
					SetInputBit((int) SettingConstants.DI1Sel.RN_ST, 1, (int) Setting.DI1Sel);
					
					UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm25IsEnabled.ToString()].ForceInput("false");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour25.ToString()].Input = "OFF";
					//sets alarm 25 to off
					SetAlarmBehaviour(25, "OFF");
				}
				
				if(input == "SW")
				{
					// SW makes alarm 25 selectable by forcing Alarm25IsEnabled to true, and resets
					// its behaviour to OFF in both the shown text and the alarm registers.
					UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm25IsEnabled.ToString()].ForceInput("true");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour25.ToString()].Input = "OFF";
					//sets alarm 25 to off
					SetAlarmBehaviour(25, "OFF");

					SetInputBit((int) SettingConstants.DI1Sel.SW, 1, (int) Setting.DI1Sel);
				}
				else
				{
					// Any other DI1 choice disables alarm 25 and clears its behaviour bits.
					UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm25IsEnabled.ToString()].ForceInput("false");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour25.ToString()].Input = "OFF";
					//sets alarm 25 to off
					SetAlarmBehaviour(25, "OFF");
				}

				// If DI2 read as STOP and the user has not picked another DI2 value, the STOP
				// pairing is released: DI2 is shown as OFF and its function bits are cleared. Read
				// DI1 RUN with DI2 STOP, then a user choice of DI1 SW, leaves DI2 OFF.
				if(UserSettingsDictionary[SettingConstants.Setting.DI2Sel.ToString()].Output == SettingConstants.DI2Sel.STOP.ToString())
				{
					if (UserSettingsDictionary[SettingConstants.Setting.DI2Sel.ToString()].Input == SettingConstants.DI2Sel.STOP.ToString() ||
					    UserSettingsDictionary[SettingConstants.Setting.DI2Sel.ToString()].Input == "")
					{
						UserSettingsDictionary[SettingConstants.Setting.DI2Sel.ToString()].Input = "OFF";
						WriteSettings[(int) Setting.DI2Sel] = Helpers.ResetBits(di2Bits, Convert.ToInt16(WriteSettings[(int) Setting.DI2Sel], 16)).ToString("X4");
					}
				}

			}
			//If Digital Input 2 Selection
			if (type == SettingConstants.Setting.DI2Sel)
			{
				// DI2 mirrors DI1: its function bits are cleared first, and STOP on DI2 forces DI1
				// to RUN.
				WriteSettings[(int) Setting.DI2Sel] = Helpers.ResetBits(di2Bits, Convert.ToInt16(WriteSettings[(int) Setting.DI2Sel], 16)).ToString("X4");
				
				if(input == SettingConstants.DI2Sel.STOP.ToString())
				{
					SetInputBit((int) SettingConstants.DI2Sel.STOP, 1, (int) Setting.DI2Sel);
					//sets DI 1 to RUN
					
					UserSettingsDictionary[SettingConstants.Setting.DI1Sel.ToString()].Input = SettingConstants.DI1Sel.RUN.ToString();
				
					WriteSettings[(int) Setting.DI1Sel] = Helpers.ResetBits(di1Bits, Convert.ToInt16(WriteSettings[(int) Setting.DI1Sel], 16)).ToString("X4");
					// DI1's bit comes from the text just written to DI1's Input, that is, RUN
					// parsed back from its name.
					SetInputBit((int) Enum.Parse(typeof(SettingConstants.DI1Sel), UserSettingsDictionary[SettingConstants.Setting.DI1Sel.ToString()].Input), 1, (int) Setting.DI1Sel);
					
					UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm25IsEnabled.ToString()].ForceInput("false");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour25.ToString()].Input = "OFF";
					//sets alarm 25 to off
					SetAlarmBehaviour(25, "OFF");
					
					UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm26IsEnabled.ToString()].ForceInput("false");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour26.ToString()].Input = "OFF";
					//sets alarm 26 to off
					SetAlarmBehaviour(26, "OFF");
				}
				else
				{
					// SW enables alarm 26 and resets its behaviour to OFF; any other choice
					// disables it.
					if(input == "SW")
					{
						SetInputBit((int) SettingConstants.DI2Sel.SW, 1, (int) Setting.DI2Sel);
						
						UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm26IsEnabled.ToString()].ForceInput("true");
						UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour26.ToString()].Input = "OFF";
						//sets alarm 26 to off
						SetAlarmBehaviour(26, "OFF");
					}
					else
					{
						UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm26IsEnabled.ToString()].ForceInput("false");
						UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour26.ToString()].Input = "OFF";
						//sets alarm 26 to off
						SetAlarmBehaviour(26, "OFF");
					}
					
					// Releases the pairing from the other side: if DI1 read as RUN and the user
					// kept RUN or left it empty, DI1 is shown as OFF and its function bits are
					// cleared.
					if(UserSettingsDictionary[SettingConstants.Setting.DI1Sel.ToString()].Output == SettingConstants.DI1Sel.RUN.ToString())
					{
						if (UserSettingsDictionary[SettingConstants.Setting.DI1Sel.ToString()].Input == SettingConstants.DI1Sel.RUN.ToString() ||
						    UserSettingsDictionary[SettingConstants.Setting.DI1Sel.ToString()].Input == "")
						{
							UserSettingsDictionary[SettingConstants.Setting.DI1Sel.ToString()].Input = "OFF";
							WriteSettings[(int) Setting.DI1Sel] = Helpers.ResetBits(di1Bits, Convert.ToInt16(WriteSettings[(int) Setting.DI1Sel], 16)).ToString("X4");
						}
					}
				}
			}
		}

		private void SetIsEnabledStates()
		{
			// Alarm 25 and 26 enable DI1Sel == SW , DI2Sel == SW 
			if ((UserSettingsDictionary[SettingConstants.Setting.DI1Sel.ToString()].Input ==
			     SettingConstants.DI1Sel.SW.ToString()) ||
			    (UserSettingsDictionary[SettingConstants.Setting.DI1Sel.ToString()].Output ==
			     SettingConstants.DI1Sel.SW.ToString()))
			{
				UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm25IsEnabled.ToString()]
					.ForceInput("true");
				UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour25.ToString()].Input = "OFF";
				//sets alarm 25 to off
				SetAlarmBehaviour(25, "OFF");
			}
			else
			{
				UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm25IsEnabled.ToString()]
					.ForceInput("false");
				UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour25.ToString()].Input = "OFF";
				//sets alarm 25 to off
				SetAlarmBehaviour(25, "OFF");
			}

			if ((UserSettingsDictionary[SettingConstants.Setting.DI2Sel.ToString()].Input ==
			     SettingConstants.DI2Sel.SW.ToString()) ||
			    (UserSettingsDictionary[SettingConstants.Setting.DI2Sel.ToString()].Output ==
			     SettingConstants.DI2Sel.SW.ToString()))
			{
				UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm26IsEnabled.ToString()]
					.ForceInput("true");
				UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour26.ToString()].Input = "OFF";
				SetAlarmBehaviour(26, "OFF");
				//sets alarm 26 to off
			}
			else
			{
				UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm26IsEnabled.ToString()]
					.ForceInput("false");
				UserSettingsDictionary[UserSettingConstants.UserSettingType.AlarmBehaviour26.ToString()].Input = "OFF";
				//sets alarm 26 to off
				SetAlarmBehaviour(26, "OFF");
			}
		}

		/// <summary>
		/// Decodes an alarm's behaviour from ReadSettings, or from FileInput when given, with the
		/// bit layout SetAlarmBehaviour writes. The behaviour bit is tested first, so a pair with
		/// both bits set reads as Warning. The returned texts are the AlarmBehaviour member names,
		/// which are the strings SetAlarmBehaviour matches.
		/// </summary>
		private string GetAlarmBehaviour(int index, string[] FileInput = null)
		{
			string[] ProcessedInput = ReadSettings;
			if (FileInput != null)
				ProcessedInput = FileInput;
			// Alarm 4 is bit 3 of the 1To16 registers; alarm 25 is bit 8 of the 17To32 registers.
			if (index <= 16)
			{
				if (Helpers.ExtractBitStateAsBool(Convert.ToInt16(ProcessedInput[(int) SettingConstants.Setting.AlarmBehaviour1To16],16), index - 1))
				{
					return SettingConstants.AlarmBehaviour.Warning.ToString();
				}
				if(Helpers.ExtractBitStateAsBool(Convert.ToInt16(ProcessedInput[(int) SettingConstants.Setting.CriticalAlarmBehaviour1To16],16), index-1))
				{
					return SettingConstants.AlarmBehaviour.Fault.ToString();
				}
				return SettingConstants.AlarmBehaviour.OFF.ToString();

			}
			else
			{
				if (Helpers.ExtractBitStateAsBool(Convert.ToInt16(ProcessedInput[(int) SettingConstants.Setting.AlarmBehaviour17To32],16), index - 17))
				{
					return SettingConstants.AlarmBehaviour.Warning.ToString();
				}
				if(Helpers.ExtractBitStateAsBool(Convert.ToInt16(ProcessedInput[(int) SettingConstants.Setting.CriticalAlarmBehaviour17To32],16), index-17))
				{
					return SettingConstants.AlarmBehaviour.Fault.ToString();
				}
				return SettingConstants.AlarmBehaviour.OFF.ToString();
			}
		}

		/// <summary>
		/// Decodes a DI selection register into the text shown for DI1Sel or DI2Sel, and forces the
		/// alarm 25 or 26 enable flag to match. DI1 priority is RN_ST, then RUN, then SW; DI2
		/// priority is STOP, then SW. SW is reported only while the setting's current Input is not
		/// "OFF", so a user's OFF choice wins over a register still holding SW.
		/// </summary>
		private string GetDIState(Setting type, string registerValue)
		{
			// The result is indexed here by the DI1Sel and DI2Sel members used as bit positions.
			bool[] diFunctionState = Helpers.ParseRegisterState(Convert.ToInt16(registerValue, 16));
			if (type == SettingConstants.Setting.DI1Sel)
			{
				// With no SW bit in the register and SW not chosen by the user, alarm 25 cannot be
				// enabled.
				if (!diFunctionState[(int) SettingConstants.DI1Sel.SW])
				{
					if (UserSettingsDictionary[SettingConstants.Setting.DI1Sel.ToString()].Input != SettingConstants.DI1Sel.SW.ToString())
					{
						UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm25IsEnabled.ToString()].ForceInput("false");
					}
				}
				// RN_ST is checked before RUN and SW, so it wins when several bits are set.
				if (diFunctionState[(int) SettingConstants.DI1Sel.RN_ST])
				{
					return SettingConstants.DI1Sel.RN_ST.ToString();
				}

				else if (diFunctionState[(int) SettingConstants.DI1Sel.RUN])
				{
					return SettingConstants.DI1Sel.RUN.ToString();
				}

				else if (diFunctionState[(int) SettingConstants.DI1Sel.SW])
				{
					if (UserSettingsDictionary[SettingConstants.Setting.DI1Sel.ToString()].Input != "OFF")
					{
						UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm25IsEnabled.ToString()].ForceInput("true");
						return SettingConstants.DI1Sel.SW.ToString();
					}
					else
					{
						return "OFF";
					}
				}
				else
					return "OFF";

			}

			// Any setting other than DI1Sel is treated as DI2 from here on.
			if (!diFunctionState[4])
			{
				if (UserSettingsDictionary[SettingConstants.Setting.DI2Sel.ToString()].Input != SettingConstants.DI2Sel.SW.ToString())
				{
					UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm26IsEnabled.ToString()].ForceInput("false");
				}
			}
			// STOP wins over SW when both bits are set.
			if (diFunctionState[(int) SettingConstants.DI2Sel.STOP])
			{
				return SettingConstants.DI2Sel.STOP.ToString();
			}

			if (diFunctionState[(int) SettingConstants.DI2Sel.SW])
			{
				if (UserSettingsDictionary[SettingConstants.Setting.DI2Sel.ToString()].Input != "OFF")
				{
					UserSettingsDictionary[UserSettingConstants.UserSettingType.Alarm26IsEnabled.ToString()].ForceInput("true");
					return SettingConstants.DI2Sel.SW.ToString();
				}
				else
				{
					return "OFF";
				}
			}
			else
				return "OFF";

		}
		
		/// <summary>
		/// Decodes a DO selection register from ReadSettings, or FileInput when given, into A_SEL,
		/// M_SEL or a DOFunctions name, and pushes the matching state into the DO's four companion
		/// settings by caching their Output and forcing their Input without validation. The alarm
		/// flag is tested before the maintenance flag. Function 5 with the alarm flag shows
		/// "AL.05", which ValidateInput's Selection branch reads back; settings other than DO1Sel
		/// to DO3Sel get an empty string.
		/// </summary>
		private string GetDoState(SettingConstants.Setting type, string[] FileInput = null)
		{
			
			string[] ProcessedInput = ReadSettings;
			if (FileInput != null)
				ProcessedInput = FileInput;
			switch (type)
			{
				case SettingConstants.Setting.DO1Sel:
					if (Helpers.ExtractBitStateAsBool(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Alarm))
					{
						// Companion outputs are cached so their own Output getters return these
						// texts instead of decoding a register as a plain number.
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1MaintenanceIsEnabled.ToString()]
							.Output = "false";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1Maintenance.ToString()].Output = "";

						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1AlarmIsEnabled.ToString()].Output =
							"true";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1MaintenanceIsEnabled.ToString()]
							.ForceInput("false");

						// The function field is padded to two digits, so 1 becomes "AL.01".
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1Alarm.ToString()]
							.ForceInput("AL." +Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function).ToString("D2"));
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1AlarmIsEnabled.ToString()]
							.ForceInput("true");
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1Alarm.ToString()].Output = "AL." +
							Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function).ToString("D2");
						return "A_SEL";
					}

					// Maintenance is reported only when the alarm flag is clear.
					if (Helpers.ExtractBitStateAsBool(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Maintenance))
					{
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1MaintenanceIsEnabled.ToString()]
							.Output = "true";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1Alarm.ToString()].Output = "";

						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1AlarmIsEnabled.ToString()].Output =
							"false";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1MaintenanceIsEnabled.ToString()]
							.ForceInput("true");
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1Maintenance.ToString()].ForceInput(
							"MT." + Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function)
								.ToString("D2"));
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1AlarmIsEnabled.ToString()]
							.ForceInput("false");
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1Maintenance.ToString()].Output = "MT." +
							Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function).ToString("D2");
						return "M_SEL";
					}
					// Neither flag is set: both companions are disabled and emptied, and the
					// function field names the DOFunctions member shown.
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1MaintenanceIsEnabled.ToString()].Output = "false";
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1AlarmIsEnabled.ToString()].Output = "false";
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1Maintenance.ToString()].Output = "";
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1Alarm.ToString()].Output = "";
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1MaintenanceIsEnabled.ToString()].ForceInput("false");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1Maintenance.ToString()].ForceInput("");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO1AlarmIsEnabled.ToString()].ForceInput("false");

					// A function number with no DOFunctions member is shown as its number, since
					// that is what enum ToString returns.
					return ((SettingConstants.DOFunctions) Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function)).ToString();

				// DO2Sel and DO3Sel repeat the DO1Sel logic against their own companion settings.
				case SettingConstants.Setting.DO2Sel:
					if (Helpers.ExtractBitStateAsBool(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Alarm))
					{
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2MaintenanceIsEnabled.ToString()]
							.Output = "false";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2Maintenance.ToString()].Output = "";

						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2AlarmIsEnabled.ToString()].Output =
							"true";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2MaintenanceIsEnabled.ToString()]
							.ForceInput("false");

						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2Alarm.ToString()]
							.ForceInput("AL." + Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function)
								.ToString("D2"));
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2AlarmIsEnabled.ToString()]
							.ForceInput("true");
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2Alarm.ToString()].Output = "AL." +
							Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function).ToString("D2");
						return "A_SEL";
					}

					if (Helpers.ExtractBitStateAsBool(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Maintenance))
					{
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2MaintenanceIsEnabled.ToString()]
							.Output = "true";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2Alarm.ToString()].Output = "";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2AlarmIsEnabled.ToString()].Output =
							"false";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2MaintenanceIsEnabled.ToString()]
							.ForceInput("true");
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2Maintenance.ToString()].ForceInput(
							"MT." + Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function)
								.ToString("D2"));
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2AlarmIsEnabled.ToString()]
							.ForceInput("false");

						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2Maintenance.ToString()].Output = "MT." +
							Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function).ToString("D2");
						return "M_SEL";
					}

					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2MaintenanceIsEnabled.ToString()].Output = "false";
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2AlarmIsEnabled.ToString()].Output = "false";
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2Maintenance.ToString()].Output = "";
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2MaintenanceIsEnabled.ToString()].ForceInput("false");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2Maintenance.ToString()].ForceInput("");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2AlarmIsEnabled.ToString()].ForceInput("false");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO2Alarm.ToString()].Output = "";
					return ((SettingConstants.DOFunctions) Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function)).ToString();

				case SettingConstants.Setting.DO3Sel:
					if (Helpers.ExtractBitStateAsBool(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Alarm))
					{
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3MaintenanceIsEnabled.ToString()]
							.Output = "false";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3Maintenance.ToString()].Output = "";

						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3AlarmIsEnabled.ToString()].Output =
							"true";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3MaintenanceIsEnabled.ToString()]
							.ForceInput("false");

						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3Alarm.ToString()]
							.ForceInput("AL." + Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function)
								.ToString("D2"));
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3AlarmIsEnabled.ToString()]
							.ForceInput("true");
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3Alarm.ToString()].Output = "AL." +
							Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function).ToString("D2");
						return "A_SEL";
					}

					if (Helpers.ExtractBitStateAsBool(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Maintenance))
					{
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3MaintenanceIsEnabled.ToString()]
							.Output = "true";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3Alarm.ToString()].Output = "";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3AlarmIsEnabled.ToString()].Output =
							"false";
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3MaintenanceIsEnabled.ToString()]
							.ForceInput("true");
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3Maintenance.ToString()].ForceInput(
							"MT." + Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function)
								.ToString("D2"));
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3AlarmIsEnabled.ToString()]
							.ForceInput("false");
						UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3Maintenance.ToString()].Output = "MT." +
							Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function).ToString("D2");
						return "M_SEL";
					}

					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3MaintenanceIsEnabled.ToString()].Output = "false";
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3AlarmIsEnabled.ToString()].Output = "false";
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3Maintenance.ToString()].Output = "";
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3MaintenanceIsEnabled.ToString()]
						.ForceInput("false");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3Maintenance.ToString()].ForceInput("");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3AlarmIsEnabled.ToString()].ForceInput("false");
					UserSettingsDictionary[UserSettingConstants.UserSettingType.DO3Alarm.ToString()].Output = "";
					return ((SettingConstants.DOFunctions) Helpers.ExtractIntegerPart(Convert.ToInt16(ProcessedInput[(int) type], 16), (int) SettingConstants.DOContent.Function)).ToString();
			}
			return "";
		}

	}
}
