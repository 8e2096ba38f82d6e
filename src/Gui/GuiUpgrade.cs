/*
 * Runs the upgrade screen for the hero in GameDemo.idPlayer. The constructor registers the text
 * and button controls, hides the confirmation popup and finds the 3D spots. It then copies the
 * hero's skill levels and per-level costs into local arrays, and shows the upgrade points read
 * from Stats. Skill clicks go through OnPreBuy, which spends local points and raises a local
 * level, and UpdateBuyButtons then refreshes every button and cost label. btnNext either commits
 * through OnCompletePurchase and waits in Update for the popup's last frame, or leaves at once.
 * OnInit and Update keep the screen hidden until the lab camera animation has stopped.
 */
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using pumpkin.utils;

using Obnotia;
using Obnotia.Core;
using Gui.controls;
using Game;

namespace Gui
{
	/// <summary>
	/// Upgrade screen for the current hero: purchases change only local copies of points and levels
	/// until btnNext commits them in OnCompletePurchase.
	/// </summary>
	class GuiUpgrade : GuiScreen
	{
		/// <summary>
		/// Resource paths passed to SApplication.Instantiate; the constructor's switch picks one
		/// per hero.
		/// </summary>
		const string MODEL_ADAM = "player/lru_player02_gui_adam";
		const string MODEL_BREE = "player/lru_player03_gui_bree";
		const string MODEL_CHASE = "player/lru_player01_gui_chase";
		const string MODEL_LEO = "player/lru_player04_gui_leo";

		//--player's skills--
		protected int m_totalPoints;
		/// <summary>
		/// Hero id used when saving levels and when raising the max-upgrade achievement.
		/// </summary>
		protected int m_idPlayer;
		protected PlayerUpgrades m_playerSkills;
		protected PlayerData m_playerData;
		/// <summary>
		/// Entry n is the price of going from level n to level n+1. There is one entry per item in
		/// m_playerData.stats, so the array length is also the highest reachable level.
		/// </summary>
		protected int[] m_costsPerSkillLevel;
		/// <summary>
		/// Working copy of the five skill levels. OnPreBuy changes it, and OnCompletePurchase
		/// compares it with m_playerSkills to find what to save.
		/// </summary>
		protected int[] m_currentSkillsLevels;

		//--movie clips---
		protected MovieClip m_clipPopupConfirm;

		//--buy situation--
		protected bool m_pendingPurchase;

		//--3d models--
		string m_modelName;
		/// <summary>
		/// One-letter suffix spliced into the select animation name; for example "a" gives
		/// "gui_a_select".
		/// </summary>
		string m_modelId;
		/// <summary>
		/// Parent of the spawned model; OnMainFrame restarts its looping "sel_ch" animation
		/// whenever it stops.
		/// </summary>
		UnityEngine.GameObject m_animatedSpot;
		UnityEngine.GameObject m_spotCharacter;
		/// <summary>
		/// Found by the "explosion" tag and may be null; the level-up effect is parented to it only
		/// when it was found.
		/// </summary>
		UnityEngine.GameObject m_spotEffect;



		//-----------------------------------------------------------------

