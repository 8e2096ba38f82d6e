/*
 * Decodes the game's JSON text and reads a separate settings table into typed records that the
 * rest of the game queries. The GameData constructor is the only entry point. It first reads the
 * scalar settings, then hands the attack and player sections to AttackAction and PlayerData, and
 * then builds enemies per level, dialogs, sounds, achievements, tutorials and bonus objects from
 * their top-level arrays. After construction the records are only read: enemies by level and spot,
 * dialogs by location or name, bonus objects by name, and other arrays by their raw top-level key.
 */
using System.Collections;
using System.Collections.Generic;

using Obnotia.Utils;
using Obnotia.Data;
using Obnotia.Core;

namespace Game
{
	// --------------------------------------------------
	public class EnemyLevelEntry
	{
		/// <summary>
		/// Holds the "a" string of a scene record; the constructor takes the model first and the
		/// action second, the reverse of the field order here.
		/// </summary>
		public string action;
		public string model;
		
		public EnemyLevelEntry( string enemyModel, string enemyAction )
		{
			action = enemyAction;
			model = enemyModel;
		}
	}
	
	// --------------------------------------------------
	public class EnemiesLevelData
	{
		/// <summary>
		/// Keys are zero-based level indices; the list position of an entry is its spot index
		/// within that level.
		/// </summary>
		private Dictionary<int,List<EnemyLevelEntry>> m_scenes;

		// -------------------------------------------------------------------------
		public EnemiesLevelData( ArrayList data )
		{
			m_scenes = new Dictionary<int, List<EnemyLevelEntry>>();
			
			for (int i = 0; i < data.Count; i++)
			{
				// The level numbers in the data start at 1, while the dictionary keys start at 0.
				// Entries keep their file order per level, which is the spot index.
				int level = SCommon.GetInt((Hashtable)data[i], "x") - 1;
			
				// Levels may appear in any order or interleaved, and each list keeps its own
				// relative file order. For example, records with x values 1, 2, 1 give level 0
				// spots 0 and 1, and level 1 spot 0.
				if (!m_scenes.ContainsKey(level))
					m_scenes.Add(level, new List<EnemyLevelEntry>());
					
				// Arguments follow the constructor's order, so "e" becomes the model and "a" the
				// action.
				EnemyLevelEntry e = new EnemyLevelEntry(
						SCommon.GetString((Hashtable)data[i], "e"),
						SCommon.GetString((Hashtable)data[i], "a")
					);
				
				m_scenes[level].Add(e);
			}
		}

		// -------------------------------------------------------------------------
		public EnemyLevelEntry GetEnemy( int indexLevel, int indexSpot )
		{
			// Throws if the level or spot is absent.
			return m_scenes[indexLevel][indexSpot];
		}
	}

	// --------------------------------------------------
	public class MessageData {
		/// <summary>
		/// Set from the "l" suffix key of each message; true only when that value is exactly 1.
		/// </summary>
		public bool toLeft;
		public string character;
		public string message;
		public float time;
		
		public MessageData( bool left, string characterId, string messageId, float messageTime ) {
			toLeft = left;
			character = characterId;
			message = messageId;
			time = messageTime;
		}
		
	}

	// --------------------------------------------------
	public class DialogData {
		// message
		public List<MessageData> messagesData;
		// location
		public int level;
		public int spot;
		public string name;
		
		// ------------------------------------------------------------------
		public DialogData( Hashtable table ) {
			// Level and spot are kept as read, with no shift to zero-based as EnemiesLevelData
			// applies, and GetSpotDialog compares them to its arguments unchanged.
			level = SCommon.GetInt(table, "x");
			spot = SCommon.GetInt(table, "s");
			name = SCommon.GetString(table, "n");
			
			messagesData = new List<MessageData>();
			// A count of zero or less leaves the message list empty.
			int countMessage = SCommon.GetInt(table, "l");
			// Messages use keys with a 1-based suffix, for example "l1", "c1", "m1", "t1" for the
			// first message. The bare "l" key holds the count.
			for (int i = 0 ; i < countMessage ; i++) {
				MessageData msgData = new MessageData(
					SCommon.GetInt(table, "l"+(i+1)) == 1,
					SCommon.GetString(table, "c"+(i+1)),
					SCommon.GetString(table, "m"+(i+1)),
					SCommon.GetFloat(table, "t"+(i+1)) );
					
				messagesData.Add(msgData);
			}
		}
	}
	
