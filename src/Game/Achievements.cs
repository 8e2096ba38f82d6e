/*
 * Tracks five achievements, each with bronze, silver and gold tiers, and keeps each tier's earned
 * level and the counters behind it both in memory and in SStorage. Callers build the single
 * instance through Create, which loads stored progress or wipes it when the stored version
 * differs, and then feed game events to RegisterEvent. Each event bumps a counter,
 * CheckRequirement tests the next unearned tier against its AchievementData entry, and
 * SaveAchievement persists that tier and notifies the GUI. Tiers sit in one flat array of fifteen
 * slots, three per achievement, at id * 3 + tier - 1.
 */
using UnityEngine;
using Game;
using Obnotia.Core;
using Obnotia.Modules;
using Obnotia.Msg;

namespace Game
{
	internal class Achievements
	{
		#region PRIVATE AND PROTECTED MEMBERS

		/// <summary>
		/// Stored under STRKEY_ACHIEVEMENTS; when the stored number differs, LoadData zeroes all
		/// saved progress instead of loading it.
		/// </summary>
		protected const int DATA_VERSION = 201;
		/// <summary>
		/// Earned level per tier slot, 0 when unearned; GetCurrentLevel only checks whether a slot
		/// is nonzero.
		/// </summary>
		protected int[] m_achievements;
		/// <summary>
		/// Per-slot rules (Compare, scope, storage key, text ids) in the same fifteen-slot order as
		/// m_achievements.
		/// </summary>
		private AchievementData[] m_data;
		/// <summary>
		/// Global counters indexed by the REG_ constants.
		/// </summary>
		private int[] m_registers;
		/// <summary>
		/// Per-player counters: the first index is the player passed as the event value, sized by
		/// TOTAL_REGISTERS (4); the second is a REGPLAYER_ constant.
		/// </summary>
		private int[,] m_playerRegisters;
		/// <summary>
		/// Best bonus value per level for the current play of it, indexed from 0; events pass
		/// 1-based level numbers to SetBonusRegister.
		/// </summary>
		private int[] m_levelsBonusRegisters;
		private static Achievements m_instance = null;

		/// <summary>
		/// Zeroes all state, then loads from storage; LoadData needs m_data already set, because it
		/// reads each slot's storage key.
		/// </summary>
		private Achievements (AchievementData[] data)
		{
			m_data = data;
			m_registers = new int[TOTAL_REGISTERS];
			for (int i = TOTAL_REGISTERS - 1; i >= 0; i--)
			{
				m_registers [i] = 0;
			}
			m_playerRegisters = new int[TOTAL_REGISTERS, TOTAL_REGISTERPLAYER];
			for (int i = TOTAL_REGISTERS - 1; i >= 0; i--)
			{
				for (int j = TOTAL_REGISTERPLAYER - 1; j >= 0; j--)
				{
					m_playerRegisters [i, j] = 0;
				}
			}
			m_levelsBonusRegisters = new int[2];

			m_achievements = new int[TOTAL_INDEX_ACHIEVEMENTS];
			for (int i = INDEX_UPGRADE_GOLD; i >= 0; i--)
			{
				m_achievements [i] = 0;
			}

			LoadData ();
		}

		#endregion PRIVATE AND PROTECTED MEMBERS

		#region PUBLIC ACCESS METHODS

		public static Achievements instance
		{
			get { return m_instance; }
		}

		/// <summary>
		/// Only the first call uses data; later calls return the existing instance and ignore their
		/// argument until Free clears it.
		/// </summary>
		public static Achievements Create (AchievementData[] data)
		{
			if (m_instance == null)
			{
				m_instance = new Achievements (data);
			}
			return m_instance;
		}

		/// <summary>
		/// Tier level runs 1..3; for example ID_PERK (3) at level 2 gives slot 10, the perk silver.
		/// Slots outside m_data return UNKNOWN.
		/// </summary>
		public string GetIdName (int id, int level)
		{
			int index = id * 3 + level - 1;
			if (ValidateIndex (index))
			{
				return m_data [index].nameId;
			}
			return "UNKNOWN";
		}