		//Constructor
		public GuiUpgrade(string nameClip) : base(nameClip)
		{
			AudioManager.instance.PlaySound("lru_mus_menu_loop");

			//Text
			AddControl("text"	, "mcTextSpeed"			, "", "STR_UPGRADE_SPEED");
			AddControl("text"	, "mcTextStrenght"		, "", "STR_UPGRADE_STRENGHT");
			AddControl("text"	, "mcTextPerks"			, "", "STR_UPGRADE_PERKS");
			AddControl("text"	, "mcTextShield"		, "", "STR_UPGRADE_SHIELD");
			AddControl("text"	, "mcTextGlitch"		, "", "STR_UPGRADE_GLITCH");

			//Points info
			AddControl("text"	, "mcTextAvailable"		, "", "STR_UPGRADE_AVAILABLE");
			// Filled with m_totalPoints at the end of the constructor and after each purchase, as
			// text appended to the "STR_EMPTY" string.
			AddControl("text"	, "mcTextAvailable_value","", "STR_EMPTY");

			//Price info text
			AddControl("text"	, "mcTextCost_1"		, "", "STR_EMPTY");
			AddControl("text"	, "mcTextCost_2"		, "", "STR_EMPTY");
			AddControl("text"	, "mcTextCost_3"		, "", "STR_EMPTY");
			AddControl("text"	, "mcTextCost_4"		, "", "STR_EMPTY");
			AddControl("text"	, "mcTextCost_5"		, "", "STR_EMPTY");

			// Each label is shown or hidden together with its matching mcTextCost_ value by
			// UpdateBuyButtons.
			AddControl("text"	, "mcLblCost_1"			, "", "STR_UPGRADE_COST");
			AddControl("text"	, "mcLblCost_2"			, "", "STR_UPGRADE_COST");
			AddControl("text"	, "mcLblCost_3"			, "", "STR_UPGRADE_COST");
			AddControl("text"	, "mcLblCost_4"			, "", "STR_UPGRADE_COST");
			AddControl("text"	, "mcLblCost_5"			, "", "STR_UPGRADE_COST");

			//hints
			AddControl("text"	, "mcLblHit1"			, "", "STR_UPGRADE_HINT_1");
			AddControl("text"	, "mcLblHit2"			, "", "STR_UPGRADE_HINT_2");

			//Buttons
			AddControl("button"	, "btnMoreSpeed"			, "");
			AddControl("button"	, "btnMoreStrenght"			, "");
			AddControl("button"	, "btnMorePerks"			, "");
			AddControl("button"	, "btnMoreShield"			, "");
			AddControl("button"	, "btnMoreGlitch"			, "");
			AddControl("button"	, "btnIconSpeed"			, "");
			AddControl("button"	, "btnIconStrenght"			, "");
			AddControl("button"	, "btnIconPerks"			, "");
			AddControl("button"	, "btnIconShield"			, "");
			AddControl("button"	, "btnIconGlitch"			, "");
			AddControl("button"	, "btnBack"					, "");
			AddControl("button"	, "btnNext"					, "");

			//--popups--
			m_clipPopupConfirm = GetChild<MovieClip>("mcPopupConfirm");
			MovieClip confirmText = m_clipPopupConfirm.getChildByName<MovieClip>("mcTextInfo");
			GuiManager.instance.LocalizeTextField(confirmText.getChildByName<TextField>("txtInfo"), "STR_UPGRADE_CONFIRMATION");
			// The popup stays stopped and hidden until OnCompletePurchase plays it.
			m_clipPopupConfirm.stop();
			m_clipPopupConfirm.visible = false;


			//Spot
			m_animatedSpot = UnityEngine.GameObject.Find("Character_reference");
			// For an id that matches none of the four heroes, spotName stays empty, no Find runs,
			// and the error below is reported.
			string spotName = "";
			switch(GameDemo.idPlayer)
			{
				case Player.ADAM:
					spotName = "adam";
					m_modelName = MODEL_ADAM;
					m_modelId = "a";
				break;
				case Player.BREE:
					spotName = "bree";
					m_modelName = MODEL_BREE;
					m_modelId = "b";
				break;
				case Player.CHASE:
					spotName = "chase";
					m_modelName = MODEL_CHASE;
					m_modelId = "c";
				break;
				case Player.LEO:
					spotName = "leo";
					m_modelName = MODEL_LEO;
					m_modelId = "l";
				break;
			}

			if(spotName.Length>0)
				m_spotCharacter = UnityEngine.GameObject.Find("Character_reference/"+spotName);

			// Construction carries on after the error; SetModelSelected then returns without
			// spawning because m_spotCharacter is null.
			if(m_spotCharacter == null) SApplication.Error("GuiUpgrade::GuiUpgrade() - Could not find the 'spot' object: 'Character_reference/"+spotName+"'.");

			m_spotEffect = UnityEngine.GameObject.FindGameObjectWithTag("explosion");
			



		
			//Player
			SelectPlayer(GameDemo.idPlayer);

			//Skills
			m_pendingPurchase = false;
			// Points are held locally and are written back only by OnCompletePurchase.
			m_totalPoints = Stats.instance.GetRegister(Stats.REG_UPGRADE_POINTS);
			(GetControl("mcTextAvailable_value") as GuiText).SetText("STR_EMPTY", m_totalPoints.ToString());
			// This call must follow SelectPlayer, which fills the level and cost arrays that
			// CanContinueShopping reads.
			UpdateBuyButtons();
		}