	// ----------------------------------------------------------------------
	public class SoundData 
	{
		public string name;
		public float volume;
		public bool isBg;
		public bool loop;
		public string path;

		public SoundData( Hashtable table )
		{
			name = SCommon.GetString(table, "l");
			volume = SCommon.GetFloat(table, "v");
			// Both flags are true only for the exact value 1; any other number reads as false.
			isBg = (SCommon.GetInt (table, "b")==1) ;
			loop = (SCommon.GetInt (table, "o")==1) ;
			// The path has no extension. FileLoader appends one when loading.
			path = "audio/"+name;
		}
	}
	
	// -------------------------------------------------
	public class AchievementData 
	{
		/// <summary>
		/// These are compared with string equality in Compare, so matching is exact and
		/// case-sensitive.
		/// </summary>
		private static string CMP_LESS_EQUAL = "lessequal";
		private static string CMP_GREATER_EQUAL = "greaterequal";
		private static string CMP_EQUAL = "equal";
		public string nameId;
		public string descriptionId;
		public string comparison;
		public int amount;
		public int scope;
		public string strKey;

		public AchievementData( Hashtable table )
		{
			nameId = SCommon.GetString(table, "n");
			descriptionId = SCommon.GetString(table, "d");
			comparison = SCommon.GetString(table, "c");
			amount = SCommon.GetInt(table, "a");
			scope = SCommon.GetInt(table, "s");
			strKey = SCommon.GetString(table, "k");
		}
		
		/// <summary>
		/// Any comparison string other than the three constants logs an error and never unlocks.
		/// </summary>
		public bool Compare(int value) {
			// For example, with amount 10 and "lessequal", a value of 7 returns true and 12
			// returns false; with "equal" only 10 returns true.
			if (this.comparison == CMP_EQUAL)
				return value == this.amount; 
			else if (this.comparison == CMP_LESS_EQUAL)
				return value <= this.amount; 
			else if (this.comparison == CMP_GREATER_EQUAL)
				return value >= this.amount;
			else {
				SApplication.Error("AchievementData::Compare() - Comparation unknown: '"+this.comparison+"'");
				return false;
			}
		}
	}
	
	// --------------------------------------------------
	// struct TutorialData ("tutorials":[{"i":1,"r":1,"f":1,"t":"TUTORIAL_FINGERS_LONG","k":"TUTORIAL_FINGERS_SHORT"}
	public class TutorialData
	{
		public int idTutorial;
		public int repetitions;
		public bool freezeEnemy;
		public string idText;
		public string idKeyText;
		
		public TutorialData( Hashtable table )
		{
			idTutorial = SCommon.GetInt(table, "i");
			repetitions = SCommon.GetInt(table, "r");
			// True only when "f" is exactly 1.
			freezeEnemy = SCommon.GetInt(table, "f") == 1;
			idText = SCommon.GetString(table, "t");
			idKeyText = SCommon.GetString(table, "k");
		}
	}
	
	public class BonusObjectData 
	{
		/// <summary>
		/// strType is stored as read; this class does not check it against these constants.
		/// </summary>
		public static string TYPE_ITEM = "item";
		public static string TYPE_SOLID = "solid";
	
		public string name;
		public string strType;
		public float value;
		public float scale;
		public string skinPath;
		
		/// <summary>
		/// Width and depth are stored raw, with none of the distance-factor scaling GameData
		/// applies to player bonuses.
		/// </summary>
		public float width;
		public float depth;
		
		public string efxHitPath;
		