		public string GetIdDescription (int id, int level)
		{
			int index = id * 3 + level - 1;
			if (ValidateIndex (index))
			{
				return m_data [index].descriptionId;
			}
			return "UNKNOWN";
		}

		/// <summary>
		/// Returns 0 to 3, the highest earned tier; an id outside the five gives 0.
		/// </summary>
		public int GetLevelAchievementEarned (int id)
		{
			int resultLevel = 0;
			switch (id)
			{
			case ID_COLLECTING:
				resultLevel = GetCurrentLevel (INDEX_COLLECTING_BRONZE);
				break;
			case ID_FIGHTING:
				resultLevel = GetCurrentLevel (INDEX_FIGHTING_BRONZE);
				break;
			case ID_GLITCH:
				resultLevel = GetCurrentLevel (INDEX_GLITCH_BRONZE);
				break;
			case ID_PERK:
				resultLevel = GetCurrentLevel (INDEX_PERK_BRONZE);
				break;
			case ID_UPGRADE:
				resultLevel = GetCurrentLevel (INDEX_UPGRADE_BRONZE);
				break;
			}
			return resultLevel;
		}

		/// <summary>
		/// The value's meaning depends on the event: a player index for counterpunch and max
		/// upgrade, 0 or 1 for a normal or boss perk, a bonus amount for collecting, and a 1-based
		/// level number for level start. Each achievement case only tests the tier right above the
		/// current one, at its bronze slot plus the current level.
		/// </summary>
		public void RegisterEvent (int id, int value = 0)
		{
			int level = 0;

			switch (id)
			{
			case EVENT_GOOD_GLITCH:// and EVENT_BAD_GLITCH
			case EVENT_BAD_GLITCH:
				// Glitch bronze is slot 0, so the current level is also the slot of the next tier
				// to test and save.
				level = GetCurrentLevel (INDEX_GLITCH_BRONZE);
				if (level < 3)
				{
					if (id == EVENT_GOOD_GLITCH)
					{
						SetRegister (REG_GOODGLITCHES, m_registers [REG_GOODGLITCHES] + 1);
					}
					else
					{
						SetRegister (REG_BADGLITCHES, m_registers [REG_BADGLITCHES] + 1);
					}
					if (CheckRequirement (level, ID_GLITCH))
					{
						SaveAchievement (level, level + 1);
					}
				}
				break;
			case EVENT_COUNTERPUNCH:
				level = GetCurrentLevel (INDEX_FIGHTING_BRONZE);
				if (level < 3)
				{
					// value must be a player row from 0 to 3, or the array access throws.
					SetPlayerRegister (value, REGPLAYER_UPPERCUTS, m_playerRegisters [value, REGPLAYER_UPPERCUTS] + 1);
					if (CheckRequirement (INDEX_FIGHTING_BRONZE + level, ID_FIGHTING))
					{
						SaveAchievement (INDEX_FIGHTING_BRONZE + level, level + 1);
					}
				}
				break;
			case EVENT_PERK:
				level = GetCurrentLevel (INDEX_PERK_BRONZE);
				if (level < 3)
				{
					// Normal perks stop counting once silver is earned; from then on only boss
					// perks raise a counter.
					if (value == 0 && level < 2)
					{
						SetRegister (REG_PERKS, m_registers [REG_PERKS] + 1);
					}
					else if (value == 1)
					{
						SetRegister (REG_PERKBOSS, m_registers [REG_PERKBOSS] + 1);
					}
					// Bronze and silver test normal plus boss perks together, gold tests only boss
					// perks; with 3 perks and 1 boss perk at level 1, the value 4 is tested
					// against silver.
					if (
						CheckRequirement (INDEX_PERK_BRONZE + level, ID_PERK, 
						(level < 2 ? m_registers[REG_PERKS] + m_registers[REG_PERKBOSS] : m_registers[REG_PERKBOSS])))
					{
						SaveAchievement (INDEX_PERK_BRONZE + level, level + 1);
					}
				}
				break;
			case EVENT_MAX_UPGRADE:
				level = GetCurrentLevel (INDEX_UPGRADE_BRONZE);
				if (level < 3)
				{
					SetPlayerRegister (value, REGPLAYER_MAXLEVEL, m_playerRegisters [value, REGPLAYER_MAXLEVEL] + 1);
					if (CheckRequirement (INDEX_UPGRADE_BRONZE + level, ID_UPGRADE))
					{
						SaveAchievement (INDEX_UPGRADE_BRONZE + level, level + 1);
					}
				}
				break;
			case EVENT_COLLECT_BONUS:
				// Events while no level index fits the bonus registers are ignored.
				if (GameDemo.indexLevel >= 0 && GameDemo.indexLevel < m_levelsBonusRegisters.Length)
				{
					level = GetCurrentLevel (INDEX_COLLECTING_BRONZE);
					if (level < 3)
					{
						// Only a higher value replaces the stored best, which is passed on as the
						// 1-based id SetBonusRegister expects.
						if (value > m_levelsBonusRegisters [GameDemo.indexLevel])
						{
							SetBonusRegister (GameDemo.indexLevel + 1, value);
						}
						if (CheckRequirement (INDEX_COLLECTING_BRONZE + level, ID_COLLECTING))
						{
							SaveAchievement (INDEX_COLLECTING_BRONZE + level, level + 1);
							// The call repeats after each earned tier, so one collection can award
							// several tiers in a row. It stops when a requirement fails or gold is
							// reached, or when saving is blocked and the level did not rise.
							if (GetCurrentLevel (INDEX_COLLECTING_BRONZE) > level)
								RegisterEvent (EVENT_COLLECT_BONUS, value);
						}
					}
				}
				break;
			case EVENT_START_LEVEL:
				// Clears the chosen level's best, so a new play of it starts from zero.
				if (value > 0 && value <= m_levelsBonusRegisters.Length)
				{
					SetBonusRegister (value, 0);
				}
				break;
			}
		}

