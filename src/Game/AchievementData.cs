/*
 * Defines combat actions: a base Action pairs an id with a time, and its subclasses add fields for
 * popups, breaks, dodge breaks and attacks. AttackAction gets its tuning from static tables, keyed
 * by attack id, that ReadData builds from a list of hashtables. Each AttackAction constructor
 * copies the values for its id out of those tables, so ReadData has to run before any attack is
 * built. ActionList and ActionListSet group actions into ordered lists, and the set always appends
 * to its newest list. SoundLinked pairs an audio clip with playback settings copied from a
 * SoundData.
 */
using System;
using UnityEngine;
using Obnotia.Core;

namespace Game
{
	/// <summary>
	/// An action id with a duration. The ids are numbered 1 to 33, and the attack ranges below
	/// depend on this ordering.
	/// </summary>
	public class Action
	{
		public const int DIZZY = 1;
		public const int BREAK_BLOCK = 2;
		public const int BREAK_DODGE = 3;
		public const int STAND = 4;
		public const int BLOCK = 5;
		public const int HEALTH = 6;
		/// <summary>
		/// Attack ids come in five blocks of four: light left 7 to 10, heavy left 11 to 14, light
		/// right 15 to 18, heavy right 19 to 22 and heavy center 23 to 26. The side, heavy and
		/// range checks in AttackAction use these exact bounds, so adding an id inside a block
		/// changes what those checks include.
		/// </summary>
		public const int ATTACK_LIGHT_LEFT_1 = 7;
		public const int ATTACK_LIGHT_LEFT_2 = 8;
		public const int ATTACK_LIGHT_LEFT_3 = 9;
		public const int ATTACK_LIGHT_LEFT_4 = 10;
		public const int ATTACK_HEAVY_LEFT_1 = 11;
		public const int ATTACK_HEAVY_LEFT_2 = 12;
		public const int ATTACK_HEAVY_LEFT_3 = 13;
		public const int ATTACK_HEAVY_LEFT_4 = 14;
		public const int ATTACK_LIGHT_RIGHT_1 = 15;
		public const int ATTACK_LIGHT_RIGHT_2 = 16;
		public const int ATTACK_LIGHT_RIGHT_3 = 17;
		public const int ATTACK_LIGHT_RIGHT_4 = 18;
		public const int ATTACK_HEAVY_RIGHT_1 = 19;
		public const int ATTACK_HEAVY_RIGHT_2 = 20;
		public const int ATTACK_HEAVY_RIGHT_3 = 21;
		public const int ATTACK_HEAVY_RIGHT_4 = 22;
		public const int ATTACK_HEAVY_CENTER_1 = 23;
		public const int ATTACK_HEAVY_CENTER_2 = 24;
		public const int ATTACK_HEAVY_CENTER_3 = 25;
		public const int ATTACK_HEAVY_CENTER_4 = 26;
		public const int ATTACK_SPECIAL = 27;
		public const int TAUNT = 28;
		public const int DODGE = 29;
		public const int EXPERIENCE = 30;
		public const int BREAK_PARRY = 31;
		public const int POPUP = 32;
		public const int MINI_BREAK = 33;

		/// <summary>
		/// Both fields are protected and exposed only through read-only properties, so only the
		/// constructor or a subclass can change them.
		/// </summary>
		protected int m_time;
		protected int m_id;

		public int time
		{
			get { return m_time; }
		}

		public int id
		{
			get { return m_id; }
		}

		/// <summary>
		/// Neither value is checked, so any id, including ones with no name, and any time can be
		/// stored.
		/// </summary>
		public Action (int actionId, int actionTime)
		{
			m_id = actionId;
			m_time = actionTime;
		}

