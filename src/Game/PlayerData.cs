/*
 * Loads per-character configuration from hashtables and serves it by character index. ReadData
 * copies global settings into static fields, builds one PlayerData per entry of the "players"
 * array, and picks the current character from the optional "player" setting. Each PlayerData uses
 * its entry's name to find a stats table in the top-level data, turns each row into a
 * PlayerStatsData, and owns a PlayerUpgrades whose 1-based skill levels index back into that list.
 * ReadData must run before GetData, GetSkills or UpgradeSkillToLevel, because m_players is only
 * created there.
 */
namespace Game
{
	/// <summary>
	/// One row of stat values for a single upgrade level, read from a hashtable under the
	/// single-letter keys below; a PlayerData keeps one such row per level, in table order.
	/// </summary>
	public class PlayerStatsData
	{
		private const string TAG_EXPERIENCE 			= "x";
		private const string TAG_DAMAGE						= "d";
		private const string TAG_COOLDOWN					= "s";
		private const string TAG_SHIELD						= "i";
		private const string TAG_PERK_DURATION		= "p";
		private const string TAG_GOOD_GLITCH_PROBABILITY	= "g";
		private const string TAG_GOOD_GLITCH_DAMAGE				= "m";

		private int m_experience;
		private int m_damage;
		private int m_cooldown;
		private int m_shield;
		private int m_perkTime;
		/// <summary>
		/// Stored as a fraction, while the source value is a percent: a source value of 25 becomes
		/// 0.25.
		/// </summary>
		private float m_goodGlitchProbability;
		private int m_goodGlitchDamage;

		public int experience {
			get { return m_experience; }
		}

		public int damage {
			get { return m_damage; }
		}

		public int cooldown {
			get { return m_cooldown; }
		}

		public int shield {
			get { return m_shield; }
		}

		public int perkTime {
			get { return m_perkTime; }
		}

		public float goodGlitchProbability {
			get { return m_goodGlitchProbability; }
		}

		public int goodGlitchDamage {
			get { return m_goodGlitchDamage; }
		}

		public PlayerStatsData(System.Collections.Hashtable data)
		{
			//  gem cost per level
			m_experience = Obnotia.Utils.SCommon.GetInt(data, TAG_EXPERIENCE);
			//  player attack
			m_damage = Obnotia.Utils.SCommon.GetInt(data, TAG_DAMAGE);
			//  player recover time
			m_cooldown = Obnotia.Utils.SCommon.GetInt(data, TAG_COOLDOWN);
			//  player protection
			m_shield = Obnotia.Utils.SCommon.GetInt(data, TAG_SHIELD);
			//  effect duration
			m_perkTime = Obnotia.Utils.SCommon.GetInt(data, TAG_PERK_DURATION);
			//  good glitch probability [0-1]
			m_goodGlitchProbability = Obnotia.Utils.SCommon.GetFloat(data, TAG_GOOD_GLITCH_PROBABILITY)/100f;
			//  good glitch damage
			m_goodGlitchDamage = Obnotia.Utils.SCommon.GetInt(data, TAG_GOOD_GLITCH_DAMAGE);
		}
	}

	/// <summary>
	/// Current upgrade level of each skill for one character, together with the values those levels
	/// give. Levels are 1-based: each value property reads row level-1 of the owner's stats list,
	/// so damage = 3 returns stats[2].damage. A level of 0 or one above stats.Count makes the List
	/// indexer throw ArgumentOutOfRangeException.
	/// </summary>
	public class PlayerUpgrades
	{
		public enum Skill { STRENGTH, SPEED, SHIELD, PERK, GLITCH }
		public int damage;
		public int cooldown;
		public int shield;
		public int perk;
		public int glitch;

		private PlayerData m_playerData;

		public int damageValue {
			get { return m_playerData.stats[damage-1].damage; }
		}

		public int cooldownValue {
			get { return m_playerData.stats[cooldown-1].cooldown; }
		}

