/*
 * Single shared store of persistent progress: global registers, per-level registers (only a
 * score), per-level collectible counters, per-character skill upgrade levels and tutorial flags.
 * Create builds the one instance; its constructor fills defaults and LoadData then overwrites them
 * from SStorage, or clears storage if the saved DATA_VERSION differs. Public methods take 1-based
 * levels and store them at index level-1. Setters update memory and write the value to SStorage
 * under a key built from a prefix and indices. Collectible counters change only in memory; none of
 * these methods writes them to SStorage.
 */
namespace Game
{
	using System;
	using Obnotia;
	using Obnotia.Core;
	using Obnotia.Modules;
	using System.Collections.Generic;

	public class Stats
	{
#region STRINGS
		/// <summary>
		/// Indices into m_globalRegisters; each must stay below TOTAL_REGISTERS.
		/// </summary>
		public const int REG_MAX_LEVEL_REACHED=0;
		public const int REG_MAX_LEVEL_PLAYED=1;
		public const int REG_END_GAME=2;
		public const int REG_UPGRADE_POINTS=3;
		public const int REG_TUTORIAL=4;
//--------------------------------------------------------------------------
		public const int TOTAL_REGISTERS=5;
//--------------------------------------------------------------------------
		// register global level
		public const int REGLEVEL_SCORE=0;
		public const int TOTAL_REGISTERLEVEL=1;
//--------------------------------------------------------------------------
		public const string COLLECT_ITEMS="0";
		public const string COLLECT_SCROLLS="1";

		/// <summary>
		/// Saved under STRKEY_STATS; any other saved value makes LoadData erase all stored
		/// progress.
		/// </summary>
		public const int DATA_VERSION=4;