		/// <summary>
		/// There are three cases. With no scene camera, it sets MainCamera, plays the lab animation
		/// and stays hidden. When the lab animation is already current, it runs the normal init.
		/// Otherwise it plays the lab animation with other arguments and hides. In the hidden
		/// cases, Update's ST_INIT case shows the screen once the camera animation stops.
		/// </summary>
		protected override void OnInit()
		{
			if(GuiManager.instance.sceneCamera == null)
			{
				GuiManager.instance.SetCurrentSceneCamera("MainCamera");
				GuiManager.instance.PlaySceneCamera("upgrade_lab_cam01", 1.0f, 1.0f);
				SetVisible(false);
			}
			else if(GuiManager.instance.sceneCameraAnimation == "upgrade_lab_cam01")
			{
				base.OnInit();
			}
			else
			{
				GuiManager.instance.PlaySceneCamera("upgrade_lab_cam01", 0.8f, 0.0f);
				SetVisible(false);
			}
		}

		/// <summary>
		/// Loads the hero's levels and costs. Skill clip frames are level + 1 because clip frames
		/// start at 1, so level 0 shows frame 1.
		/// </summary>
		protected void SelectPlayer (int idPlayer)
		{
			SetModelSelected(idPlayer);
			m_idPlayer 		= idPlayer;
			m_playerSkills	= PlayerData.GetSkills(m_idPlayer);
			m_playerData 	= PlayerData.GetData(m_idPlayer);

			m_currentSkillsLevels = new int[5];
			for(int c = 4; c>=0; c--)
			{
				m_currentSkillsLevels[c] = m_playerSkills.GetSkillLevel(c);
			}

			// Example: with five stats entries there are five costs, and a skill can reach level
			// 5, which has no further cost.
			m_costsPerSkillLevel = new int[m_playerData.stats.Count];
			for (int c = m_costsPerSkillLevel.Length-1; c>=0; c--)
			{
				m_costsPerSkillLevel[c] = m_playerData.GetUpgradeCost(c);
			}

			GetChild<MovieClip>("mcSpeed")		.gotoAndStop(m_currentSkillsLevels[ (int)PlayerUpgrades.Skill.SPEED ] + 1);
			GetChild<MovieClip>("mcStrenght")	.gotoAndStop(m_currentSkillsLevels[ (int)PlayerUpgrades.Skill.STRENGTH ] + 1);
			GetChild<MovieClip>("mcPerks")		.gotoAndStop(m_currentSkillsLevels[ (int)PlayerUpgrades.Skill.PERK ] + 1);
			GetChild<MovieClip>("mcShield")		.gotoAndStop(m_currentSkillsLevels[ (int)PlayerUpgrades.Skill.SHIELD ] + 1);
			GetChild<MovieClip>("mcGlitch")		.gotoAndStop(m_currentSkillsLevels[ (int)PlayerUpgrades.Skill.GLITCH ] + 1);
		}

