/*
 * Runs the title screen: it plays the title music and shows either Play, or New and Continue,
 * depending on whether any level has been played. It also places optional title and logo textures
 * and one of two tagged 3D character groups. Button clicks open register, reset-confirm or
 * secret-code popups, hiding the characters while a popup is open and showing them again from the
 * popup callbacks. Leaving goes through SetState(ST_TRANSITION_END), and OnLastFrame loads the lab
 * scene at character selection, or at the cutscene when no level has been played.
 */
using System;
using pumpkin.display;
using Gui.controls;

namespace Gui
{
	class GuiMainMenu : GuiScreen
	{
		public GuiMainMenu(string nameClip) : base(nameClip)
		{
			SetMainFrame(15);

			Game.AudioManager.instance.PlaySound("lru_mus_titlecard", 2);
			
			AddControl("button", "btnPlay");
	        AddControl("text", "mcTextPlay", "", "STR_MM_PLAY");
	   		AddControl("button", "btnNew");
	        AddControl("text", "mcTextNew", "", "STR_MM_NEWGAME");
	   		AddControl("button", "btnContinue");
	        AddControl("text", "mcTextContinue", "", "STR_MM_CONTINUE");
			AddControl("button", "btnCode");
	        AddControl("text", "mcTextCode", "", "STR_MM_SECRETCODE");
			
			// A positive max-level register means progress exists, so Play is replaced by New and
			// Continue; with no progress only Play is shown.
			if( Game.Stats.instance.GetRegister(Game.Stats.REG_MAX_LEVEL_PLAYED) > 0 )
			{
				GetControl("btnPlay").visible = false;
				GetControl("mcTextPlay").visible = false;
			}
			else
			{
				GetControl("btnNew").visible = false;
				GetControl("mcTextNew").visible = false;
				GetControl("btnContinue").visible = false;
				GetControl("mcTextContinue").visible = false;
			}
			
			// The secret code button appears only when the demo settings enable code entry.
			if( !Game.GameDemo.settings.enterCodeEnabled )
			{
				GetControl("btnCode").visible = false;
				GetControl("mcTextCode").visible = false;
			}
			
			Game.GameDemo.ResetCheats();
			
			m_externalTitle = null;
			// The title and logo textures are optional; when one is missing its field stays null,
			// and Free checks for that before detaching.
			UnityEngine.Texture2D texture = GuiManager.instance.loaderManager.GetTextureData("labrats_title");
			if( texture != null )
			{
				m_externalTitle = new Sprite();
				// The whole texture (UV 0..1) is drawn at its own pixel size, so a 512 by 128
				// texture fills a 512 by 128 rectangle.
				m_externalTitle.graphics.drawRectUV(texture, new UnityEngine.Rect(0.0f, 0.0f, 1.0f, 1.0f), new UnityEngine.Rect(0, 0, texture.width, texture.height));
				GetChild<pumpkin.display.MovieClip>("mcExternalTitle").addChild(m_externalTitle);
			}
		
			m_externalLogo = null;
			texture = GuiManager.instance.loaderManager.GetTextureData("labrats_logo");
			if( texture != null )
			{
				m_externalLogo = new Sprite();
				m_externalLogo.graphics.drawRectUV(texture, new UnityEngine.Rect(0.0f, 0.0f, 1.0f, 1.0f), new UnityEngine.Rect(0, 0, texture.width, texture.height));
				GetChild<pumpkin.display.MovieClip>("mcExternalLogo").addChild(m_externalLogo);
			}
			
			UnityEngine.GameObject[] characters = UnityEngine.GameObject.FindGameObjectsWithTag("Player");
			m_charactersWithLeo = null;
			m_charactersWithOutLeo = null;
			// Exactly two Player-tagged objects are paired up: the one whose name contains _woleo
			// is the group without Leo, and the other is the group with him.
			if( characters.Length == 2 )
			{
				if( characters[0].name.Contains("_woleo") )
				{
					m_charactersWithOutLeo = characters[0];
					m_charactersWithLeo = characters[1];
				}
				else
				{
					m_charactersWithOutLeo = characters[1];
					m_charactersWithLeo = characters[0];
				}
			}
			
			ShowCharacters(true);
		}
		
		private void ShowCharacters(bool show)
		{
			// Showing activates one group, chosen by whether Leo is unlocked, while hiding
			// deactivates both. Each popup path hides both groups first, and its callback shows
			// them again.
			if( show )
			{
				m_charactersWithLeo.SetActive(Game.GameDemo.IsLeoUnlocked());
				m_charactersWithOutLeo.SetActive(!Game.GameDemo.IsLeoUnlocked());
			}
			else
			{
				m_charactersWithLeo.SetActive(false);
				m_charactersWithOutLeo.SetActive(false);
			}
		}
		
		protected override void OnInit()
		{
		}
		
		public override void OnEndTransitionScene()
		{
			SetState(ST_TRANSITION_INIT);
		}
		
		protected override void OnOverControl(GuiControl control)
		{
			Game.AudioManager.instance.PlaySound("snd_lru_interface_over",2);
		}
		