		/// <summary>
		/// Levels run 1..3 and can only raise the current level. Only the chosen tier slot is
		/// written, which is enough because GetCurrentLevel reports the highest nonzero slot.
		/// SaveAchievement can still refuse the save.
		/// </summary>
		public void SaveWithCheat (int id, int level)
		{
			if (id < 0 || id >= TOTAL_ACHIEVEMENTS)
			{
				SApplication.Warn ("Achievements::SaveWithCheat() - Invalid ID: '" + id + "'");
				return;
			}
			if (level <= 0 || level > 3)
			{
				SApplication.Warn ("Achievements::SaveWithCheat() - Invalid level - id: '" + id + "', level: '" + level + "'");
				return;
			}
			int actualLevel = GetLevelAchievementEarned (id);
			if (level > actualLevel)
			{
				int index = -1;
				switch (id)
				{
				case ID_COLLECTING:
					index = INDEX_COLLECTING_BRONZE + level - 1;
					break;
				case ID_FIGHTING:
					index = INDEX_FIGHTING_BRONZE + level - 1;
					break;
				case ID_GLITCH:
					index = INDEX_GLITCH_BRONZE + level - 1;
					break;
				case ID_PERK:
					index = INDEX_PERK_BRONZE + level - 1;
					break;
				case ID_UPGRADE:
					index = INDEX_UPGRADE_BRONZE + level - 1;
					break;
				}
				if (index >= 0)
				{
					SaveAchievement (index, level);
				}
			}
		}

		/// <summary>
		/// Fills slots 0..4 with each achievement's level, by ID; a buffer shorter than five is
		/// left untouched and false is returned.
		/// </summary>
		public bool GetCurrentState (ref int[] stateBuffer)
		{
			if (stateBuffer.Length >= TOTAL_ACHIEVEMENTS)
			{
				for (int i = TOTAL_ACHIEVEMENTS - 1; i >= 0; i--)
				{
					stateBuffer[i] = GetLevelAchievementEarned (i);
				}
				return true;
			}
			return false;
		}

		#endregion PUBLIC ACCESS METHODS

		#region PRIVATE AND PROTECTED METHODS