		public int shieldValue {
			get { return m_playerData.stats[shield-1].shield; }
		}

		public int perkTime {
			get { return m_playerData.stats[perk-1].perkTime; }
		}

		/// <summary>
		/// The glitch level drives both glitch properties, so one upgrade raises the probability
		/// and the damage together.
		/// </summary>
		public float goodGlitchProbability {
			get { return m_playerData.stats[glitch-1].goodGlitchProbability; }
		}

		public int goodGlitchDamage {
			get { return m_playerData.stats[glitch-1].goodGlitchDamage; }
		}

		public PlayerUpgrades(PlayerData playerData)
		{
			m_playerData = playerData;
			// Every skill starts at level 1, which reads the first row of stats.
			glitch = perk = shield = cooldown = damage = 1;
		}

		/// <summary>
		/// Maps a GameDemo skill constant to its level field; an unknown skill returns 0 instead of
		/// failing.
		/// </summary>
		public int GetSkillLevel(int skill)
		{
			switch (skill) {
				case GameDemo.SKILL_GLITCH: 		return glitch;
				case GameDemo.SKILL_PERK: 			return perk;
				case GameDemo.SKILL_SHIELD: 		return shield;
				case GameDemo.SKILL_COOLDOWN: 	return cooldown;
				case GameDemo.SKILL_DAMAGE: 		return damage;
			}
			return 0;
		}

		/// <summary>
		/// Stores the level without a range check, so a later value lookup throws if the level lies
		/// outside 1..stats.Count. An unknown skill logs an error and changes nothing.
		/// </summary>
		public void SetSkillToLevel(int skill, int level)
		{
			switch (skill) {
				case GameDemo.SKILL_GLITCH:
					glitch = level;
				break;

				case GameDemo.SKILL_PERK:
					perk = level;
				break;

				case GameDemo.SKILL_SHIELD:
					shield = level;
				break;

				case GameDemo.SKILL_COOLDOWN:
					cooldown = level;
				break;

				case GameDemo.SKILL_DAMAGE:
					damage = level;
				break;

				default:
					Obnotia.Core.SApplication.Error("PlayerState::SetSkillToLevel() - Skill unknown: \'" + skill + "\'");
				break;
			}
		}
	}

	/// <summary>
	/// Static configuration for one playable character (stats rows, scratch damage, per-color
	/// damage factors, initial stat levels), plus static settings that hold for all characters.
	/// </summary>
	public class PlayerData
	{
		private const string TAG_NAME 					= "t";
		private const string TAG_SCRATCH_DAMAGE	= "d";
		private const string TAG_RED						= "r";
		private const string TAG_YELLOW					= "y";
		private const string TAG_BLUE						= "b";
		private const string TAG_GREEN					= "g";
		private const string TAG_INIT_STRENGTH	= "s";
		private const string TAG_INIT_SPEED			= "p";
		private const string TAG_INIT_SHIELD		= "h";

		/// <summary>
		/// player stats list.
		/// </summary>
		public System.Collections.Generic.List<PlayerStatsData> stats;

		/// <summary>
		/// player upgraded stats.
		/// </summary>
		private PlayerUpgrades m_upgrades;

		/// <summary>
		/// damage points as percent: one for each color [0.0 - 1.0].
		/// </summary>
		private float[] m_colorDamages;

		/// <summary>
		/// These statics are shared by all characters and stay at 0 until ReadData fills them from
		/// the settings table.
		/// </summary>
		private static float m_health;
		private static float m_hitTime;
		private static float m_warningHealthFactor;
		private static float m_breakSpeedFactor;
		private static float m_badGlitchTime;
		private static float m_dodgeDuration;
		private static float m_perkLossPerHit;
		private static float m_perkHit;
		private static float m_perkDodge;
		private static float m_glitchUnit;
		private static float m_glitchCoolTime;