		/// <summary>
		/// Enables each "More" button when CanContinueShopping allows it, and makes its icon button
		/// mirror that state. It then rewrites each cost label from the current local level and
		/// points.
		/// </summary>
		protected void UpdateBuyButtons()
		{
			GetControl("btnMoreSpeed")	.enabled = CanContinueShopping(PlayerUpgrades.Skill.SPEED);
			GetControl("btnMoreStrenght").enabled = CanContinueShopping(PlayerUpgrades.Skill.STRENGTH);
			GetControl("btnMorePerks")	.enabled = CanContinueShopping(PlayerUpgrades.Skill.PERK);
			GetControl("btnMoreShield")	.enabled = CanContinueShopping(PlayerUpgrades.Skill.SHIELD);
			GetControl("btnMoreGlitch")	.enabled = CanContinueShopping(PlayerUpgrades.Skill.GLITCH);

			GetControl("btnIconSpeed")	.enabled = GetControl("btnMoreSpeed")	.enabled;
			GetControl("btnIconStrenght").enabled = GetControl("btnMoreStrenght").enabled;
			GetControl("btnIconPerks")	.enabled = GetControl("btnMorePerks")	.enabled;
			GetControl("btnIconShield")	.enabled = GetControl("btnMoreShield")	.enabled;
			GetControl("btnIconGlitch")	.enabled = GetControl("btnMoreGlitch")	.enabled;

			// Cost text controls are numbered from 1, so skill index i uses mcTextCost_(i+1). A
			// cost of -1 marks a maxed skill, and its value and label are hidden.
			for(int i=4; i>=0; --i)
			{
				int cost = GetCurrentUpgradeCost(i);
				if(cost>=0)
				{
					(GetControl<GuiText>("mcTextCost_"+(i+1))).SetText("STR_EMPTY", cost.ToString());
					GetControl	("mcLblCost_"+(i+1))	.visible = true;
				}
				else
				{
					GetControl	("mcTextCost_"+(i+1))	.visible = false;
					GetControl	("mcLblCost_"+(i+1))	.visible = false;
				}
			}

		}


		//---------------MODELS SELECTION---------------
		void SetModelSelected(int indexChar)
		{
			//Already spawned
			if(GuiManager.instance.clipPlayerSelected != null)
				return;

			// Spawning is skipped when GuiManager already holds a selected model or when no spot
			// object was found.
			if(m_spotCharacter==null)
				return;

			//Spawn new one
			UnityEngine.GameObject model = SApplication.Instantiate(m_modelName, m_spotCharacter.transform.position, m_spotCharacter.transform.rotation);


			//player found?
			if (model != null)
			{
				//keep animation
				if(m_animatedSpot!=null)model.transform.parent = m_animatedSpot.transform;
				// Storing the model in GuiManager makes later calls, including those from a new
				// instance of this screen, return early instead of spawning again.
				GuiManager.instance.clipPlayerSelected = model;
				model.animation.Play("gui_"+m_modelId+"_select");
			}
		}




		//--------------------- NEXT UGRADE ----------------------
		bool CanContinueShopping(PlayerUpgrades.Skill skill)
		{
			// True only when a next level exists and the points cover its cost. Example: with
			// costs {10,20,30}, level 2 and 25 points, 3 <= 3 holds but 25 >= 30 fails. At level 3
			// the first test fails and short-circuits, so the cost array is never indexed out of
			// range.
			return (m_currentSkillsLevels[(int)skill]+1 <= m_costsPerSkillLevel.Length && m_totalPoints >= m_costsPerSkillLevel[m_currentSkillsLevels[(int)skill]]);
		}


		/// <summary>
		/// Returns the price of the next level, or -1 once the level has reached the length of the
		/// cost array.
		/// </summary>
		int GetCurrentUpgradeCost(int skill)
		{
			if(m_currentSkillsLevels[skill] < m_costsPerSkillLevel.Length )
				return m_costsPerSkillLevel[m_currentSkillsLevels[skill]];
			else return -1;

		}

		/// <summary>
		/// Same lookup as GetCurrentUpgradeCost, but it returns an empty string instead of -1 for a
		/// maxed skill.
		/// </summary>
		string GetStringUpgradeCost(int skill)
		{
			int cost = GetCurrentUpgradeCost(skill);
			if(cost>=0)return cost.ToString();
			else return "";
		}