		public BonusObjectData( Hashtable table )
		{
			name = SCommon.GetString(table, "n");
			strType = SCommon.GetString(table, "t");
			value = SCommon.GetFloat(table, "v");
			scale = SCommon.GetFloat(table, "s");
			skinPath = SCommon.GetString(table, "k");
			width = SCommon.GetFloat(table, "w");
			depth = SCommon.GetFloat(table, "d");
			efxHitPath = SCommon.GetString(table, "e");
		}
	}
	// ------------------------------------------
	// settings
	
	public class GameData
	{
		/// <summary>
		/// Any nonzero "cheats" setting, including a negative one, turns this on.
		/// </summary>
		public bool enableCheats;
		
		// --
		private Hashtable m_data;
		/// <summary>
		/// Each collection below is filled once in the constructor and only read afterwards.
		/// </summary>
		private EnemiesLevelData m_enemies;
		private List<DialogData> m_dialogs;
		private SoundData[] m_sounds;
		private AchievementData[] m_achievements;
		private TutorialData[] m_tutorials;
		
		/// <summary>
		/// Keyed by bonus object name, with one entry per distinct name.
		/// </summary>
		private Dictionary<string,BonusObjectData> m_bonusObjects;
		
		// ----------
		private float m_tutorialHealthFactor;
		private float m_backgroundRegeneration;
		private float m_backgroundMaxRegeneration;
		private int m_countHitsEnemyGreat;
		private int m_countHitsEnemyAmazing;
		// --------------
		private float m_bonusFactorDistance;
		private float m_bonusPlayerSpeed;
		private float m_bonusPlayerSlideSpeed;
		private float m_bonusPlayerVisibility;
		
		private int m_secretCodeMaxChars;
		
		private bool m_wsEnabled;
		private string m_wsMessageFormat;
		private string m_wsUrl;
		private string m_wsGameName;
		
		private bool m_enterCodeEnabled;
		
		private int m_blockBreakTutorial;
		private int m_dodgeBreakTutorial;
		private int m_enemyStandBlockTime;
		private int m_enemyDodgeTime;
		private int m_chaseRegeneration;
		private float m_cheatUnlimitPerkSpeed;

		public float tutorialHealthFactor { get { return m_tutorialHealthFactor; } }
		public int blockBreakTutorial { get { return m_blockBreakTutorial; } }
		public int dodgeBreakTutorial { get { return m_dodgeBreakTutorial; } }
		public int enemyStandBlockTime { get { return m_enemyStandBlockTime; } }
		public int enemyDodgeTime { get { return m_enemyDodgeTime; } }
		public int chaseRegeneration { get { return m_chaseRegeneration; } }
		public float cheatUnlimitPerkSpeed { get { return m_cheatUnlimitPerkSpeed; } }
		
		public AchievementData[] achievementsData { get { return m_achievements; } }
		public TutorialData[] tutorialsData { get { return m_tutorials; } }
		public SoundData[] soundsData { get { return m_sounds; } }
		
		public float backgroundRegeneration { get { return m_backgroundRegeneration; } }
		public float backgroundMaxRegeneration { get { return m_backgroundMaxRegeneration; } }
		public int countHitsEnemyGreat { get { return m_countHitsEnemyGreat; } }
		public int countHitsEnemyAmazing { get { return m_countHitsEnemyAmazing; } }
		
		public float bonusFactorDistance { get { return m_bonusFactorDistance; } }
		public float bonusPlayerSpeed { get { return m_bonusPlayerSpeed; } }
		public float bonusPlayerSlideSpeed { get { return m_bonusPlayerSlideSpeed; } }
		public float bonusPlayerVisibility { get { return m_bonusPlayerVisibility; } }
		
		public int secretCodeMaxChars { get { return m_secretCodeMaxChars; } }
		
		public bool wsEnabled { get { return m_wsEnabled; } }
		public string wsMessageFormat { get { return m_wsMessageFormat; } }
		public string wsUrl { get { return m_wsUrl; } }
		public string wsGameName { get { return m_wsGameName; } }
		public bool enterCodeEnabled { get { return m_enterCodeEnabled; } }

