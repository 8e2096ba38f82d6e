/*
 * Turns an enemy's list of parsed records into its fight behaviour and then runs that behaviour
 * each frame. The constructor splits the records into one-off settings (dizzy time, the three
 * break definitions, health, experience, parry break) and into action lists grouped into sets by a
 * minimum-health percentage. FindHealthRange picks the set for the host's current health, and
 * OnChangeActionGroup picks a random list inside it. Update dispatches the next action only after
 * the host reports the previous one done through OnActionComplete. Player dodge and block
 * callbacks count toward a break state, and hits taken during a break lead to a dizzy state.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Obnotia.Utils;

namespace Game 
{
	public class EnemyAction 
	{
		/// <summary>
		/// Keys into each record's Hashtable; every value read through them goes through ToInt, so
		/// it must be stored as a boxed float.
		/// </summary>
		static private string TAG_ID = "i";
		static private string TAG_TIME = "t";
		static private string TAG_HITS = "h";
		static private string TAG_GROUP = "g";
		static private string TAG_MIN_HP = "p";
		static private string TAG_COUNTER = "c";
		static private string TAG_VULNERABLE = "d";
		static private string TAG_DODGE = "w";
		
		private Enemy m_host;
		// Actions -------
		private BreakAction m_breakBlock;
		private DodgeBreakAction m_breakDodge;
		private BreakAction m_miniBreak;
		// ------------
		private BreakAction m_activeBreak = null;
		/// <summary>
		/// Sets in record order; FindHealthRange scans them from the end, so later sets should
		/// carry lower thresholds.
		/// </summary>
		private List<ActionListSet> m_actions;
		private ActionList m_actionList;
		/// <summary>
		/// Index into m_actions; starting at -1 makes the first FindHealthRange always see a change
		/// and pick a list.
		/// </summary>
		private int m_indexHealth;
		/// <summary>
		/// Position of the next action to dispatch within m_actionList.
		/// </summary>
		private int m_indexAction;
		/// <summary>
		/// The previous pick, handed back to SCommon.GetRandomArrayIndex together with the list
		/// count.
		/// </summary>
		private int m_lastSetIndex;
		/// <summary>
		/// Gate for Update: cleared by DispatchAction and set again by OnActionComplete, so only
		/// one action runs at a time.
		/// </summary>
		private bool m_consumeAction = false;
		private int m_counterBlocks = 0;
		private int m_counterDodges = 0;
		private int m_breakParryTime;
		private int m_breakParryDamage;
		private int m_dizzyTime;
		private int m_counterHits = 0;

		public int breakBlockTime { get { return m_breakBlock.time; } }
		public int breakParryTime { get { return m_breakParryTime; } }
		public int breakParryDamage { get { return m_breakParryDamage; } }
		public int breakDodgeTime { get { return m_breakDodge.time; } }
		public int breakDodgeVulnerableTime { get { return m_breakDodge.vulnerableTime; } }
		public bool isMiniBreak { get { return m_activeBreak != null && m_activeBreak == m_miniBreak; } }
		public int hits { get { return m_counterHits; } }

		// ------------------------------------------------------------------------------
		public EnemyAction( Enemy enemy, ArrayList actions )
		{
			m_host = enemy;
			m_actions = new List<ActionListSet>();
			m_actionList = null;
			m_indexHealth = -1;
			m_indexAction = -1;
			m_lastSetIndex = -1;
			
			// A change of the g tag between consecutive action records starts a new list; -1 makes
			// the first action record start one.
			int cGroup = -1;
			ActionListSet set = null;
			
			for (int i = 0; i < actions.Count; i++)
			{
				Hashtable action = (Hashtable)actions[i];
				int id = ToInt(GetTag(action, TAG_ID, 0));

				if (id == EnemyActionParser.ACTION_DIZZY)
					m_dizzyTime = ToInt(GetTag(action, TAG_TIME, id));
				else if (id == EnemyActionParser.ACTION_BREAK_BLOCK)
					m_breakBlock = new BreakAction(
						id, 
						ToInt(GetTag(action, TAG_TIME, id)), 
						ToInt(GetTag(action, TAG_HITS, id)),
						ToInt(GetTag(action, TAG_COUNTER, id)) );
				else if (id == EnemyActionParser.ACTION_BREAK_DODGE)
					m_breakDodge = new DodgeBreakAction(
						id, 
						ToInt(GetTag(action, TAG_TIME, id)),  
						ToInt(GetTag(action, TAG_HITS, id)),
						ToInt(GetTag(action, TAG_COUNTER, id)),
						ToInt(GetTag(action, TAG_VULNERABLE, id)));
				else if (id == EnemyActionParser.ACTION_MINI_BREAK)
					m_miniBreak = new BreakAction(
						id, 
						ToInt(GetTag(action, TAG_TIME, id)), 
						0,
						ToInt(GetTag(action, TAG_COUNTER, id)));
				else if (id == EnemyActionParser.ACTION_HP)
				{
					m_host.initialHealth = ToInt(GetTag(action, TAG_MIN_HP, id));
				}
				// experience
				else if (id == EnemyActionParser.ACTION_EXP)
				{
					m_host.experience = ToInt(GetTag(action, TAG_COUNTER, id));
				}
				// break parry time
				else if (id == EnemyActionParser.ACTION_PARRY_BREAK_TIME)
				{
					m_breakParryTime = ToInt(GetTag(action, TAG_TIME, id));
					m_breakParryDamage = ToInt(GetTag(action, TAG_MIN_HP, id)); // Reutilizando campos que seriam HP, por que são individuais
				}
				else
				{
					int group = ToInt(GetTag(action, TAG_GROUP, id));
				
					if (group != cGroup)
					{
						if (set == null)
						{
							// The first set defaults to 100 percent when the record has no p tag,
							// so it applies at full health.
							int minHealth = ToInt(GetOptionalTag(action, TAG_MIN_HP, id, 100.0f));
							set = new ActionListSet(minHealth);
							m_actions.Add(set);
						}
						else
						{
							// A new group with no p tag inherits the current threshold and becomes
							// another list in the same set; a different p opens a new set.
							// Example: g=0 p=100, g=1 with no p, g=2 p=50 gives one set with two
							// lists, then a second set at 50.
							int minHealth = ToInt(GetOptionalTag(action, TAG_MIN_HP, id, (float)set.minimumHealth));
							if (minHealth != set.minimumHealth)
							{
								set = new ActionListSet(minHealth);
								m_actions.Add(set);
							}
							else
							{
								set.AddList();
							}
						}
						cGroup = group;
					}
				
					Action controllerAction = null ;
					
					// Attack ids become AttackAction; block, stand block and stand dodge keep
					// their t value as a duration; taunt gets time 0; popup keeps its c value.
					if (Action.IsAttackId(id))
						controllerAction = new AttackAction(id);
					else switch(id)
					{
						case EnemyActionParser.ACTION_DIZZY:
						case EnemyActionParser.ACTION_PARRY_BREAK_TIME:
						case EnemyActionParser.ACTION_EXP:
							break;
						case EnemyActionParser.ACTION_BLOCK:
						case EnemyActionParser.ACTION_STAND_BLOCK:
						case EnemyActionParser.ACTION_STAND_DODGE:
							controllerAction = new Action(id, ToInt(GetTag(action, TAG_TIME, id)));
							break;
						case EnemyActionParser.ACTION_TAUNT:
							controllerAction = new Action(id,0);
							break;
						case EnemyActionParser.ACTION_POPUP:
							controllerAction = new PopupAction(ToInt(GetTag(action, TAG_COUNTER, id)));
							break;
					}
					set.AddAction(controllerAction);
				}
			}
			
			// wake up actions
			FindHealthRange();
			// Lets the first Update dispatch an action straight away.
			m_consumeAction = true;
		}

		private object GetTag(Hashtable table, string key, int id) { return table[key]; }
		private object GetOptionalTag(Hashtable table, string key, int id, object defaultValue) { return table.ContainsKey(key) ? table[key] : defaultValue; }
		/// <summary>
		/// Unboxes as float, so a value boxed as int or double would throw; the cast to int
		/// truncates toward zero, e.g. 2.9 becomes 2.
		/// </summary>
		private int ToInt(object val) { return (int)((float)val); }

		// ------------------------------------------------------------------
		public void FindHealthRange()
		{
			int healthRange = 0;
			for (int i = m_actions.Count - 1 ; i >= 0 ; i--)
			{
				// Threshold as a percentage of initial health. Example: initial health 200 with
				// sets at 100 and 50 gives thresholds 200 and 100; at health 80 the scan stops at
				// index 1, at 150 at index 0. If no set matches, index 0 is used.
				float health = m_actions[i].minimumHealth * m_host.initialHealth / 100.0f;
				if (m_host.health <= health)
				{
					healthRange = i;
					break;
				}
			}
			
			// Only a change of range restarts the action list and notifies the host, so damage
			// within one range keeps the current sequence running.
			if (healthRange != m_indexHealth)
			{
				m_indexHealth = healthRange;
				OnChangeActionGroup();
				m_host.OnChangeHealthGroup();
			}
		}
		// ------------------------------------------------------------------
		public void OnHealthChange()
		{
			FindHealthRange();
		}
		// ------------------------------------------------------------------
		public void OnChangeActionGroup()
		{
			m_indexAction = 0;
			// Restarts from the first action of a randomly chosen list in the current set.
			m_lastSetIndex = SCommon.GetRandomArrayIndex( 
				m_actions[m_indexHealth].sets.Count, m_lastSetIndex );
			m_actionList = m_actions[m_indexHealth].sets[m_lastSetIndex];
		}
		// ------------------------------------------------------------------
		public void DispatchAction()
		{
			// The action is read before the index moves on; after the last one a new list is
			// chosen, so with three actions the dispatch at index 2 resets the index to 0.
			Action action = m_actionList.actions[m_indexAction];
			int id = action.id;
			// se for o ultimo da lista
			if (m_indexAction >= m_actionList.actions.Count - 1)
				OnChangeActionGroup();
			else
				m_indexAction++;

			// Blocks further dispatch until the host calls OnActionComplete.
			m_consumeAction = false;

			if (Action.IsAttackId(id))
			{
				m_host.DoAttack((AttackAction)action);
			}
			else switch(id)
			{
				case EnemyActionParser.ACTION_STAND_BLOCK:
					m_host.DoStandBlock(action.time);
					break;
				case EnemyActionParser.ACTION_BLOCK:
					m_host.DoBlock(action.time);
					break;
				case EnemyActionParser.ACTION_STAND_DODGE:
					m_host.DoStandDodge(action.time);
					break;
				case EnemyActionParser.ACTION_TAUNT:
					m_host.DoTaunt();
					break;
				case EnemyActionParser.ACTION_POPUP:
					m_host.DoPopup(((PopupAction)action).popup);
					break;
				case EnemyActionParser.ACTION_DIZZY:
				case EnemyActionParser.ACTION_PARRY_BREAK_TIME:
				case EnemyActionParser.ACTION_EXP:
					break;
			}
		}
		// ------------------------------------------------------------------
		public void OnActionComplete() { m_consumeAction = true; }
		// ------------------------------------------------------------------
		public void OnPlayerDodgeHit( AttackAction attack )
		{
			if (m_activeBreak != null)
				return;
			
			m_counterDodges++;
			
			// Starts a dodge break on every counter-th dodge in a row, e.g. with a counter of 3 on
			// dodges 3, 6 and so on.
			if (m_counterDodges % m_breakDodge.counter == 0)
				OnStartDodgeBreak(attack);
			
			// Checked only when no dodge break began in this call. With a mini counter of 2 and a
			// dodge counter of 3, the second dodge starts a mini break, and later dodges are
			// ignored until that break ends.
			if (m_activeBreak == null && m_miniBreak != null && m_counterDodges % m_miniBreak.counter == 0)
				OnStartMiniBreak(attack);
		}
		// ------------------------------------------------------------------
		public void OnPlayerBlockHit()
		{
			if (m_activeBreak != null)
				return;
				
			// A block ends the dodge streak; the block count itself resets only when it triggers a
			// break.
			m_counterDodges = 0;

			m_counterBlocks++;
			if (m_counterBlocks >= m_breakBlock.counter)
			{
				m_counterBlocks = 0;
				OnStartBlockBreak();
			}
		}
		// ------------------------------------------------------------------
		public void OnPlayerReceiveHit()
		{
			// Being hit also ends the dodge streak; the block count is left alone.
			m_counterDodges = 0;
		}
		// ------------------------------------------------------------------
		public void OnStartDizzyState()
		{
			m_counterHits = 0;
		
			// The host gets the break that led to the dizzy state before it is cleared.
			m_host.OnStartDizzyState( m_dizzyTime, m_activeBreak );
			m_activeBreak = null;
		}
		// ----------------------------------------------------------------
		public void OnEndDizzyState()
		{
			m_host.DoBlock(GameDemo.settings.enemyStandBlockTime);
		}
		// ----------------------------------------------------------------
		private void OnStartBlockBreak()
		{
			m_counterHits = 0;
			m_host.OnStartBlockBreak();
			m_activeBreak = m_breakBlock;
		}
		// ----------------------------------------------------------------
		private void OnStartDodgeBreak( AttackAction attack )
		{
			m_activeBreak = m_breakDodge;
			m_counterHits = 0;
			m_host.OnStartDodgeBreak( attack );
		}
		// ----------------------------------------------------------------
		private void OnStartMiniBreak( AttackAction attack )
		{
			m_activeBreak = m_miniBreak;
			m_counterHits = 0;
			m_host.OnStartDodgeBreak( attack );
		}
		// ------------------------------------------------------------------
		public void OnReceiveHit()
		{
			m_counterHits++;
			// A mini break never leads to dizziness; a block or dodge break does after hits
			// reaches its hits value, counted from when the break began.
			if (m_activeBreak != null && m_activeBreak != m_miniBreak && 
				m_counterHits >= m_activeBreak.hits)
				OnStartDizzyState();
		}
		// ------------------------------------------------------------------
		public void FinishBreak(bool doBlock = true)
		{
			// With doBlock false the break is cleared without making the host block.
			m_activeBreak = null;
			if (doBlock)
				m_host.DoBlock(GameDemo.settings.enemyStandBlockTime);
		}
		// ------------------------------------------------------------------
		public void Update( float dt )
		{
			if (m_consumeAction)
				DispatchAction();
		}
		// ------------------------------------------------------------------
	}

	// The record ids ("i" tag) the parser reads: the Action ids.
	static class EnemyActionParser
	{
		public const int ACTION_DIZZY = Action.DIZZY, ACTION_BREAK_BLOCK = Action.BREAK_BLOCK, ACTION_BREAK_DODGE = Action.BREAK_DODGE, ACTION_MINI_BREAK = Action.MINI_BREAK;
		public const int ACTION_STAND_BLOCK = Action.STAND, ACTION_BLOCK = Action.BLOCK, ACTION_STAND_DODGE = Action.DODGE, ACTION_TAUNT = Action.TAUNT, ACTION_POPUP = Action.POPUP;
		public const int ACTION_HP = Action.HEALTH, ACTION_EXP = Action.EXPERIENCE, ACTION_PARRY_BREAK_TIME = Action.BREAK_PARRY;
	}
}