		//------------------- EVENTS HANDLING ------------------
		protected override void OnOverControl(GuiControl control)
		{
			AudioManager.instance.PlaySound("snd_lru_interface_over");
		}


		/// <summary>
		/// The base handler runs first, then the screen reacts by button name.
		/// </summary>
		protected override void OnClickControl(GuiControl control)
		{
			base.OnClickControl(control);

			switch(control.name)
			{
				//change screen
				case "btnBack":
					AudioManager.instance.PlaySound("snd_lru_interface_resume");
					SetState(ST_TRANSITION_END);
					break;
				case "btnNext":
					// With unsaved purchases, btnNext commits them. Buttons and skip are turned
					// off so nothing changes while the popup plays, and Update ends the screen
					// when the popup finishes.
					if(m_pendingPurchase)
					{
						AudioManager.instance.PlaySound("snd_lru_scenario_upgrade");
						SetButtonsEventsEnabled(false);
						m_skipScreenEnabled = false;
						OnCompletePurchase();
						m_pendingPurchase = false;
					}
					else
					{
						AudioManager.instance.PlaySound("snd_lru_interface_resume");
						SetState(ST_TRANSITION_END);
					}
					break;


				//buy skills
				case "btnMoreSpeed":
				// Every purchase case plays the same sound and differs only in the skill index
				// passed to OnPreBuy.
				case "btnIconSpeed":
					AudioManager.instance.PlaySound("snd_lru_interface_next");
					OnPreBuy((int)PlayerUpgrades.Skill.SPEED);
					break;
				case "btnMoreStrenght":
				case "btnIconStrenght":
					AudioManager.instance.PlaySound("snd_lru_interface_next");
					OnPreBuy((int)PlayerUpgrades.Skill.STRENGTH);					
					break;
				case "btnMorePerks":
				case "btnIconPerks":
					AudioManager.instance.PlaySound("snd_lru_interface_next");
					OnPreBuy((int)PlayerUpgrades.Skill.PERK);					
					break;
				case "btnMoreShield":
				case "btnIconShield":
					AudioManager.instance.PlaySound("snd_lru_interface_next");
					OnPreBuy((int)PlayerUpgrades.Skill.SHIELD);					
					break;
				case "btnMoreGlitch":
				case "btnIconGlitch":
					AudioManager.instance.PlaySound("snd_lru_interface_next");
					OnPreBuy((int)PlayerUpgrades.Skill.GLITCH);					
					break;
			}
		}


		/// <summary>
		/// Skipping acts like btnBack, so pending local purchases are not saved.
		/// </summary>
		public override void OnPressSkipScreen()
		{
			base.OnPressSkipScreen();
			OnClickControl(GetControl("btnBack"));
		}


		protected override void OnMainFrame()
		{
			base.OnMainFrame();

			//play character animation
			if(m_animatedSpot!=null && !m_animatedSpot.animation.isPlaying)
			{
				// The wrap mode is set to Loop before each restart of the spot animation.
				m_animatedSpot.animation["sel_ch"].wrapMode = UnityEngine.WrapMode.Loop;
				m_animatedSpot.animation.Play("sel_ch");
			}
		}


		/// <summary>
		/// Both leaving paths, back and a committed purchase, end on the character selection
		/// screen.
		/// </summary>
		protected override void OnLastFrame()
		{
			GuiManager.instance.GotoScreen(GuiManager.SC_SELECTCHARACTER);
		}

