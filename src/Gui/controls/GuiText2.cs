/*
 * Control that shows a linked symbol containing a "txtInfo" text field, localizes it by text id,
 * and keeps its field reference in step when the symbol is swapped.
 */
using pumpkin.display;
using pumpkin.text;

namespace Gui.controls
{
	internal class GuiText2: GuiControl
	{
		protected string m_textId;
		protected TextField m_textField;
		protected string m_clipName;

		public GuiText2(MovieClip clip, string linkedSymbol, string textId = "") : base(clip)
		{
			ChangeClip(linkedSymbol);
			m_textId = textId;
			m_textField = m_child.getChildByName<TextField>("txtInfo");
			// Mouse input is turned off on the field so it does not catch clicks meant for the
			// clip below.
			m_textField.mouseEnabled = false;
			m_textField.mouseChildrenEnabled = false;
			// An empty text id leaves the field with the symbol's own text.
			if(m_textId.Length > 0) {
				GuiManager.instance.LocalizeTextField(m_textField, m_textId);
			}
			type = TYPE_TEXT_2;
		}
	
		public void ChangeClip(string clipName) {
			m_clipName = clipName;
			ChangeChild(m_clipName);
		}
		
		public void ChangeChild(string idChild) {
			if (m_child != null) {
				m_clip.removeChild(m_child);
			}
			m_child = new MovieClip((m_clip.parent as MovieClip).swfUri.swf, idChild);
			m_clip.addChild(m_child);
			m_child.visible = m_visible;
			// SetText writes to the new child's field, not to the removed one.
			m_textField = m_child.getChildByName<TextField>("txtInfo");
		}

		public void SetText(string textId, string addText = "") {
			// The extra text is passed to localization along with the id, and the id is stored for
			// later use.
			GuiManager.instance.LocalizeTextField(m_textField, textId, addText);
			m_textId = textId;
		}
		
 		public override void Free()
		{
			m_textField = null;
			
			base.Free();
		}
	}
}