		/// <summary>
		/// index is the tier slot being tested; value is used only by perks. An unknown id returns
		/// false.
		/// </summary>
		private bool CheckRequirement (int index, int idAchievement, int value = 0)
		{
			bool requirementMet = false;
			int counter = 0;
			switch (idAchievement)
			{
			case ID_FIGHTING:
				for (int i = TOTAL_REGISTERS - 1; i >= 0; i--)
				{
					if (m_data [index].Compare (m_playerRegisters [i, REGPLAYER_UPPERCUTS]))
					{
						counter++;
					}
				}
				// Scope 0 needs all four player rows to pass the test; any other scope needs just
				// one.
				if (m_data [index].scope == 0)
				{
					requirementMet = (counter >= 4);
				}
				else
				{
					requirementMet = (counter >= 1);
				}
				break;
			case ID_GLITCH:
				// Both the good and the bad glitch counts must pass the same test.
				requirementMet =
					(m_data [index].Compare (m_registers [REG_GOODGLITCHES])
					&& (m_data [index].Compare (m_registers [REG_BADGLITCHES])));
				break;
			case ID_PERK:
				requirementMet = m_data [index].Compare (value);
				break;
			case ID_UPGRADE:
				for (int i = TOTAL_REGISTERS - 1; i >= 0; i--)
				{
					if (m_data [index].Compare (m_playerRegisters [i, REGPLAYER_MAXLEVEL]))
					{
						counter++;
					}
				}
				// Scope gives how many player rows must pass.
				requirementMet = (counter >= m_data [index].scope);
				break;
			case ID_COLLECTING:
				// A positive scope counts the passing levels; scope 0 needs every level to pass; a
				// negative scope leaves the result false.
				if (m_data [index].scope > 0)
				{
					for (int i = m_levelsBonusRegisters.Length - 1; i >= 0; i--)
					{
						if (m_data [index].Compare (m_levelsBonusRegisters [i]))
						{
							counter++;
						}
					}
					requirementMet = (counter >= m_data [index].scope);
				}
				else if (m_data [index].scope == 0)
				{
					requirementMet = true;
					for (int i = m_levelsBonusRegisters.Length - 1; i >= 0; i--)
					{
						if (!m_data [index].Compare (m_levelsBonusRegisters [i]))
						{
							requirementMet = false;
							break;
						}
					}
				}
				break;
			}
			return requirementMet;
		}

		private bool ValidateIndex (int index)
		{
			return (m_data != null && index >= 0 && index < m_data.Length);
		}

		/// <summary>
		/// Scans from gold down to bronze in the group that starts at index and returns the tier of
		/// the first earned slot. For index 9 with slot 10 set and slot 11 clear, it returns 2. It
		/// returns 0 when no slot in the group is earned.
		/// </summary>
		private int GetCurrentLevel (int index)
		{
			for (int i = index + 3 - 1; i >= index; i--)
			{
				if (ValidateAchievement (i))
				{
					return (i + 1 - index);
				}
			}
			return 0;
		}

		private bool ValidateAchievement (int index)
		{
			return (m_achievements [index] != 0);
		}

		/// <summary>
		/// Each setter writes memory and storage together, so the two stay in step; player keys are
		/// the register prefix plus player and register joined by an underscore.
		/// </summary>
		private void SetPlayerRegister (int idPlayer, int register, int value)
		{
			m_playerRegisters[idPlayer, register] = value;
			SStorage.SaveInt (STRKEY_REGISTERS + idPlayer + "_" + register, value);
		}

		private void SetRegister (int register, int value)
		{
			m_registers[register] = value;
			SStorage.SaveInt (STRKEY_REGISTERS + register, value);
		}

		/// <summary>
		/// idLevel is 1-based; level 1 writes index 0 under key suffix 0.
		/// </summary>
		private void SetBonusRegister (int idLevel, int value)
		{
			m_levelsBonusRegisters[idLevel - 1] = value;
			SStorage.SaveInt (STRKEY_BONUS + (idLevel - 1), value);
		}