		/// <summary>
		/// Keys get indices appended, e.g. "Stats_levelRegisters_2_0" for the score of level 3,
		/// "Stats_upgrade_1_3" for type 1 skill 3, "Stats_tutorial_5" for tutorial id 5.
		/// </summary>
		const string STRKEY_STATS="Stats_data";
		const string STRKEY_REGISTERS="Stats_globalRegisters";
		const string STRKEY_LEVELREGISTERS="Stats_levelRegisters";
		const string STRKEY_UPGRADES="Stats_upgrade";
		const string STRKEY_TUTORIALS="Stats_tutorial";

#endregion
//--------------------------------------------------------------------------
		// attributes
		// global register
		protected	CollectorStats[]	m_collectibleLevels;
		protected	int[]				m_globalRegisters;
		/// <summary>
		/// Indexed [level-1, register].
		/// </summary>
		protected	int[,]				m_levelRegisters;
		protected	int					m_numLevels;
		/// <summary>
		/// One array of Player.SKILLS levels per player type.
		/// </summary>
		protected	List<int[]>			m_upgrades;
		/// <summary>
		/// 1 once a tutorial is saved, else 0; tutorial id n sits at index n-1.
		/// </summary>
		protected	int[]				m_tutorials;
		private		static				Stats m_instance;
//--------------------------------------------------------------------------
		public static Stats instance
		{
			get{return m_instance;}
		}
//--------------------------------------------------------------------------
		private Stats(int numLevels)
		{
			m_numLevels=numLevels;

			m_collectibleLevels=new CollectorStats[m_numLevels];
			m_globalRegisters=new int[TOTAL_REGISTERS];
			m_levelRegisters=new int[m_numLevels,TOTAL_REGISTERLEVEL];
			int i=0;
			int j=0;

			for (i=0;i<m_numLevels;i++)
			{
				m_collectibleLevels[i]=new CollectorStats();
				for (j=0;j<TOTAL_REGISTERLEVEL;j++)
				{
					m_levelRegisters[i,j]=0;
				}
			}

			for (i=0;i<TOTAL_REGISTERS;i++)
			{
				m_globalRegisters[i]=0;
			}
			
			m_upgrades=new List<int[]>();
			for (i=0;i<Player.TYPES;i++)
			{
				m_upgrades.Add(new int[Player.SKILLS]);
				// Defaults from PlayerData, with perk and glitch at 1; LoadData uses these values
				// as fallbacks for missing upgrade keys.
				m_upgrades[i][Player.SKILL_STRENGTH]=PlayerData.GetData(i).initStrength;
				m_upgrades[i][Player.SKILL_SPEED]=PlayerData.GetData(i).initSpeed;
				m_upgrades[i][Player.SKILL_SHIELD]=PlayerData.GetData(i).initShield;
				m_upgrades[i][Player.SKILL_PERK]=1;
				m_upgrades[i][Player.SKILL_GLITCH]=1;
				
			}

			m_tutorials=new int[GameDemo.TOTAL_TUTORIALS];
			for (i=GameDemo.TOTAL_TUTORIALS-1; i>=0; i--)
			{
				m_tutorials[i]=0;
			}

			// Must run last, since it fills the arrays allocated above.
			LoadData();
		}
//--------------------------------------------------------------------------
		public static Stats Create(int numLevels)
		{
			// numLevels matters only on the first call, or the first after Free; later calls
			// return the existing instance unchanged.
			if (m_instance==null)
			{
				m_instance=new Stats(numLevels);
			}	
			return m_instance;
		}
//--------------------------------------------------------------------------
		// level
		public int GetLevelScore(int level)
		{
			// Out-of-range levels, including 0, read as 0.
			if (ValidateLevelIndex(level-1))
				return m_levelRegisters[level-1,REGLEVEL_SCORE];
			return 0;
		}
//--------------------------------------------------------------------------
		public int GetTotalScore()
		{
			int i;
			int score=0;
			for (i=m_numLevels-1;i>=0;i--)
			{
				score+=m_levelRegisters[i,REGLEVEL_SCORE];
			}
			return score;
		}
//--------------------------------------------------------------------------
		public void SaveScore(int value, int level)
		{
			if (ValidateLevelIndex(level-1))
			{
				m_levelRegisters[level-1,REGLEVEL_SCORE]=value;
				// An invalid level is ignored without logging, unlike SetLevelRegister.
				SStorage.SaveInt(STRKEY_LEVELREGISTERS+"_"+(level-1)+"_"+REGLEVEL_SCORE,value);
			}
		}
//--------------------------------------------------------------------------
		public bool SaveRegister(int register, int value, int level=-1)
		{	 
			// Only a positive level selects a per-level register; 0 and the default -1 both use
			// the global register with the same index.
			if (level>0)
			{
				return SetLevelRegister(register,level,value);
			}
			return SetGlobalRegister(register,value);
		}

//--------------------------------------------------------------------------
		public int GetRegister(int register, int level=-1)
		{			
			if (level>0)
			{
				return GetLevelRegister(register,level);
			}
			return GetGlobalRegister(register);
		}
//--------------------------------------------------------------------------
		public bool SetGlobalRegister(int reg, int value)
		{
			if (ValidateRegisterIndex(reg))
			{
				m_globalRegisters[reg]=value;
				SStorage.SaveInt(STRKEY_REGISTERS+"_"+reg,value);
				return true;
			}
			SApplication.Error("Stats::SetGlobalRegister() - Invalid global register: '"+reg+"'");
			return false;
		}
//--------------------------------------------------------------------------
		public int GetGlobalRegister(int reg)
		{
			if (ValidateRegisterIndex(reg))
				return m_globalRegisters[reg];
			
			return 0;
		}
				
//--------------------------------------------------------------------------
		public bool SetLevelRegister(int reg, int level, int value)
		{
			// The level is checked before the register, so a bad level is reported even if the
			// register is also bad.
			if (ValidateLevelIndex(level-1))
			{
				if (ValidateLevelRegisterIndex(reg))
				{
					m_levelRegisters[level-1,reg]=value;
					SStorage.SaveInt(STRKEY_LEVELREGISTERS+"_"+(level-1)+"_"+reg,value);
					return true;
				}
				SApplication.Error("Stats::SetLevelRegister() - Invalid level register: '"+reg+"'");
				return false;
			}
			SApplication.Error("Stats::SetLevelRegister() - Invalid level: '"+level+"'");
			return false;
		}
//--------------------------------------------------------------------------
		public int GetLevelRegister(int reg, int level)
		{
			if (ValidateLevelIndex(level-1) &&	ValidateLevelRegisterIndex(reg))
				return m_levelRegisters[level-1,reg];
			
			return 0;
		}
//--------------------------------------------------------------------------
		// COLLECTIBLES
		public void RegisterCollectible(string name, int level, int count=1)
		{
			// Registering an unknown name creates its counter; each call adds count to totalCount,
			// so three calls for one name in one level give a total of 3, and currentCount is
			// untouched.
			if (ValidateLevelIndex(level-1))
			{
				CollectorStats stats=m_collectibleLevels[level-1];
				CounterCollectible collectible=stats.GetCollectible(name);
				if (collectible==null)
				{
					stats.AddCollectible(name);
					collectible=stats.GetCollectible(name);
				}
				collectible.totalCount+=count;
			}
		}
//--------------------------------------------------------------------------
		public int GetCollectibleCurrentCount(string name, int level)
		{
			if (ValidateLevelIndex(level-1))
			{
				CollectorStats stats=m_collectibleLevels[level-1];
				CounterCollectible collectible=stats.GetCollectible(name);
				if (collectible!=null)
					return collectible.currentCount;
				// A missing collectible logs a warning; an invalid level returns 0 silently.
				SApplication.Warn("Stats:GetCollectibleCountPartial() - Collectible not registered: '"+name+"' level: '"+level+"'");
			}
			return 0;
		}
//--------------------------------------------------------------------------
		public int GetCollectibleTotalCount(string name, int level)
		{
			if (ValidateLevelIndex(level-1))
			{
				CollectorStats stats=m_collectibleLevels[level-1];
				CounterCollectible collectible=stats.GetCollectible(name);
				if (collectible!=null)
				{
					return collectible.totalCount;				
				}
				SApplication.Warn("Stats:GetCollectibleCountTotal() - Collectible not registered: '"+name+"' level: '"+level+"'");
			}
			return 0;
		}
//--------------------------------------------------------------------------
		public int GetCollectiblePercent(string name, int level)
		{
			if (ValidateLevelIndex(level-1))
			{
				CollectorStats stats=m_collectibleLevels[level-1];
				CounterCollectible collectible=stats.GetCollectible(name);
				// Integer percent, truncated: 2 of 3 gives 66; a zero total returns 0 instead of
				// dividing.
				if (collectible!=null && collectible.totalCount>0)
				{
					return collectible.currentCount*100/collectible.totalCount;
				}
			}
			return 0;
		}
//--------------------------------------------------------------------------
		public void AddCollectibleCount(string name, int level, int count=1)
		{
			if (ValidateLevelIndex(level-1))
			{
				CollectorStats stats=m_collectibleLevels[level-1];
				CounterCollectible collectible=stats.GetCollectible(name);
				// Counting needs a prior RegisterCollectible; unknown names only log a warning.
				if (collectible!=null)
				{
					collectible.currentCount+=count;
				}
				else
				{
					SApplication.Warn("Statistics::AddCollectibleCount() - Collectible unregistered: '"+name+"' level: '"+level+"'");
				}
			}
		}
//--------------------------------------------------------------------------
		public void ResetCollectible(string name, int level)
		{
			if (ValidateLevelIndex(level-1))
			{
				CollectorStats stats=m_collectibleLevels[level-1];
				CounterCollectible collectible=stats.GetCollectible(name);
				if (collectible!=null)
				{
					collectible.ResetCounters();
				}
			}
		}
//--------------------------------------------------------------------------
		public void SaveUpgradeLevel(int idPlayer, int skill, int level)
		{
			// Invalid player types or skills are ignored and nothing is stored.
			if (idPlayer<0 || idPlayer>=m_upgrades.Count)
				return;
			if (skill<0 || skill>=Player.SKILLS)
				return;

			m_upgrades[idPlayer][skill]=level;
			SStorage.SaveInt(STRKEY_UPGRADES+"_"+idPlayer+"_"+skill,level);
		}
//--------------------------------------------------------------------------
		public int GetUpgradeLevel(int idPlayer, int skill)
		{
			// Invalid indices read as level 1.
			if (idPlayer<0 || idPlayer>=m_upgrades.Count)
				return 1;
			if (skill<0 || skill>=Player.SKILLS)
				return 1;
			return m_upgrades[idPlayer][skill];
		}
//--------------------------------------------------------------------------
		public void SaveTutorial(int idTutorial)
		{
			// Accepts ids 1 to TOTAL_TUTORIALS; others are ignored.
			if (idTutorial>0 && idTutorial<=GameDemo.TOTAL_TUTORIALS)
			{
				m_tutorials[idTutorial-1]=1;
				SStorage.SaveInt(STRKEY_TUTORIALS+"_"+idTutorial,1);
			}
		}
//--------------------------------------------------------------------------
		public bool GetTutorial(int idTutorial)
		{
			return (idTutorial>0 && idTutorial<=GameDemo.TOTAL_TUTORIALS && m_tutorials[idTutorial-1]==1);
		}
//--------------------------------------------------------------------------
		public void CleanData()
		{
			int i=0;
			
			for (i=m_numLevels-1;i>=0;i--)
			{
				// Collectible counters are zeroed but stay registered.
				m_collectibleLevels[i].Reset();
				for (int j=0;j<TOTAL_REGISTERLEVEL;j++)
				{
					m_levelRegisters[i,j]=0;
				}
			}

			for (i=0;i<TOTAL_REGISTERS;i++)
			{
				m_globalRegisters[i]=0;
			}
			for (i=0;i<Player.TYPES;i++)
			{
				m_upgrades[i][Player.SKILL_STRENGTH]=PlayerData.GetData(i).initStrength;
				m_upgrades[i][Player.SKILL_SPEED]=PlayerData.GetData(i).initSpeed;
				m_upgrades[i][Player.SKILL_SHIELD]=PlayerData.GetData(i).initShield;
				m_upgrades[i][Player.SKILL_PERK]=1;
				m_upgrades[i][Player.SKILL_GLITCH]=1;
				for (int j=0;j<Player.SKILLS;j++)
				{
					// Pushes the restored defaults back into PlayerData for every skill.
					PlayerData.UpgradeSkillToLevel(i,j,m_upgrades[i][j]);
				}
			}
			for (i=GameDemo.TOTAL_TUTORIALS-1; i>=0; i--)
			{
				m_tutorials[i]=0;
			}
			
			// Storage is cleared before the version is rewritten, so the next LoadData accepts the
			// empty store instead of clearing it again.
			SStorage.Clear();
			
			SStorage.SaveInt(STRKEY_STATS,DATA_VERSION);
		}
//--------------------------------------------------------------------------
		private void LoadData()
		{
			// A missing version reads as -1, so a first run is treated as a mismatch: storage is
			// cleared, the version written, and the constructor defaults kept.
			int dataVersion=SStorage.LoadInt(STRKEY_STATS,-1);
			if (dataVersion!=DATA_VERSION)
			{
				SApplication.Warn("Stats::LoadData() - incomplatible version: '"+dataVersion+"'");
				
				// data isn't compatible, erase and create new persistent world
				SStorage.Clear();
				
				SStorage.SaveInt(STRKEY_STATS,DATA_VERSION);
				return;
			}
			
			int i=0;
			int j=0;

			for (i=0;i<TOTAL_REGISTERS;i++)
			{
				// Missing keys read as 0, except upgrades, which keep their current defaults.
				m_globalRegisters[i]=SStorage.LoadInt(STRKEY_REGISTERS+"_"+i,0);
			}
			for (i=0;i<m_numLevels;i++)
			{
				for (j=0;j<TOTAL_REGISTERLEVEL;j++)
				{
					m_levelRegisters[i,j]=SStorage.LoadInt(STRKEY_LEVELREGISTERS+"_"+i+"_"+j,0);
				}
			}
			for (i=0;i<Player.TYPES;i++)
			{
				for (j=0;j<Player.SKILLS;j++)
				{
					m_upgrades[i][j]=SStorage.LoadInt(STRKEY_UPGRADES+"_"+i+"_"+j,m_upgrades[i][j]);
				}
			}
			for (i=GameDemo.TOTAL_TUTORIALS-1; i>=0; i--)
			{
				m_tutorials[i]=SStorage.LoadInt(STRKEY_TUTORIALS+"_"+(i+1),0);
			}
		}
//--------------------------------------------------------------------------
		private	bool ValidateLevelIndex(int index)
		{
			// Callers pass level-1, so valid 1-based levels are 1 to m_numLevels.
			return (index>=0 && index<m_numLevels);
		}
//--------------------------------------------------------------------------
		private	bool ValidateRegisterIndex(int index)
		{
			return (index>=0 && index<TOTAL_REGISTERS);
		}
//--------------------------------------------------------------------------
		private bool ValidateLevelRegisterIndex(int index)
		{
			return (index>=0 && index<TOTAL_REGISTERLEVEL);
		}
//--------------------------------------------------------------------------
		public void Free()
		{
			// Frees each level's collectibles and clears the shared instance, so Create builds a
			// new one afterwards.
			for (int i=m_collectibleLevels.Length-1; i>=0; i--)
			{
				m_collectibleLevels[i].Free();
				m_collectibleLevels[i]=null;
			}
			m_collectibleLevels=null;
			m_globalRegisters=null;
			m_levelRegisters=null;
			for (int i=m_upgrades.Count-1; i>=0; i--)
			{
				m_upgrades[i]=null;
			}
			m_upgrades=null;
			m_instance=null;
		}
	}
}
