/*
 * Wraps a child clip's "txtInfo" TextField, localized through GuiManager. The control offers plain
 * text, a blink mode that toggles a trailing underscore every 600 units of dt, and a typewriter
 * mode that reveals the text word by word and character by character. Update drives both modes
 * through their timers, and a timer below zero means that mode is off.
 */
using System;
using pumpkin;
using pumpkin.text;
using pumpkin.events;
using pumpkin.display;

using Obnotia.Core;




namespace Gui.controls
{
	internal class GuiText : GuiControl
	{
		protected string m_textId;
		protected TextField m_textField;

		//typewriter mode
		protected float m_timeCharacter;
		protected float m_timeSpace;
		/// <summary>
		/// Counts down to the next typewriter step; -1 means the typewriter is off.
		/// </summary>
		protected float m_timerWriting;


		//autofade mode
		protected float m_timerBlink;
		protected bool m_blinkOn;


		//internal use
		protected string[] m_textWords;
		protected string m_originalText;
		protected int m_indexWord;
		protected int m_indexWordCharacter;


		//-----------------------------------------------------------

		//properties
		public string text
		{
			get{return m_textField.text;}
			set{SetText(value);}
		}



		//Constructors
		public GuiText(MovieClip clip, string linkedSymbol, string textId="") : base(clip)
		{

			//Save text ID
			m_textId = textId;


			//Find the symbol
			m_child = m_clip.getChildByName<MovieClip>(linkedSymbol);
			if (m_child!=null)
			{
				//-- Text field --
				m_textField = m_child.getChildByName<TextField>("txtInfo");
		
				if(m_textField!=null)
				{
					//props
					m_textField.mouseEnabled =false;
					m_textField.mouseChildrenEnabled=false;
	
					//set if
					if(m_textId.Length > 0)
						GuiManager.instance.LocalizeTextField(m_textField, m_textId);
				}
				else
				{
					SApplication.Error("GuiText::GuiText() - The clip '"+linkedSymbol+"' does not have a child 'txtInfo' of type TextField ");
				}
			}
			else
			{
				SApplication.Error("GuiText::GuiText() - Linked symbol not found: '"+linkedSymbol+"'.");
			}



			//values
			m_timerWriting	= -1;
			m_timerBlink = -1.0f;
			m_blinkOn = false;

			//typewriter
			m_timeCharacter = 0;
			m_timeSpace = 0;

			//name
			name = linkedSymbol;
			type = TYPE_TEXT;
		}








		//---------------------- TEXTS ----------------------
		public string GetTextId()
		{
			return m_textId;
		}


		public void SetText(string textId, string addText="", bool blink=false)
		{
			// Both timers are reset to -1, so any call cancels a running typewriter or blink.
			GuiManager.instance.LocalizeTextField(m_textField, textId, addText);
			m_textId = textId;
			m_timerBlink = -1.0f;
			m_timerWriting = -1.0f;

			if(blink)
			{
				// Saved after localization, so the blink compares lengths against the final
				// localized text.
				m_originalText = m_textField.text;
				m_blinkOn = false;
				m_timerBlink = 0;
			}
		}

		/// <summary>
		/// The default delays, 60 per character and 150 between words, are in the same units as dt.
		/// The text is localized once, split on single spaces, and the field is cleared so Update
		/// can rebuild it.
		/// </summary>
		public void SetTextProgressively(string textId, string addText="", float timeCharacter=60.0f, float timeSpace=150.0f)
		{
			//Set text once
			SetText(textId, addText);

			//Save TW info
			m_timeCharacter = timeCharacter;
			m_timeSpace = timeSpace;


			//start timers
			m_blinkOn = true;
			m_timerWriting = 0;
			m_timerBlink = 0;

			m_originalText = m_textField.text;
			m_textWords = m_textField.text.Split(' ');
			m_indexWord = 0;
			m_indexWordCharacter = 0;
			m_textField.text = "";
		}




		//----------------------- UPDATES ----------------------
		public override void Update (float dt)
		{
			//Blinking
			if(m_timerBlink >= 0)
			{
				m_timerBlink -= dt;
				if(m_timerBlink <= 0)
				{
					m_blinkOn = !m_blinkOn;
					// Each blink phase lasts 600 units of dt.
					m_timerBlink = 600;
				}
			}

			//Typewriter
			if(m_timerWriting >= 0)
			{
				// The whole text is rebuilt on every step. Example: for the words "Hi" and "you",
				// the steps show "H", then "Hi", then after m_timeSpace "Hi y", and so on, each
				// with "_" while the blink is on.
				m_timerWriting -= dt;
				if(m_timerWriting <= 0)
				{
					m_textField.text = "";
					//print everyick including last phrase till current character
					for(int i=0; i<m_indexWord; i++)
					{
						m_textField.text += m_textWords[i] + " ";
					}

					//print last phrase
					m_textField.text += m_textWords[m_indexWord].Substring(0, Math.Min(m_indexWordCharacter+1, m_textWords[m_indexWord].Length));

					//blinking?
					if(m_blinkOn)
					{
						m_textField.text += "_";
					}

					//next character?
					if(m_indexWordCharacter+1 < m_textWords[m_indexWord].Length)
					{
						m_indexWordCharacter++;
						m_timerWriting = m_timeCharacter;
					}
					//next phrase?
					else if(m_indexWord+1 < m_textWords.Length)
					{
						m_indexWord++;
						m_indexWordCharacter = 0;
						m_timerWriting = m_timeSpace;
					}
					//End!
					else
					{
						m_timerWriting = -1;
					}
				}
			}
			//Blinking only
			else if(m_timerBlink >= 0)
			{
				if(m_blinkOn)
				{
					if(m_originalText.Length == m_textField.text.Length)
					{
						m_textField.text += "_";
					}
				}
				else
				{
					if(m_originalText.Length != m_textField.text.Length)
					{
						m_textField.text = m_originalText;
					}
				}
			}

			base.Update(dt);
		}



		public override void Free ()
		{
			m_textField = null;
			base.Free ();
		}
	}
}
