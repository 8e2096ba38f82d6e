/*
 * Drives the in-game heads-up display. The constructor binds named clips from the screen's movie
 * clip, adds three effect clips of its own, and publishes itself through the static instance so
 * game code can push player and enemy health, power, shield counts, upgrade levels and faces into
 * it. SetMode switches which parts are visible for plain game, bonus stage, cutscene or empty
 * screens. The setters start animated effects, OnPause pauses and resumes them together, and
 * Update hides the shield flash again once it reaches its last frame. Free detaches the added
 * clips and clears the instance.
 */
using pumpkin.display;
using pumpkin.text;
using Gui.controls;

namespace Gui
{
	public class GuiHud : GuiScreen
	{
		/// <summary>
		/// Mode values are single bits, so SetMode can test several at once with a mask:
		/// MODE_GAME|MODE_BONUS is 6, which a mode of 4 matches and a mode of 8 does not.
		/// </summary>
		public const int MODE_EMPTY = 1;
		public const int MODE_GAME = 2;
		public const int MODE_BONUS = 4;
		public const int MODE_CUTSCENE = 8;
		
		/// <summary>
		/// Upgrade ids double as indexes into m_iconsUpgrades, so id 0 is the child clip stat01 and
		/// id 4 is stat05.
		/// </summary>
		public const int UPGRADE_STRENGTH = 0;
		public const int UPGRADE_SHIELD = 1;
		public const int UPGRADE_GLITCH = 2;
		public const int UPGRADE_PERK = 3;
		public const int UPGRADE_SPEED = 4;
		public const int TOTAL_UPGRADES = 5;
		
		public static GuiHud instance;

		private const int MESSAGE_TIMER = 3000;
		
		protected MovieClip m_playerEnergyBar;
		protected MovieClip m_playerPowerBar;
		protected MovieClip m_playerPerkIcon;
		protected MovieClip m_playerPerkEffect;
		protected MovieClip m_enemyEnergyBar;
		protected MovieClip m_clipFxDangerWeak;
		protected MovieClip m_clipFxDangerStrong;
		protected MovieClip m_clipFxGlitchBar;
		protected MovieClip m_clipShieldEffect;
		protected MovieClip[] m_iconsUpgrades;
		
		/// <summary>
		/// Starts as MODE_GAME, so a first SetMode(MODE_GAME) returns at once and the visibility
		/// set up by the constructor stays in place.
		/// </summary>
		private int m_mode;
		
		public GuiHud(string nameClip) : base(nameClip)
		{
			AddControl("text", "mcLblBonusStage", "", "STR_LVLBONUS_INFO");
			AddControl("text", "mcTextBonusPoints", "", "STR_EMPTY");
			
			AddControl("button", "btnPause");
			AddControl("button", "btnSkip");
			
			m_playerEnergyBar = GetChild<MovieClip>("mcPlayerEnergyBar");
			m_enemyEnergyBar = GetChild<MovieClip>("mcEnemyEnergyBar");
			
			m_playerPowerBar = GetChild<MovieClip>("mcPlayerPowerBar");
			m_playerPerkIcon = GetChild<MovieClip>("mcPlayerPerkIcon");
			m_playerPerkEffect = GetChild<MovieClip>("mcPlayerPerkEffect");
			m_playerPerkIcon.gotoAndStop("off");
			m_playerPerkEffect.visible = false;
			m_playerPerkEffect.stop();
			
			// The two danger clips and the glitch bar are built from the same swf as the screen
			// and added to its clip, so this class owns them and removes them in Free, unlike the
			// clips found with GetChild.
			m_clipFxDangerWeak = new MovieClip(clip.swfUri.swf, "mcGuiFxDanger");
			m_clipFxDangerWeak.stop();
			m_clipFxDangerWeak.visible = false;
			clip.addChild(m_clipFxDangerWeak);
	
			m_clipFxDangerStrong = new MovieClip(clip.swfUri.swf, "mcGuiFxBoot");
			m_clipFxDangerStrong.stop();
			m_clipFxDangerStrong.visible = false;
			clip.addChild(m_clipFxDangerStrong);
			
			m_clipFxGlitchBar = new MovieClip(clip.swfUri.swf, "mcGuiFxGlitch03");
			m_clipFxGlitchBar.gotoAndStop(1);
			clip.addChild(m_clipFxGlitchBar);

			m_clipShieldEffect = GetChild<MovieClip>("mcShieldFx");
			m_clipShieldEffect.stop();
			m_clipShieldEffect.visible = false;
			
			GetControl("btnSkip").visible = false;
			
			m_iconsUpgrades = new MovieClip[TOTAL_UPGRADES];
			for( int i=TOTAL_UPGRADES-1;i>=0;--i)
			{
				m_iconsUpgrades[i] = GetChild<MovieClip>("stat0"+(i+1));
				m_iconsUpgrades[i].gotoAndStop(1);
			}

			m_mode = MODE_GAME;
			skipKeyCode = UnityEngine.KeyCode.None;
			// Game code reaches the HUD through this static field until Free sets it back to null.
			instance = this;
		}
		
