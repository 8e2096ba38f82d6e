/*
 * Shows a paused character picker with four buttons, arrow clips and health bars, and switches the
 * player's character when it closes. The choice lives in m_indexCharSelected, where 0 to 3 index
 * both m_btnCharacters and m_arrowCharacters and 4 means nothing is selected; SetCharSelected
 * moves it and updates both clips. Mouse hover is tracked in m_clipCharOver so that a click can
 * find the button index, while arrow keys select on press and confirm on release. Closing goes
 * through OnLastFrame, which drops the popup, unpauses the game and maps the index to a
 * Game.Player id.
 */
using pumpkin.display;
using Gui.controls;
using Game;

namespace Gui
{
	class GuiPopupSelectCharacter : GuiScreen
	{
		private const int INDEX_CHAR_ADAM = 0;
		private const int INDEX_CHAR_BREE = 1;
		private const int INDEX_CHAR_CHASE = 2;
		private const int INDEX_CHAR_LEO = 3;
		/// <summary>
		/// Doubles as the no-selection marker; it equals TOTAL_CHARACTERS, one past the last button
		/// index.
		/// </summary>
		private const int INDEX_CHAR_EMPTY = 4;
		private const int TOTAL_CHARACTERS = 4;
		
		protected MovieClip[] m_btnCharacters;
		protected string[] m_arrowCharacters;
		protected int m_indexCharSelected;

		private MovieClip m_clipCharOver;
		private bool m_isLeoEnabled;

		public GuiPopupSelectCharacter(string nameClip, int x = 0, int y = 0)
			: base(nameClip)
		{
			// Starts empty so the SetCharSelected call at the end of the constructor has no
			// previous selection to restore.
			m_indexCharSelected = INDEX_CHAR_EMPTY;
			m_btnCharacters = new MovieClip[TOTAL_CHARACTERS] { GetChild<MovieClip>("btnCharAdam"), 
												 GetChild<MovieClip>("btnCharBree"), 
												 GetChild<MovieClip>("btnCharChase"), 
												 GetChild<MovieClip>("btnCharLeo") };
			m_arrowCharacters = new string[TOTAL_CHARACTERS] { "btnArrowAdam",
												"btnArrowBree",
												"btnArrowChase",
												"btnArrowLeo" };

			AddControl("text", "mcTextTitle", "", "STR_SELECT_TITLE");

			m_isLeoEnabled = Game.GameDemo.IsLeoUnlocked();

			MovieClip selector = null;
			for( int i = TOTAL_CHARACTERS-1; i >= 0; i-- )
			{
				// The last slot is Leo: while locked it shows the disabled frame and gets no mouse
				// listeners, so it can't be hovered or picked.
				if( i == TOTAL_CHARACTERS-1 && !m_isLeoEnabled )
				{
					m_btnCharacters[i].gotoAndStop("disable");
					continue;
				}

				selector = m_btnCharacters[i].getChildByName<MovieClip>("mcCollision");
				selector.addEventListener(pumpkin.events.MouseEvent.MOUSE_ENTER, OnCharacterOver);
				selector.addEventListener(pumpkin.events.MouseEvent.MOUSE_LEAVE, OnCharacterLeave);
				selector.addEventListener(pumpkin.events.MouseEvent.MOUSE_DOWN, OnCharacterSelected);
				m_btnCharacters[i].gotoAndStop("on");
			}

			MovieClip btnArrow = null;
			for( int i = TOTAL_CHARACTERS-1; i >= 0; i-- )
			{
				btnArrow = GetChild<MovieClip>(m_arrowCharacters[i]);
				btnArrow.gotoAndStop("normal");
			}

			// Health factors are scaled to a frame number and truncated; for example 0.756 gives
			// 75.6 and therefore frame 75.
			int healthFactor = (int) (100f * GuiGame.instance.game.GetPlayerHealthFactor(Game.Player.ADAM));
			clip.getChildByName<MovieClip>("mcPlayerEnergyBarAdam").gotoAndStop(healthFactor);

			healthFactor = (int) (100f * GuiGame.instance.game.GetPlayerHealthFactor(Game.Player.BREE));
			clip.getChildByName<MovieClip>("mcPlayerEnergyBarBree").gotoAndStop(healthFactor);

			healthFactor = (int) (100f * GuiGame.instance.game.GetPlayerHealthFactor(Game.Player.CHASE));
			clip.getChildByName<MovieClip>("mcPlayerEnergyBarChase").gotoAndStop(healthFactor);

			healthFactor = (int) (100f * GuiGame.instance.game.GetPlayerHealthFactor(Game.Player.LEO));
			clip.getChildByName<MovieClip>("mcPlayerEnergyBarLeo").gotoAndStop(healthFactor);

			// idPlayer is used directly as a button index; a value outside 0 to 4 is rejected and
			// leaves nothing selected.
			SetCharSelected(Game.GameDemo.idPlayer);
			GuiGame.instance.OnPause(true);
		}

		public bool SetCharSelected(int indexChar)
		{
			// Accepts 0 to 4, where 4 clears the selection without marking any button.
			if( indexChar < 0 || indexChar > INDEX_CHAR_EMPTY )
				return false;

			if( m_indexCharSelected != INDEX_CHAR_EMPTY )
			{
				GetChild<MovieClip>(m_arrowCharacters[m_indexCharSelected]).gotoAndStop("normal");
				m_btnCharacters[m_indexCharSelected].gotoAndStop("on");
			}

			m_indexCharSelected = indexChar;

			if( m_indexCharSelected != INDEX_CHAR_EMPTY )
			{
				GetChild<MovieClip>(m_arrowCharacters[m_indexCharSelected]).gotoAndStop("down");
				m_btnCharacters[m_indexCharSelected].gotoAndStop("select");
			}

			return true;
		}