		/// <summary>
		/// The JSON text supplies the game records, while scalar tuning values come only from the
		/// settings table.
		/// </summary>
		public GameData(string stringData, Hashtable settings)
		{
			// The top-level JSON value must be an object, since it is cast to Hashtable and later
			// indexed by section name.
			m_data = (Hashtable)MiniJSON.JsonDecode(stringData);
			enableCheats = (SCommon.GetInt(settings, "cheats")==0) ? false : true;
			m_tutorialHealthFactor = SCommon.GetFloat(settings, "tutorialHealthFactor");
			m_backgroundRegeneration = SCommon.GetFloat(settings, "backgroundRegen");
			m_backgroundMaxRegeneration = SCommon.GetFloat(settings, "maxRegeneration");
			m_countHitsEnemyGreat = SCommon.GetInt(settings, "greatHitsEnemy");
			m_countHitsEnemyAmazing = SCommon.GetInt(settings, "amazingHitsEnemy");
			m_bonusFactorDistance = SCommon.GetFloat(settings, "bonusFactorDistance");
			// Speeds are scaled by the distance factor and by 0.001. A setting of 500 with a
			// factor of 2 gives 1.0. Visibility gets the factor only.
			m_bonusPlayerSpeed = SCommon.GetFloat(settings, "bonusPlayerSpeed") * m_bonusFactorDistance * 0.001f;
			m_bonusPlayerSlideSpeed = SCommon.GetFloat(settings, "bonusPlayerSlideSpeed") * m_bonusFactorDistance * 0.001f;
			// With a visibility of 3 and a factor of 2 the result is 6, with no 0.001 scaling.
			m_bonusPlayerVisibility = SCommon.GetFloat(settings, "bonusPlayerVisibility") * m_bonusFactorDistance;
			m_secretCodeMaxChars = SCommon.GetInt(settings, "secretCodeMaxChars");
			// The feature flags here follow the same rule as cheats: zero is off, any other value
			// is on.
			m_wsEnabled = (SCommon.GetInt(settings, "wsEnabled")==0) ? false : true;
			m_wsMessageFormat = SCommon.GetString(settings, "wsMessageFormat");
			m_wsUrl = SCommon.GetString(settings, "wsUrl");
			m_wsGameName = SCommon.GetString(settings, "wsGameName");
			m_enterCodeEnabled = (SCommon.GetInt(settings, "enterCodeEnabled") == 0) ? false : true;
			m_blockBreakTutorial = SCommon.GetInt(settings,"blockBreakTutorial");
			m_dodgeBreakTutorial = SCommon.GetInt(settings,"dodgeBreakTutorial");
			m_enemyStandBlockTime = SCommon.GetInt(settings,"enemyStandBlockTime");
			m_enemyDodgeTime = SCommon.GetInt(settings,"enemyDodgeTime");
			m_chaseRegeneration = SCommon.GetInt(settings, "chaseRegeneration");
			// A setting of 250 becomes 0.25.
			m_cheatUnlimitPerkSpeed = SCommon.GetFloat(settings, "cheatUnlimitPerkSpeed") * 0.001f;
			
			// Attack data is read before any enemy is built, since enemy action lists create
			// attack actions by id.
			AttackAction.ReadData((ArrayList)m_data["actions"]);
			// Receives both the decoded data and the settings table, so player values may come
			// from either.
			PlayerData.ReadData(m_data,settings);
			
			// Requires a "scenes" array; a missing key gives null, and the constructor throws on
			// its Count.
			m_enemies = new EnemiesLevelData((ArrayList)m_data["scenes"]); 
			// ----
			m_dialogs = new List<DialogData>();
			// A missing section yields null from the Hashtable indexer, and the Count call then
			// throws NullReferenceException; the same holds for each array read below.
			ArrayList dialogs = (ArrayList)m_data["dialogs"];
			for (int i = 0 ; i < dialogs.Count ; i++) {
				m_dialogs.Add(new DialogData((Hashtable)dialogs[i]));
			}
			// ----
			ArrayList sounds = (ArrayList)m_data["sounds"];
			m_sounds = new SoundData[sounds.Count];
			for (int i = 0 ; i < sounds.Count ; i++) {
				m_sounds[i] = new SoundData((Hashtable)sounds[i]);
			}
			
			ArrayList achievements = (ArrayList)m_data["achievements"];
			m_achievements = new AchievementData[achievements.Count];
			// The reverse loops fill the arrays by index, so the order matches the JSON.
			for (int i = achievements.Count-1 ; i >= 0 ; i--) {
				m_achievements[i] = new AchievementData((Hashtable)achievements[i]);
			}
			
			ArrayList tutorialsData = (ArrayList)m_data["tutorials"];
			m_tutorials = new TutorialData[tutorialsData.Count];
			for (int i = tutorialsData.Count-1 ; i >= 0  ; --i) {
				m_tutorials[i] = new TutorialData((Hashtable)tutorialsData[i]);
			}
			
			// The bonus objects array is read from the key "B_objects".
			ArrayList bonusObjectsData = (ArrayList)m_data["B_objects"];
			m_bonusObjects = new Dictionary<string, BonusObjectData>();
			BonusObjectData bData = null;
			// Unlike the other arrays, order is not kept here, since the entries go into a
			// dictionary.
			for (int i = bonusObjectsData.Count-1 ; i >= 0 ; i--) {
				bData = new BonusObjectData((Hashtable)bonusObjectsData[i]);
				// When names are duplicated, the earlier entry in the list wins, because the loop
				// runs backwards and overwrites.
				m_bonusObjects[bData.name] = bData;
			}
			
		}