		public void SetMode(int mode)
		{
			if( m_mode == mode )
				return;
			
			m_mode = mode;
			
			// The player bar, face and pause button use a mask test and show for any mode with the
			// game or bonus bit set, while most parts below compare for equality and show for
			// exactly one mode.
			m_playerEnergyBar.visible = !((m_mode & (MODE_GAME|MODE_BONUS)) == 0);
			
			GetChild<MovieClip>("mcPlayerFace").visible = !((m_mode & (MODE_GAME|MODE_BONUS)) == 0);
			// This also hides the perk icon; the line for it below then shows it again for game mode.
			ShowPlayerPower(m_mode == MODE_GAME);
			ShowCountShield(m_mode == MODE_GAME);
			m_clipFxGlitchBar.visible = m_mode == MODE_GAME;
			
			m_playerPerkIcon.visible = m_mode == MODE_GAME;
			
			ShowEnemyHud(m_mode == MODE_GAME);
			
			GetControl("btnSkip").visible = m_mode == MODE_CUTSCENE;
			// The perk glow is hidden on every mode change, and SetPlayerPower shows it again only
			// when the bar is full.
			m_playerPerkEffect.visible = false;
			
			GetControl("btnPause").visible = !((m_mode & (MODE_GAME|MODE_BONUS)) == 0);
			
			GetControl("mcLblBonusStage").visible = m_mode == MODE_BONUS;
			GetControl("mcTextBonusPoints").visible = m_mode == MODE_BONUS;
			GetChild<MovieClip>("mcUpgradeIcon").visible = m_mode == MODE_BONUS;
			
			for( int i=TOTAL_UPGRADES-1;i>=0;--i)
			{
				m_iconsUpgrades[i].visible = m_mode == MODE_GAME;
			}
		}
		
		public void SetPlayerHealth(float factor, bool reloading=false)
		{
			if( m_playerEnergyBar != null )
			{
				// Factor 0..1 maps to frames 0..100, and the cast truncates, so 0.456 gives frame
				// 45.
				int frame = (int)(100.0f * factor);
				m_playerEnergyBar.gotoAndStop(frame);
				// Both reload child clips follow the reloading flag on every call, so a caller
				// that omits the flag turns the reload display off.
				MovieClip efxReload = m_playerEnergyBar.getChildByName<MovieClip>("mcEfxReload");
				efxReload.visible = reloading;
				
				MovieClip barReload = m_playerEnergyBar.getChildByName<MovieClip>("mcBarReload");
				barReload.visible = reloading;
			}
		}

		public void SetEnemyHealth(float factor)
		{
			if( m_enemyEnergyBar != null )
			{
				// Any health above zero is shifted two frames up: 0.5 gives frame 52 and 0.001
				// still gives frame 2, while exactly 0 stays at frame 0.
				int frame = (int)(100.0f * factor) + (factor>0?2:0);
				m_enemyEnergyBar.gotoAndStop(frame);
			}
		}
		