		/// <summary>
		/// Light, heavy and center attacks from 7 to 26, plus the special at 27.
		/// </summary>
		public static bool IsAttackId (int idAction)
		{
			// Any id outside this set, including 0, negatives and ids above 27, returns false.
			// ReadData uses this to decide which list entries it reads.
			return (idAction == Action.ATTACK_LIGHT_LEFT_1
				|| idAction == Action.ATTACK_LIGHT_LEFT_2
				|| idAction == Action.ATTACK_LIGHT_LEFT_3
				|| idAction == Action.ATTACK_LIGHT_LEFT_4
				|| idAction == Action.ATTACK_LIGHT_RIGHT_1
				|| idAction == Action.ATTACK_LIGHT_RIGHT_2
				|| idAction == Action.ATTACK_LIGHT_RIGHT_3
				|| idAction == Action.ATTACK_LIGHT_RIGHT_4
				|| idAction == Action.ATTACK_HEAVY_LEFT_1
				|| idAction == Action.ATTACK_HEAVY_LEFT_2
				|| idAction == Action.ATTACK_HEAVY_LEFT_3
				|| idAction == Action.ATTACK_HEAVY_LEFT_4
				|| idAction == Action.ATTACK_HEAVY_RIGHT_1
				|| idAction == Action.ATTACK_HEAVY_RIGHT_2
				|| idAction == Action.ATTACK_HEAVY_RIGHT_3
				|| idAction == Action.ATTACK_HEAVY_RIGHT_4
				|| idAction == Action.ATTACK_HEAVY_CENTER_1
				|| idAction == Action.ATTACK_HEAVY_CENTER_2
				|| idAction == Action.ATTACK_HEAVY_CENTER_3
				|| idAction == Action.ATTACK_HEAVY_CENTER_4
				|| idAction == Action.ATTACK_SPECIAL);
		}

		public static string GetName (int id)
		{
			// The case order does not follow the id order, but a switch matches by value, so the
			// order has no effect on the result.
			switch (id)
			{
			case DIZZY:
				return "DIZZY";
			case BREAK_BLOCK:
				return "BREAK_BLOCK";
			case BREAK_DODGE:
				return "BREAK_DODGE";
			case STAND:
				return "STAND";
			case BLOCK:
				return "BLOCK";
			case HEALTH:
				return "HEALTH";
			case ATTACK_HEAVY_LEFT_1:
				return "ATTACK_HEAVY_LEFT_1";
			case ATTACK_HEAVY_LEFT_2:
				return "ATTACK_HEAVY_LEFT_2";
			case ATTACK_HEAVY_LEFT_3:
				return "ATTACK_HEAVY_LEFT_3";
			case ATTACK_HEAVY_LEFT_4:
				return "ATTACK_HEAVY_LEFT_4";
			case ATTACK_LIGHT_LEFT_1:
				return "ATTACK_LIGHT_LEFT_1";
			case ATTACK_LIGHT_LEFT_2:
				return "ATTACK_LIGHT_LEFT_2";
			case ATTACK_LIGHT_LEFT_3:
				return "ATTACK_LIGHT_LEFT_3";
			case ATTACK_LIGHT_LEFT_4:
				return "ATTACK_LIGHT_LEFT_4";
			case ATTACK_HEAVY_RIGHT_1:
				return "ATTACK_HEAVY_RIGHT_1";
			case ATTACK_HEAVY_RIGHT_2:
				return "ATTACK_HEAVY_RIGHT_2";
			case ATTACK_HEAVY_RIGHT_3:
				return "ATTACK_HEAVY_RIGHT_3";
			case ATTACK_HEAVY_RIGHT_4:
				return "ATTACK_HEAVY_RIGHT_4";
			case ATTACK_LIGHT_RIGHT_1:
				return "ATTACK_LIGHT_RIGHT_1";
			case ATTACK_LIGHT_RIGHT_2:
				return "ATTACK_LIGHT_RIGHT_2";
			case ATTACK_LIGHT_RIGHT_3:
				return "ATTACK_LIGHT_RIGHT_3";
			case ATTACK_LIGHT_RIGHT_4:
				return "ATTACK_LIGHT_RIGHT_4";
			case ATTACK_HEAVY_CENTER_1:
				return "ATTACK_HEAVY_CENTER_1";
			case ATTACK_HEAVY_CENTER_2:
				return "ATTACK_HEAVY_CENTER_2";
			case ATTACK_HEAVY_CENTER_3:
				return "ATTACK_HEAVY_CENTER_3";
			case ATTACK_HEAVY_CENTER_4:
				return "ATTACK_HEAVY_CENTER_4";
			case ATTACK_SPECIAL:
				return "ATTACK_SPECIAL";
			case TAUNT:
				return "TAUNT";
			case DODGE:
				return "DODGE";
			case EXPERIENCE:
				return "EXPERIENCE";
			case BREAK_PARRY:
				return "BREAK_PARRY";
			case POPUP:
				return "POPUP";
			case MINI_BREAK:
				return "MINI_BREAK";
			}
			// Ids with no case return an empty name.
			return "";
		}