		/// <summary>
		/// Lookups use the list position as the character id, so the order of the "players" array
		/// decides which entry each id such as Player.ADAM gets.
		/// </summary>
		private static System.Collections.Generic.List<PlayerData> m_players;

		/// <summary>
		/// number of scratch attack damage.
		/// </summary>
		private float m_scratchDamage;

		/// <summary>
		/// player default strength.
		/// </summary>
		private int m_initStrength;

		/// <summary>
		/// player default speed.
		/// </summary>
		private int m_initSpeed;

		/// <summary>
		/// player default shield.
		/// </summary>
		private int m_initShield;

		public static float health { get { return m_health; } }
		public static float hitTime { get { return m_hitTime; } }
		public static float warningHealthFactor { get { return m_warningHealthFactor; } }
		public static float breakSpeedFactor { get { return m_breakSpeedFactor; } }
		public static float badGlitchTime { get { return m_badGlitchTime; } }
		public static float dodgeDuration { get { return m_dodgeDuration; } }
		public static float perkLossPerHit { get { return m_perkLossPerHit; } }
		public static float perkHit { get { return m_perkHit; } }
		public static float perkDodge { get { return m_perkDodge; } }
		public static float glitchUnit { get { return m_glitchUnit; } }
		public static float glitchCoolTime { get { return m_glitchCoolTime; } }

		public float scratchDamage { get { return m_scratchDamage; } }

		public PlayerUpgrades upgrades { get { return m_upgrades; } }

		public int initStrength { get { return m_initStrength; } }
		public int initSpeed { get { return m_initSpeed; } }
		public int initShield { get { return m_initShield; } }

		/// <summary>
		/// Fill the PlayerData from parsing the hashtable data.
		/// </summary>
		public PlayerData(System.Collections.Hashtable data, System.Collections.Hashtable entry)
		{
			// read number categories.
			string statName = Obnotia.Utils.SCommon.GetString(entry, TAG_NAME);
			// A Hashtable indexer returns null for a missing key, so a name that matches no table
			// in data makes categoryArray.Count below throw NullReferenceException.
			System.Collections.ArrayList categoryArray = (System.Collections.ArrayList)data[statName];
			stats = new System.Collections.Generic.List<PlayerStatsData>();
			for (int j = 0; j < categoryArray.Count; j++) {
				stats.Add(new PlayerStatsData((System.Collections.Hashtable)categoryArray[j]));
			}
			// read scratch damage.
			m_scratchDamage = Obnotia.Utils.SCommon.GetFloat(entry, TAG_SCRATCH_DAMAGE);

			// set upgradable state.
			m_upgrades = new PlayerUpgrades(this);

			// The array is sized by Enemy.COLORS, and each color constant must be a valid index in
			// it.
			m_colorDamages = new float[Enemy.COLORS];
			// Each color factor is a percent turned into a fraction: a source value of 50 becomes
			// 0.5.
			m_colorDamages[Enemy.RED] = Obnotia.Utils.SCommon.GetFloat(entry, TAG_RED)/100f;
			m_colorDamages[Enemy.YELLOW] = Obnotia.Utils.SCommon.GetFloat(entry, TAG_YELLOW)/100f;
			m_colorDamages[Enemy.BLUE] = Obnotia.Utils.SCommon.GetFloat(entry, TAG_BLUE)/100f;
			m_colorDamages[Enemy.GREEN] = Obnotia.Utils.SCommon.GetFloat(entry, TAG_GREEN)/100f;

			// get initial stat levels from player settings.
			m_initStrength = Obnotia.Utils.SCommon.GetInt(entry, TAG_INIT_STRENGTH);
			m_initSpeed = Obnotia.Utils.SCommon.GetInt(entry, TAG_INIT_SPEED);
			m_initShield = Obnotia.Utils.SCommon.GetInt(entry, TAG_INIT_SHIELD);
		}