		public void SetPlayerPower(float factor)
		{
			if( m_playerPowerBar != null)
			{
				int frame = (int)(100.0f * factor);
				m_playerPowerBar.gotoAndStop(frame);
		
				// The perk counts as ready only when the bar sits on its last frame, so a factor
				// that lands short of it leaves the perk off.
				bool active = m_playerPowerBar.currentFrame == m_playerPowerBar.totalFrames;
				// The effect is toggled only when readiness changes, so a running perk animation
				// is not restarted on every call.
				if( m_playerPerkEffect.visible != active )
				{
					m_playerPerkEffect.visible = active;
					if( active )
					{
						m_playerPerkEffect.play();
						m_playerPerkIcon.gotoAndStop("on");
					}
					else
					{
						m_playerPerkEffect.stop();
						m_playerPerkIcon.gotoAndStop("off");
					}
				}
			}
		}
		
		public void ShowPlayerPower(bool show)
		{
			if( m_playerPowerBar != null)
			{
				m_playerPowerBar.visible = show;
				m_playerPowerBar.stop();
			}
			m_playerPerkIcon.visible = false;
		}
		
		public void SetCountShield( int value, bool showEfx=true )
		{
			TextField text = GetChild<TextField>("txtCountShields");
			text.text = value.ToString();
			
			// The flash restarts from frame 1 on each call with showEfx, and Update hides it after
			// its last frame, so it plays once per call.
			if( showEfx )
			{
				m_clipShieldEffect.visible = true;
				m_clipShieldEffect.gotoAndPlay(1);
			}
		}
		
		public void ShowCountShield(bool show)
		{
			GetChild<MovieClip>("mcShieldIcon").visible = show;
			GetChild<TextField>("txtCountShields").visible = show;
		}
		
		public void SetPlayerUpgrade(int idUpgrade, int level)
		{
			if( idUpgrade >= 0 && idUpgrade < TOTAL_UPGRADES)
			{
				// Levels map to icon frames: 1 gives frame 1, 2 and 3 give 2, 4 and 5 give 3, and
				// 6 gives 4, so level 5 shows frame 3.
				int stat = 0;
				
				if( level == 1 )
					stat = 1;
				else if( level <= 3 )
					stat = 2;
				else if( level <= 5 )
					stat = 3;
				else if( level == 6 )
					stat = 4;
			
				m_iconsUpgrades[idUpgrade].currentFrame = stat;
			}
		}

		public void SetPlayerFace(string name)
		{
			MovieClip clip = GetChild<MovieClip>("mcPlayerFace");
			clip.gotoAndStop(name);
		}

		public void SetEnemyFace(string name, int color=-1 )
		{
			MovieClip clip = GetChild<MovieClip>("mcEnemyFace");
			// The colour adds a suffix to the frame label, so "boss" with Game.Enemy.RED jumps to
			// "boss_r"; a colour that matches none of the four cases keeps the plain name.
			switch(color)
			{
				case Game.Enemy.RED: name += "_r"; break;
				case Game.Enemy.GREEN: name += "_g"; break;
				case Game.Enemy.BLUE: name += "_b"; break;
				case Game.Enemy.YELLOW: name += "_y"; break;
			}
			clip.gotoAndStop(name);
		}
		
		public void ShowEnemyHud(bool show)
		{
			MovieClip clip = GetChild<MovieClip>("mcEnemyFace");
			clip.visible = show;
			clip.stop();
			
			m_enemyEnergyBar.visible = show;
			m_enemyEnergyBar.stop();
		}
		
		public void SetBonusPoints(int points)
		{
			GetControl<GuiText>("mcTextBonusPoints").SetText("STR_EMPTY", points.ToString());
		}
		