		/// <summary>
		/// Subclasses inherit this, so a PopupAction prints POPUP whatever its popup field holds.
		/// </summary>
		public override string ToString ()
		{
			return GetName(m_id);
		}
	}

	/// <summary>
	/// Always built with the POPUP id and a time of 0. The popup field carries the caller's popup
	/// id unchecked.
	/// </summary>
	public class PopupAction : Action
	{
		public int popup;

		public PopupAction(int popupId) : base(Action.POPUP, 0)
		{
			popup = popupId;
		}
	}

	/// <summary>
	/// The id is passed in by the caller, so this class accepts any action id, not only the break
	/// ids. Hits and counter are stored as given.
	/// </summary>
	public class BreakAction : Action
	{
		public int hits;
		public int counter;

		public BreakAction (int actionId, int actionTime, int actionHits, int actionCounter)
			: base (actionId, actionTime)
		{
			hits = actionHits;
			counter = actionCounter;
		}
	}

	/// <summary>
	/// Like its base, this accepts any action id, and it adds a vulnerable time that is stored
	/// unchecked.
	/// </summary>
	public class DodgeBreakAction : BreakAction
	{
		public int vulnerableTime;

		public DodgeBreakAction (int actionId, int actionTime, int actionHits, int actionCounter, int actionVulnerableTime)
			: base (actionId, actionTime, actionHits, actionCounter)
		{
			vulnerableTime = actionVulnerableTime;
		}
	}

	public class AttackAction : Action
	{
		private float m_damage;
		private float m_damageCover;
		private float m_parryStartFactor;
		private float m_parryEndFactor;
		private float m_hitCenterFactor;
		private float m_hitSideFactor;
		private float m_dodgeFactor;
		private float m_startAttackFactor;
		private float m_endAttackFactor;
		private bool m_isRange;
		private bool m_isHeavy;

		/// <summary>
		/// Each of these keys is looked up in every attack hashtable given to ReadData. A string
		/// key must match exactly, including case, or the lookup returns null.
		/// </summary>
		private const string TAG_PARRY_START = "p";
		private const string TAG_PARRY_END = "e";
		private const string TAG_DAMAGE = "d";
		private const string TAG_DAMAGE_COVER = "c";
		private const string TAG_HIT_CENTER = "h";
		private const string TAG_HIT_SIDE = "s";
		private const string TAG_DODGE = "g";
		private const string TAG_START_ATTACK = "i";
		private const string TAG_END_ATTACK = "n";

		/// <summary>
		/// Set to false by the constructor and never written again in this class. Because it is
		/// public, other code can change it.
		/// </summary>
		public bool checkParry;
		/// <summary>
		/// These tables are static and shared by all instances. ReadData replaces each one with a
		/// new dictionary, so instances built earlier keep the float values they already copied.
		/// </summary>
		private static System.Collections.Generic.Dictionary<int, float> m_damageTable;
		private static System.Collections.Generic.Dictionary<int, float> m_damageCoverTable;
		private static System.Collections.Generic.Dictionary<int, float> m_parryStartTable;
		private static System.Collections.Generic.Dictionary<int, float> m_parryEndTable;
		private static System.Collections.Generic.Dictionary<int, float> m_hitSideTable;
		private static System.Collections.Generic.Dictionary<int, float> m_hitCenterTable;
		private static System.Collections.Generic.Dictionary<int, float> m_dodgeTable;
		private static System.Collections.Generic.Dictionary<int, float> m_startAttackTable;
		private static System.Collections.Generic.Dictionary<int, float> m_endAttackTable;

		#region PUBLIC PROPERTIES

		public float damage
		{
			get { return m_damage; }
		}

		public float damageCover
		{
			get { return m_damageCover; }
		}

		public float parryStartFactor
		{
			get { return m_parryStartFactor; }
		}

		public float parryEndFactor
		{
			get { return m_parryEndFactor; }
		}

		public float startAttackFactor
		{
			get { return m_startAttackFactor; }
		}