		protected void OnCharacterOver(pumpkin.events.CEvent ev)
		{
			// The listeners sit on each button's mcCollision child, so its parent is the character
			// button clip itself.
			MovieClip mcChar = ((ev.currentTarget as MovieClip).parent as MovieClip);
			m_clipCharOver = mcChar;
			mcChar.gotoAndStop("over");
		}

		protected void OnCharacterLeave(pumpkin.events.CEvent ev)
		{
			MovieClip mcChar = ((ev.currentTarget as MovieClip).parent as MovieClip);
			// A leave event from a clip other than the tracked one is ignored, so a late leave
			// event can't reset the newly hovered button.
			if( mcChar == m_clipCharOver )
			{
				// return to state "select" if this is the character selected
				if( m_btnCharacters[m_indexCharSelected] == m_clipCharOver )
					m_clipCharOver.gotoAndStop("select");
				else
					m_clipCharOver.gotoAndStop("on");
				m_clipCharOver = null;
			}
		}

		protected void OnCharacterSelected(pumpkin.events.CEvent ev)
		{
			Game.AudioManager.instance.PlaySound("snd_lru_interface_next");
			// With no hovered clip nothing changes, and the popup closes with the current
			// selection.
			if( m_clipCharOver != null )
			{
				// Finds the index of the hovered clip; the popup then closes at once by calling
				// OnLastFrame directly, with no closing transition.
				for( int i = m_btnCharacters.Length-1; i >= 0; --i ) 
					if( m_btnCharacters[i] == m_clipCharOver )
					{
						SetCharSelected(i);
						break;
					}
			}

			// close this popup
			OnLastFrame();
		}

		protected override void OnOverControl(GuiControl control)
		{
			Game.AudioManager.instance.PlaySound("snd_lru_interface_over");
		}

		protected override void OnClickControl(GuiControl control)
		{
			Game.AudioManager.instance.PlaySound("snd_lru_interface_next");
			base.OnClickControl(control);

			SetState(ST_TRANSITION_END);
		}
		
		protected override void OnLastFrame()
		{
			// Stays -1 for the empty marker, so closing without a selection keeps the current
			// character.
			int indexChar = -1;
			switch (m_indexCharSelected)
			{
				case INDEX_CHAR_ADAM:
					indexChar = Game.Player.ADAM;
					break;
				case INDEX_CHAR_BREE:
					indexChar = Game.Player.BREE;
					break;
				case INDEX_CHAR_CHASE:
					indexChar = Game.Player.CHASE;
					break;
				case INDEX_CHAR_LEO:
					indexChar = Game.Player.LEO;
					break;
			}

			// The popup is dropped and the game unpaused before the character changes.
			screenParent.DropPopup();
			GuiGame.instance.OnPause(false);
			if( indexChar >= 0 )
				GuiGame.instance.game.ChangePlayerCharacter(indexChar);
		}

		public override void Update(float dt)
		{
			// key events
			if( UnityEngine.Input.anyKeyDown )
			{
				// A key press selects a character: Left is Adam, Up is Bree, Right is Chase, and
				// Down is Leo only when unlocked; C or Escape close with the current selection.
				int keySelected = -1;
				if( UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.LeftArrow) )
					keySelected = INDEX_CHAR_ADAM;
				else if( UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.RightArrow) )
					keySelected = INDEX_CHAR_CHASE;
				else if( UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.UpArrow) )
					keySelected = INDEX_CHAR_BREE;
				else if( UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.DownArrow) && m_isLeoEnabled )
					keySelected = INDEX_CHAR_LEO;

				if( keySelected >= 0 )
					SetCharSelected(keySelected);
				else if( UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.C) || UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape) )
				{
					// close this popup
					Game.AudioManager.instance.PlaySound("snd_lru_interface_next");
					OnLastFrame();
				}
			}
			else
			{
				// Releasing the arrow of the character already selected confirms and closes, so
				// pressing and releasing Up selects Bree and then closes with Bree.
				int keySelected = -1;
				if( UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.LeftArrow) )
					keySelected = INDEX_CHAR_ADAM;
				else if( UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.RightArrow) )
					keySelected = INDEX_CHAR_CHASE;
				else if( UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.UpArrow) )
					keySelected = INDEX_CHAR_BREE;
				else if( UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.DownArrow) && m_isLeoEnabled )
					keySelected = INDEX_CHAR_LEO;

				if( keySelected >= 0 && m_indexCharSelected == keySelected )
				{		
					// close this popup
					Game.AudioManager.instance.PlaySound("snd_lru_interface_next");
					OnLastFrame();
				}
			}
			
			// updates parent
			base.Update(dt);
		}
		
		public override void Free()
		{
			MovieClip selector = null;
			for( int i = TOTAL_CHARACTERS-1; i >= 0; i-- )
			{
				// Skips the same Leo slot as the constructor, using the m_isLeoEnabled value read
				// there, so listeners are removed only where they were added.
				if( i == TOTAL_CHARACTERS-1 && !m_isLeoEnabled )
					continue;

				selector = m_btnCharacters[i].getChildByName<MovieClip>("mcCollision");
				selector.removeEventListener(pumpkin.events.MouseEvent.MOUSE_ENTER, OnCharacterOver);
				selector.removeEventListener(pumpkin.events.MouseEvent.MOUSE_LEAVE, OnCharacterLeave);
				selector.removeEventListener(pumpkin.events.MouseEvent.MOUSE_DOWN, OnCharacterSelected);
			}

			m_btnCharacters = null;
			m_arrowCharacters = null;
			base.Free();
		}
	}
}