		/// <summary>
		/// Spends points and raises the local level by one; nothing is saved until
		/// OnCompletePurchase.
		/// </summary>
		private void OnPreBuy(int skill)
		{
			// Rejects a maxed skill (cost -1) and a cost above the remaining points, so the local
			// points never go negative.
			int cost = GetCurrentUpgradeCost(skill);
			if(cost < 0)	return ;
			if(m_totalPoints < cost) return;

			string mcName = "";
			// Maps the skill index to the clip whose frame shows that skill's level.
			switch(skill)
			{
				case 4: mcName = "mcGlitch"; break;
				case 3: mcName = "mcPerks";break;
				case 2: mcName = "mcShield";break;
				case 1: mcName = "mcSpeed";break;
				case 0: mcName = "mcStrenght";break;
			}

			m_pendingPurchase = true;

			//Increse level
			m_totalPoints -= cost;
			(GetControl("mcTextAvailable_value") as GuiText).SetText("STR_EMPTY", m_totalPoints.ToString());
			// The level is raised only after the cost was read. Example: cost 10, 25 points, level
			// 1 becomes 15 points, level 2 and clip frame 3.
			m_currentSkillsLevels[skill] += 1;

			GetChild<MovieClip>(mcName).gotoAndStop(m_currentSkillsLevels[skill] + 1);

			// Refreshing here disables any button whose next cost now exceeds the remaining
			// points.
			UpdateBuyButtons();
		}

		/// <summary>
		/// Saves the remaining points, and then writes each skill whose local level differs from
		/// m_playerSkills. It then plays the popup and spawns the level-up effect.
		/// </summary>
		protected void OnCompletePurchase()
		{
			//savegame		
			Stats.instance.SaveRegister(Stats.REG_UPGRADE_POINTS, m_totalPoints);

			for(int i=4; i>=0; --i)
			{
				if(m_currentSkillsLevels[i] != m_playerSkills.GetSkillLevel(i))
				{
					m_playerSkills.SetSkillToLevel(i, m_currentSkillsLevels[i]);
					// When the cheat flag is set, the in-memory skill levels still change, but the
					// level is not saved and no achievement event is raised.
					if(!GameDemo.someCheatCodeEnabled)
					{
						Stats.instance.SaveUpgradeLevel(m_idPlayer , i , m_currentSkillsLevels[i]);

						// A level at or above stats.Count has no further cost, so reaching it
						// counts as a maxed upgrade.
						if(m_currentSkillsLevels[i]>= m_playerData.stats.Count)
						{
							Achievements.instance.RegisterEvent(Achievements.EVENT_MAX_UPGRADE, m_idPlayer);
						}

					}
				}
			}

			//Show a message confirming the operation
			m_clipPopupConfirm.visible = true;
			m_clipPopupConfirm.play();

			//Effect particles
			if(m_spotEffect!=null)
			{
				// The effect is parented to the tagged object so it appears at that spot.
				UnityEngine.GameObject effect = SApplication.Instantiate("effects/gui_character_lvup");
				effect.transform.parent = m_spotEffect.transform;
			}
		}


		//---------------------- UPDATES ---------------------
		public override void Update (float dt)
		{
			switch(m_state)
			{
				//Transition in
				case ST_INIT:
					// Relies on OnInit having set a scene camera; the screen becomes visible only
					// once that camera's animation has stopped.
					if(!GuiManager.instance.sceneCamera.animation.isPlaying)
					{
						SetVisible(true);
						SetState(ST_TRANSITION_INIT);
					}

				break;
			
				//Wait for the confirmation
				case ST_MAINFRAME:
					if(m_clipPopupConfirm.visible)
					{
						// The popup's last frame ends the screen, which leads to OnLastFrame.
						if(m_clipPopupConfirm.currentFrame == m_clipPopupConfirm.totalFrames)
						{
							SetState(ST_TRANSITION_END);
						}
					}
					break;		
			}

			// Screen-specific state checks run before the base update.
			base.Update(dt);
		}

		public override void Free ()
		{
			// Drops references to the arrays, data and scene objects before the base release.
			m_costsPerSkillLevel = null;
			m_currentSkillsLevels = null;
			m_playerSkills = null;
			m_playerData = null;
			m_clipPopupConfirm = null;
			m_animatedSpot = null;
			m_spotCharacter = null;
			m_spotEffect = null;
			
			base.Free ();
		}
	}
}