		public float endAttackFactor
		{
			get { return m_endAttackFactor; }
		}

		public float hitCenterFactor
		{
			get { return m_hitCenterFactor; }
		}

		public float hitSideFactor
		{
			get { return m_hitSideFactor; }
		}

		public float dodgeFactor
		{
			get { return m_dodgeFactor; }
		}

		/// <summary>
		/// This relies on light left 7 to 10 and heavy left 11 to 14 being contiguous.
		/// </summary>
		public bool isLeftSide
		{
			get { return (id >= ATTACK_LIGHT_LEFT_1 && id <= ATTACK_HEAVY_LEFT_4); }
		}

		/// <summary>
		/// This relies on the right-side ids 15 to 22 being contiguous.
		/// </summary>
		public bool isRightSide
		{
			get { return (id >= ATTACK_LIGHT_RIGHT_1 && id <= ATTACK_HEAVY_RIGHT_4); }
		}

		public bool isCentral
		{
			// Covers only ids 23 to 26. The special at 27 is neither left, right nor central.
			get { return (id >= ATTACK_HEAVY_CENTER_1 && id <= ATTACK_HEAVY_CENTER_4); }
		}

		public bool isRange
		{
			get { return m_isRange; }
		}

		public bool isHeavy
		{
			get { return m_isHeavy; }
		}

		/// <summary>
		/// Only heavy ranged attacks qualify: the heavy left 4, right 4 and center 4. The special
		/// is ranged but not heavy.
		/// </summary>
		public bool isInvulnerable
		{
			get { return m_isHeavy && m_isRange; }
		}

		public bool isFootAttack
		{
			// Only the second light attack on each side counts: ids 8 and 16.
			get { return (id == ATTACK_LIGHT_RIGHT_2 || id == ATTACK_LIGHT_LEFT_2); }
		}

		#endregion PUBLIC PROPERTIES

		/// <summary>
		/// ReadData must run first. A non-attack id is not a key in the tables, so the lookup
		/// throws.
		/// </summary>
		public AttackAction(int actionId)
			: base(actionId, 0)
		{
			m_damage = m_damageTable[actionId];
			m_damageCover = m_damageCoverTable[actionId];
			m_parryStartFactor = m_parryStartTable[actionId];
			m_parryEndFactor = m_parryEndTable[actionId];
			m_hitCenterFactor = m_hitCenterTable[actionId];
			m_hitSideFactor = m_hitSideTable[actionId];
			m_dodgeFactor = m_dodgeTable[actionId];
			m_startAttackFactor = m_startAttackTable[actionId];
			m_endAttackFactor = m_endAttackTable[actionId];
			// The last id of each block, plus the special, counts as ranged: ids 10, 14, 18, 22,
			// 26 and 27.
			m_isRange = (id == Action.ATTACK_LIGHT_LEFT_4
				|| id == Action.ATTACK_LIGHT_RIGHT_4
				|| id == Action.ATTACK_HEAVY_LEFT_4
				|| id == Action.ATTACK_HEAVY_RIGHT_4
				|| id == Action.ATTACK_HEAVY_CENTER_4
				|| id == Action.ATTACK_SPECIAL);
			// The light ids 7 to 10 and 15 to 18 and the special at 27 are not heavy. For example,
			// id 21 falls in 19 to 22, so it is heavy.
			m_isHeavy = ((id >= ATTACK_HEAVY_LEFT_1 && id <= ATTACK_HEAVY_LEFT_4)
				|| (id >= ATTACK_HEAVY_RIGHT_1 && id <= ATTACK_HEAVY_RIGHT_4)
				|| (id >= ATTACK_HEAVY_CENTER_1 && id <= ATTACK_HEAVY_CENTER_4));
			checkParry = false;
		}