		/// <summary>
		/// Writes the tier level, marks the slot earned, maps the slot back to its achievement id
		/// and then tells the GUI manager and, when a game screen exists, the game.
		/// </summary>
		private void SaveAchievement (int index, int level)
		{
			// If cheat code is enabled, cannot save
			if (GameDemo.someCheatCodeEnabled && !GameDemo.settings.enableCheats)
			{
				return;
			}
			// A blocked save returns before this, so it changes neither storage nor memory and
			// sends no notification.
			SStorage.SaveInt (m_data [index].strKey, level);
			m_achievements [index] = level;
			// Notify
			int id = -1;
			switch (index)
			{
			case INDEX_GLITCH_BRONZE:
			case INDEX_GLITCH_SILVER:
			case INDEX_GLITCH_GOLD:
				id = ID_GLITCH;
				break;
			case INDEX_FIGHTING_BRONZE:
			case INDEX_FIGHTING_SILVER:
			case INDEX_FIGHTING_GOLD:
				id = ID_FIGHTING;
				break;
			case INDEX_COLLECTING_BRONZE:
			case INDEX_COLLECTING_SILVER:
			case INDEX_COLLECTING_GOLD:
				id = ID_COLLECTING;
				break;
			case INDEX_PERK_BRONZE:
			case INDEX_PERK_SILVER:
			case INDEX_PERK_GOLD:
				id = ID_PERK;
				break;
			case INDEX_UPGRADE_BRONZE:
			case INDEX_UPGRADE_SILVER:
			case INDEX_UPGRADE_GOLD:
				id = ID_UPGRADE;
				break;
			}
			Gui.GuiManager.instance.OnAchievementEarned (id, level);
			if (Gui.GuiGame.instance != null)
				Gui.GuiGame.instance.game.OnAchievementEarned (id, level);
		}

		/// <summary>
		/// A missing version reads as -1 and so also takes the reset path.
		/// </summary>
		private void LoadData ()
		{
			int version = SStorage.LoadInt (STRKEY_ACHIEVEMENTS, -1);
			if (version != DATA_VERSION)
			{
				SApplication.Warn ("Achievements::LoadData() - incomplatible version: '" + version + "'");
				// The old version's keys are written over with the zeroed values, so a later start
				// does not load them as valid progress.
				for (int i = TOTAL_REGISTERS - 1; i >= 0; i--)
				{
					SetRegister (i, 0);
					for (int j = TOTAL_REGISTERPLAYER - 1; j >= 0; j--)
					{
						SetPlayerRegister (i, j, 0);
					}
				}
				// Counts from Length down to 1 because SetBonusRegister takes 1-based ids.
				for (int i = m_levelsBonusRegisters.Length; i > 0; i--)
				{
					SetBonusRegister (i, 0);
				}
				for (int i = INDEX_UPGRADE_GOLD; i >= 0; i--)
				{
					SStorage.SaveInt (m_data [i].strKey, 0);
				}
				// With the version written, the next start loads these zeroed keys normally.
				SStorage.SaveInt (STRKEY_ACHIEVEMENTS, DATA_VERSION);
				return;
			}
			// These keys must match the formats the setters save with.
			for (int i = TOTAL_REGISTERS - 1; i >= 0; i--)
			{
				m_registers [i] = SStorage.LoadInt (STRKEY_REGISTERS + i, 0);
			}
			for (int i = TOTAL_REGISTERS - 1; i >= 0; i--)
			{
				for (int j = TOTAL_REGISTERPLAYER - 1; j >= 0; j--)
				{
					m_playerRegisters [i, j] = SStorage.LoadInt (STRKEY_REGISTERS + i + "_" + j, 0);
				}
			}
			for (int i = m_levelsBonusRegisters.Length - 1; i >= 0; i--)
			{
				m_levelsBonusRegisters[i] = SStorage.LoadInt (STRKEY_BONUS + i, 0);
			}
			for (int i = INDEX_UPGRADE_GOLD; i >= 0; i--)
			{
				m_achievements [i] = SStorage.LoadInt (m_data [i].strKey, 0);
			}
		}