		public void ShowWarningHealth(bool show, bool strong=false)
		{
			if( show )
			{
				// Weak and strong warnings exclude each other: the other clip is hidden first, and
				// each clip is started or stopped only when its visibility changes, so repeated
				// calls leave a running animation alone.
				MovieClip clipOff = strong? m_clipFxDangerWeak : m_clipFxDangerStrong;
				if( clipOff.visible )
				{
					clipOff.visible = false;
					clipOff.stop();
				}

				MovieClip clipOn = strong? m_clipFxDangerStrong : m_clipFxDangerWeak;
				if( !clipOn.visible )
				{
					clipOn.visible = true;
					clipOn.play();
				}
			}
			else
			{
				if( m_clipFxDangerWeak.visible )
				{
					m_clipFxDangerWeak.visible = false;
					m_clipFxDangerWeak.stop();
				}
				
				if( m_clipFxDangerStrong.visible )
				{
					m_clipFxDangerStrong.visible = false;
					m_clipFxDangerStrong.stop();
				}
			}
		}
		
		public void SetGlitchBar(float factor)
		{
			// Factors above 1 are ignored and leave the bar where it was.
			if( factor <= 1.0f )
			{
				// The factor is scaled by one more than the frame count, so with 20 frames a
				// factor of 0.5 gives frame 10 and 0.25 gives frame 5.
				m_clipFxGlitchBar.gotoAndStop((int)((m_clipFxGlitchBar.totalFrames + 1) * factor));
			}
		}
		
		public void OnPause(bool pause)
		{
			// Only visible effects are paused or resumed, so hidden effects do not start playing
			// when the game resumes.
			if( m_clipShieldEffect.visible )
			{
				if( pause ) m_clipShieldEffect.stop();
				else m_clipShieldEffect.play();
			}
			
			if( m_playerPerkEffect.visible )
			{
				if( pause ) m_playerPerkEffect.stop();
				else m_playerPerkEffect.play();
			}
				
			// An open popup, held in m_popup by the base screen, is paused along with the effects.
			if( m_popup != null )
			{
				m_popup.SetPause(pause);
			}			
		}
		
		protected override void OnOverControl(GuiControl control)
		{
			Game.AudioManager.instance.PlaySound("snd_lru_interface_over",2);
		}
		
		protected override void OnClickControl(GuiControl control)
		{
			if( control.name == "btnPause" )
			{
				Game.AudioManager.instance.PlaySound("snd_lru_interface_pause",2);
				// The pause popup is added through GuiGame.instance rather than through this
				// screen's own popup slot.
				GuiGame.instance.AddPopup(typeof(GuiPopupPause), "Swf/lru_combatsim_gui.swf:mcGuiPopupsPause");
			}
			else if( control.name == "btnSkip" )
			{
				// Clicks are ignored unless the level reports a cutscene in progress, whatever
				// mode the HUD is in.
				if( GuiGame.instance.game.level.isInCutScene )
				{
					Game.AudioManager.instance.PlaySound("snd_lru_interface_next",2);
					GuiGame.instance.game.level.SkipCutscene();
				}
			}
		}
		
		public override void Update(float dt)
		{
			// This ends the one-shot shield flash started by SetCountShield before the base update
			// runs.
			if( m_clipShieldEffect.visible && m_clipShieldEffect.currentFrame == m_clipShieldEffect.totalFrames )
			{
				m_clipShieldEffect.stop();
				m_clipShieldEffect.visible = false;
			}
			
			base.Update(dt);
		}
		
		public override void Free()
		{
			// Only the three clips added in the constructor are removed from the display list; the
			// clips found with GetChild belong to the screen clip and are only dropped.
			clip.removeChild(m_clipFxDangerWeak);
			m_clipFxDangerWeak = null;
			clip.removeChild(m_clipFxDangerStrong);
			m_clipFxDangerStrong = null;
			clip.removeChild(m_clipFxGlitchBar);
			m_clipFxGlitchBar = null;
			m_clipShieldEffect = null;
			m_playerEnergyBar = null;
			m_playerPowerBar = null;
			m_enemyEnergyBar = null;
			
			m_playerPerkIcon = null;
			
			for( int i=m_iconsUpgrades.Length-1;i>=0;--i)
			{
				m_iconsUpgrades[i] = null;
			}
			m_iconsUpgrades = null;
			
			base.Free();
			// The instance is cleared last, after the base screen has been freed.
			instance = null;
		}
		
	}
}