		/// <summary>
		/// Entry i-1 of the list holds the tuning for action id i, so list order must follow action
		/// ids. Non-attack entries are skipped. Each attack entry must hold boxed floats under
		/// every tag, or the cast throws. Calling this again replaces all tables.
		/// </summary>
		public static void ReadData(System.Collections.ArrayList actions)
		{
			AttackAction.m_damageTable = new System.Collections.Generic.Dictionary<int,float>();
			AttackAction.m_damageCoverTable = new System.Collections.Generic.Dictionary<int,float>();
			AttackAction.m_parryStartTable = new System.Collections.Generic.Dictionary<int,float>();
			AttackAction.m_parryEndTable = new System.Collections.Generic.Dictionary<int,float>();
			AttackAction.m_hitSideTable = new System.Collections.Generic.Dictionary<int,float>();
			AttackAction.m_hitCenterTable = new System.Collections.Generic.Dictionary<int,float>();
			AttackAction.m_dodgeTable = new System.Collections.Generic.Dictionary<int,float>();
			AttackAction.m_startAttackTable = new System.Collections.Generic.Dictionary<int,float>();
			AttackAction.m_endAttackTable = new System.Collections.Generic.Dictionary<int,float>();
			// Runs over ids 1 to Count. With a list shorter than 27, the higher attack ids get no
			// table entry, and building an AttackAction for one of them throws. Entries past 27
			// are never attack ids, so they are skipped.
			for (int i=1; i<=actions.Count; ++i)
			{
				if (Action.IsAttackId(i))
				{
					// Entries at non-attack positions are never cast, so they may hold any value,
					// including null.
					System.Collections.Hashtable actionData = (System.Collections.Hashtable)actions[i-1];
					// Add cannot meet a duplicate key here, because the tables were just created
					// and each i is visited once.
					m_damageTable.Add(i, (float)actionData[TAG_DAMAGE]);
					m_damageCoverTable.Add(i, (float)actionData[TAG_DAMAGE_COVER]);
					m_parryStartTable.Add(i, (float)actionData[TAG_PARRY_START]);
					m_parryEndTable.Add(i, (float)actionData[TAG_PARRY_END]);
					m_hitCenterTable.Add(i, (float)actionData[TAG_HIT_CENTER]);
					m_hitSideTable.Add(i, (float)actionData[TAG_HIT_SIDE]);
					m_dodgeTable.Add(i, (float)actionData[TAG_DODGE]);
					m_startAttackTable.Add(i, (float)actionData[TAG_START_ATTACK]);
					m_endAttackTable.Add(i, (float)actionData[TAG_END_ATTACK]);
				}
			}
		}
	}

	/// <summary>
	/// The list is public, so callers can also change it directly without going through AddAction.
	/// </summary>
	internal class ActionList
	{
		public System.Collections.Generic.List<Action> actions;

		public ActionList()
		{
			actions = new System.Collections.Generic.List<Action>();
		}

		public void AddAction(Action action)
		{
			actions.Add(action);
		}
	}

	internal class ActionListSet
	{
		public int minimumHealth;
		/// <summary>
		/// Lists stay in the order AddList created them, the first being the one made by the
		/// constructor.
		/// </summary>
		public System.Collections.Generic.List<ActionList> sets;
		/// <summary>
		/// The list that AddAction appends to, always the one most recently added.
		/// </summary>
		ActionList m_lastList;

		public ActionListSet(int setMinimumHealth)
		{
			sets = new System.Collections.Generic.List<ActionList>();
			minimumHealth = setMinimumHealth;
			// A set always starts with one empty list, so AddAction works right away.
			AddList();
		}

		/// <summary>
		/// Only clears the reference. The lists held in sets are left as they are.
		/// </summary>
		~ActionListSet ()
		{
			m_lastList = null;
		}

		public void AddList()
		{
			m_lastList = new ActionList();
			sets.Add(m_lastList);
		}

		/// <summary>
		/// Appends only to the newest list. Call AddList to start a new group, because earlier
		/// lists cannot be reached through this method.
		/// </summary>
		public void AddAction(Action action)
		{
			m_lastList.AddAction(action);
		}
	}

	/// <summary>
	/// Holds a loaded clip together with the playback settings copied from its sound data.
	/// </summary>
	internal class SoundLinked
	{
		public AudioClip audioClip;
		public float volume;
		public bool loop;
		public bool isBg;
		public string path;

		/// <summary>
		/// Each setting is read once here, so later changes to sndData are not seen by this object.
		/// </summary>
		public SoundLinked(AudioClip clip, SoundData sndData)
		{
			audioClip = clip;
			volume = sndData.volume;
			isBg = sndData.isBg;
			loop = sndData.loop;
			path = sndData.path;
		}
	}
}