		/// <summary>
		/// statLevel is used as a 0-based index, unlike PlayerUpgrades, which subtracts 1. Passing
		/// a current level of 2 returns stats[2].experience, the row PlayerUpgrades reads for level
		/// 3.
		/// </summary>
		public int GetUpgradeCost(int statLevel)
		{
			return stats[statLevel].experience;
		}

		/// <summary>
		/// Get damage of block color for enemies.
		/// </summary>
		/// <param name="idColor">Block color.</param>
		public float GetEnemyDamage(int idColor)
		{
			// Any id outside the array, including negative ones, falls back to 1f, a factor of
			// 100%.
			if (idColor >= 0 && idColor < m_colorDamages.Length) {
				return m_colorDamages[idColor];
			}
			return 1f;
		}

		/// <summary>
		/// Read array of data about all players.
		/// </summary>
		/// <param name="data">Hashtable containing player stats.</param>
		public static void ReadData(System.Collections.Hashtable data, System.Collections.Hashtable settings)
		{
			// global setting of players.
			m_hitTime = Obnotia.Utils.SCommon.GetFloat(settings, "playerHitTime");
			m_health = Obnotia.Utils.SCommon.GetFloat(settings, "playerHealth");
			m_warningHealthFactor = Obnotia.Utils.SCommon.GetFloat(settings, "warningHealthFactor");
			m_perkHit = Obnotia.Utils.SCommon.GetFloat(settings, "perkDamage");
			m_perkDodge = Obnotia.Utils.SCommon.GetFloat(settings, "perkDodge");
			m_glitchUnit = Obnotia.Utils.SCommon.GetFloat(settings, "glitchUnit");
			m_glitchCoolTime = Obnotia.Utils.SCommon.GetFloat(settings, "glitchCoolTime");
			m_breakSpeedFactor = Obnotia.Utils.SCommon.GetFloat(settings, "breakSpeedFactor");
			m_badGlitchTime = Obnotia.Utils.SCommon.GetFloat(settings, "badGlitchTime");
			m_dodgeDuration = Obnotia.Utils.SCommon.GetFloat(settings, "dodgeDuration");
			m_perkLossPerHit = Obnotia.Utils.SCommon.GetFloat(settings, "hitPerkLoss");

			// Each entry gets the whole data table as well, so its constructor can look up its own
			// stats table by name.
			System.Collections.ArrayList players = (System.Collections.ArrayList)data["players"];
			m_players = new System.Collections.Generic.List<PlayerData>();
			for (int i = 0; i < players.Count; i++) {
				m_players.Add(new PlayerData(data, (System.Collections.Hashtable)players[i]));
			}

			// configure current player.
			string player = Obnotia.Utils.SCommon.GetOptionalString(settings, "player", null);
			// A missing setting gives null, and a null string in a C# switch goes to default, so a
			// missing or unrecognized name selects ADAM.
			switch (player) {
				default:
					GameDemo.idPlayer = Player.ADAM;
				break;
				case "bree":
					GameDemo.idPlayer = Player.BREE;
				break;
				case "chase":
					GameDemo.idPlayer = Player.CHASE;
				break;
				case "leo":
					GameDemo.idPlayer = Player.LEO;
				break;
			}
		}

		/// <summary>
		/// Upgrade actual skill level.
		/// </summary>
		public static void UpgradeSkillToLevel(int idPlayer, int skill, int level)
		{
			// Changes the shared PlayerUpgrades instance in place, so later reads through
			// GetSkills see the new level.
			m_players[idPlayer].upgrades.SetSkillToLevel(skill, level);
		}

		public static PlayerUpgrades GetSkills(int idPlayer)
		{
			// Returns the stored instance, not a copy; setting its fields changes that character's
			// levels for all later callers.
			return m_players[idPlayer].upgrades;
		}

		public static PlayerData GetData(int idPlayer)
		{
			return m_players[idPlayer];
		}
	}
}