		protected override void OnClickControl(GuiControl control)
		{
			if (control.name == "btnPlay" || control.name == "btnContinue")
			{
				Game.AudioManager.instance.PlaySound("snd_lru_interface_play",2);
				// With settings.wsEnabled on, Play opens the register popup first, and both ok and
				// cancel lead to OnEndRegister, so the menu is left either way; Continue always
				// leaves directly.
				if( control.name == "btnPlay" && Game.GameDemo.settings.wsEnabled )
				{
					ShowCharacters(false);
					AddPopup(typeof(GuiPopupRegister), "Swf/lru_combatsim_content.swf:mcGuiPopupsRegister");
					(m_popup as GuiPopupRegister).callbackOk = OnEndRegister;
					(m_popup as GuiPopupRegister).callbackCancel = OnEndRegister;
				}
				else
				{
					SetState(ST_TRANSITION_END);
				}
			}
			else if( control.name == "btnNew" )
			{
				ShowCharacters(false);
				Game.AudioManager.instance.PlaySound("snd_lru_interface_next",2);
				// Starting a new game asks for confirmation first, because confirming runs
				// OnResetData, which clears stats and achievements.
				AddPopup(typeof(GuiPopupConfirm), "Swf/lru_combatsim_content.swf:mcGuiPopupConfirm");
				(m_popup as GuiPopupConfirm).SetTitle("STR_RESETDATA_TITLE");
				(m_popup as GuiPopupConfirm).callbackConfirm = OnResetData;
				(m_popup as GuiPopupConfirm).callbackCancel = OnCancelReset;
			}
			else if (control.name == "btnCode")
			{
				ShowCharacters(false);
				Game.AudioManager.instance.PlaySound("snd_lru_interface_next",2);
				AddPopup(typeof(GuiPopupSecretCode), "Swf/lru_combatsim_content.swf:mcGuiPopupsSecretCode");
				(m_popup as GuiPopupSecretCode).callbackEnd = OnSecretCode;
			}
		}
		
		protected void OnResetData()
		{
			Game.Stats.instance.CleanData();
			Game.Achievements.instance.CleanData();
			// When wsEnabled is on, the register popup follows the reset, and the characters stay
			// hidden until its callback restores them and leaves the menu.
			if( Game.GameDemo.settings.wsEnabled )
			{
				AddPopup(typeof(GuiPopupRegister), "Swf/lru_combatsim_content.swf:mcGuiPopupsRegister");
				(m_popup as GuiPopupRegister).callbackOk = OnEndRegister;
				(m_popup as GuiPopupRegister).callbackCancel = OnEndRegister;
			}
			else
			{
				ShowCharacters(true);
				SetState(ST_TRANSITION_END);
			}
		}
		
		protected void OnCancelReset()
		{
			ShowCharacters(true);
		}

		protected void OnSecretCode()
		{
			ShowCharacters(true);
		}
		
		protected void OnEndRegister()
		{
			ShowCharacters(true);
			SetState(ST_TRANSITION_END);
		}
		
		public override void OnPressSkipScreen()
		{
			base.OnPressSkipScreen();
			
			// Skipping the screen hands the Play control to the click handler, even when Play is
			// hidden because progress exists, so with wsEnabled on it opens the register popup
			// instead of leaving at once.
			OnClickControl(GetControl("btnPlay"));
		}
		
		protected override void OnLastFrame()
		{
			// The lab scene opens at character selection once any level has been played, and at
			// the cutscene otherwise.
			int next = GuiManager.SC_SELECTCHARACTER;
			if( Game.Stats.instance.GetRegister(Game.Stats.REG_MAX_LEVEL_PLAYED) <= 0 )
				next = GuiManager.SC_CUTSCENE;
			
			GuiManager.instance.LoadScene("GuiLabScene", next);
		}
		
		public override void Free()
		{
			if( m_externalTitle != null )
			{
				GetChild<pumpkin.display.MovieClip>("mcExternalTitle").removeChild(m_externalTitle);
				m_externalTitle = null;
			}
			if( m_externalLogo != null )
			{
				GetChild<pumpkin.display.MovieClip>("mcExternalLogo").removeChild(m_externalLogo);
				m_externalLogo = null;
			}

			// The character groups are deactivated before their references are dropped, and the
			// base screen is freed last.
			if( m_charactersWithLeo != null )
			{
				m_charactersWithLeo.SetActive(false);
				m_charactersWithLeo = null;
			}
			
			if( m_charactersWithOutLeo != null )
			{
				m_charactersWithOutLeo.SetActive(false);
				m_charactersWithOutLeo = null;
			}
			
			base.Free();
		}
		
		/// <summary>
		/// The two character groups found by tag; both stay null unless exactly two Player objects
		/// exist.
		/// </summary>
		private UnityEngine.GameObject m_charactersWithLeo;
		private UnityEngine.GameObject m_charactersWithOutLeo;
		
		/// <summary>
		/// Sprites that hold the optional title and logo textures; each is null when its texture
		/// was not loaded.
		/// </summary>
		private Sprite m_externalTitle;
		private Sprite m_externalLogo;
	}
}