		/// <summary>
		/// Zeroes every in-memory counter and tier and writes the version key; the stored counter
		/// and tier keys are not touched here.
		/// </summary>
		public void CleanData ()
		{
			for (int i = TOTAL_REGISTERS - 1; i >= 0; i--)
			{
				m_registers [i] = 0;
			}
			for (int i = TOTAL_REGISTERS - 1; i >= 0; i--)
			{
				for (int j = TOTAL_REGISTERPLAYER - 1; j >= 0; j--)
				{
					m_playerRegisters [i, j] = 0;
				}
			}
			for (int i = m_levelsBonusRegisters.Length - 1; i >= 0; i--)
			{
				m_levelsBonusRegisters [i] = 0;
			}
			for (int i = m_data.Length - 1; i >= 0; i--)
			{
				m_achievements [i] = 0;
			}
			SStorage.SaveInt (STRKEY_ACHIEVEMENTS, DATA_VERSION);
		}

		/// <summary>
		/// Drops all state and the singleton; the next Create builds a new instance and reloads
		/// from storage.
		/// </summary>
		public void Free()
		{
			m_achievements = null;
			m_data = null;
			m_registers = null;
			m_playerRegisters = null;
			m_levelsBonusRegisters = null;

			m_instance = null;
		}

		#endregion PRIVATE AND PROTECTED METHODS

		#region MYCONSTANTS
		/// <summary>
		/// Achievement ids; a slot is id * 3 + tier - 1, so their order must match the INDEX_
		/// groups below.
		/// </summary>
		public const int ID_GLITCH = 0;
		public const int ID_FIGHTING = 1;
		public const int ID_COLLECTING = 2;
		public const int ID_PERK = 3;
		public const int ID_UPGRADE = 4;
		public const int TOTAL_ACHIEVEMENTS = 5;
		#endregion MYCONSTANTS

		#region INDEXES
		/// <summary>
		/// Event codes for RegisterEvent, starting at 1.
		/// </summary>
		public const int EVENT_GOOD_GLITCH = 1;
		public const int EVENT_BAD_GLITCH = 2;
		public const int EVENT_COUNTERPUNCH = 3;
		public const int EVENT_PERK = 4;
		public const int EVENT_MAX_UPGRADE = 5;
		public const int EVENT_COLLECT_BONUS = 6;
		public const int EVENT_START_LEVEL = 7;
		//
		private const int INDEX_GLITCH_BRONZE = 0;
		private const int INDEX_GLITCH_SILVER = 1;
		private const int INDEX_GLITCH_GOLD = 2;
		private const int INDEX_FIGHTING_BRONZE = 3;
		private const int INDEX_FIGHTING_SILVER = 4;
		private const int INDEX_FIGHTING_GOLD = 5;
		private const int INDEX_COLLECTING_BRONZE = 6;
		private const int INDEX_COLLECTING_SILVER = 7;
		private const int INDEX_COLLECTING_GOLD = 8;
		private const int INDEX_PERK_BRONZE = 9;
		private const int INDEX_PERK_SILVER = 10;
		private const int INDEX_PERK_GOLD = 11;
		private const int INDEX_UPGRADE_BRONZE = 12;
		private const int INDEX_UPGRADE_SILVER = 13;
		private const int INDEX_UPGRADE_GOLD = 14;

		/// <summary>
		/// Fifteen slots, three tiers for each of five achievements; loops use INDEX_UPGRADE_GOLD
		/// as the last slot.
		/// </summary>
		private const int TOTAL_INDEX_ACHIEVEMENTS = 3 * 5;

		private const int REG_BADGLITCHES = 0;
		private const int REG_GOODGLITCHES = 1;
		private const int REG_PERKS = 2;
		private const int REG_PERKBOSS = 3;

		/// <summary>
		/// Also used as the number of player rows in m_playerRegisters and in the player loops of
		/// CheckRequirement.
		/// </summary>
		private const int TOTAL_REGISTERS = 4;

		private const int REGPLAYER_UPPERCUTS = 0;
		private const int REGPLAYER_MAXLEVEL = 1;

		private const int TOTAL_REGISTERPLAYER = 2;
		#endregion INDEXES

		#region SAVE INDEXES
		/// <summary>
		/// Storage key prefixes; register, player and level numbers are appended to them.
		/// </summary>
		private const string STRKEY_ACHIEVEMENTS = "Achieve_data";
		private const string STRKEY_REGISTERS = "Achieve_reg";
		private const string STRKEY_BONUS = "Achieve_bonus";
		#endregion SAVE INDEXES

	}
}
