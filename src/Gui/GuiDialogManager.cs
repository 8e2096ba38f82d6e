/*
 * Plays a DialogData conversation as a chain of popup dialogs on the game HUD, one message at a
 * time. Each popup's completion callback advances to the next message, and after the last one the
 * manager clears its state and calls the game's OnEndDialog.
 */
using System;
using Game;
using Gui.controls;
using pumpkin.display;
using pumpkin.tweener;
using UnityEngine;

namespace Gui
{
	public class GuiDialogManager
	{
		protected GameDemo m_game; //!< Pointer to game
		
		protected DialogData m_currentDialogData;
		protected int m_currentMessageIndex;
		
		//! Constructor
		public GuiDialogManager(GameDemo game)
		{
			m_game = game;
		}
		
		public void ShowDialog(DialogData data)
		{
			m_currentDialogData = data;
			m_currentMessageIndex = 0;
			// The data must hold at least one message.
			ShowMessageDialog(data.messagesData[m_currentMessageIndex]);
		}
		
		public void ShowMessageDialog(MessageData message)
		{
			string nameClip = "";
			if (message.toLeft)
				nameClip = "Swf/lru_combatsim_gui.swf:mcGuiPopupsDialogueLeft";
			else
				nameClip = "Swf/lru_combatsim_gui.swf:mcGuiPopupsDialogueRight";
			
			// AddPopup drops any previous popup, so each message replaces the one before it;
			// toLeft picks the clip for the speaker's side.
			m_game.hud.AddPopup( typeof(GuiPopupDialog), nameClip, 0, 0, GuiGame.instance.canvasGame );
			(m_game.hud.popup as GuiPopupDialog).SetMessageData(message.character, message.message, message.time, OnPopupDialogCompleted);
		}

		protected void OnPopupDialogCompleted()
		{
			if (m_currentDialogData != null)
			{
				if (m_currentMessageIndex+1 < m_currentDialogData.messagesData.Count)
				{
					m_currentMessageIndex++;
					ShowMessageDialog( m_currentDialogData.messagesData[m_currentMessageIndex] );
				}
				else
				{
					m_currentDialogData = null;
					m_currentMessageIndex = -1;
					m_game.OnEndDialog();
				}
			}
		}

		public void Update(float dt)
		{
			if (m_currentDialogData != null)
			{
				if (Input.GetKeyDown( KeyCode.Escape ))
					m_currentMessageIndex = m_currentDialogData.messagesData.Count;
			}
		}
		
		public void Free()
		{
			m_currentDialogData = null;
		}
	}
}