		// ---------------------------------------------------------------------------
		// get enemy action list data from json
		public ArrayList GetEnemyActionData( string actionName )
		{
			// Enemy action lists are stored as top-level arrays named by the action string; an
			// absent name returns null, and a value that is not an array throws
			// InvalidCastException.
			return (ArrayList)m_data[actionName];
		}
		
		// get level bonus
		public ArrayList GetLevelBonusData( string idLevel ) {
			// Uses the same top-level lookup as GetEnemyActionData, so a level id and an action
			// name must not share a key.
			return (ArrayList)m_data[idLevel];
		}
		
		public BonusObjectData GetBonusObjectData( string name ) {
			// Unknown names return null instead of throwing.
			if (m_bonusObjects.ContainsKey(name))
				return m_bonusObjects[name];
			else
				return null;
		}
		
		// ---------------------------------------------------------------------------
		// get enemy action data from json
		public EnemyLevelEntry GetEnemy( int indexLevel, int indexSpot )
		{
			// Expects the zero-based level index used by EnemiesLevelData, not the 1-based number
			// from the data.
			return m_enemies.GetEnemy(indexLevel, indexSpot);
		}
		
		public DialogData[] GetSpotDialog(int level, int spot) {
			List<DialogData> temp = new List<DialogData>();
			// Returns null, not an empty array, when no dialog matches the level and spot.
			for (int i = 0, H = m_dialogs.Count; i < H; ++i) {
				// Both level and spot must match; a dialog that matches only one is skipped.
				if (level == m_dialogs[i].level && spot == m_dialogs[i].spot) {
					temp.Add(m_dialogs[i]);
				}
			}
			if (temp.Count > 0) {
				// The copy keeps the order of m_dialogs, which is the JSON order, so several
				// dialogs at one spot come back as listed.
				DialogData[] d = new DialogData[temp.Count];
				for (int i = 0 ; i < temp.Count ; ++i) {
					d[i] = temp[i];
				}
				return d;
			}
			return null;
		}
		
		public DialogData GetDialogByName(string name) {
			// Searches from the end, so with duplicate names the last dialog listed is returned.
			for (int i = m_dialogs.Count-1 ; i >= 0 ; i--)
				if (m_dialogs[i].name  == name)
					return m_dialogs[i];
			return null ;
		}
	}
}
