/*
 * Control that shows a linked library symbol as a child of its root clip, replaceable at run time,
 * with pause and frame-label control over that child.
 */
using pumpkin.display;

namespace Gui.controls
{
	internal class GuiClip: GuiControl 
	{
		protected string m_clipName;
		
		public GuiClip(MovieClip clip, string linkedSymbol) : base(clip)
		{
			ChangeClip(linkedSymbol);
			type = TYPE_CLIP;
		}

		public void ChangeClip(string clipName) {
			m_clipName = clipName;
			ChangeChild(m_clipName);
		}

		public void ChangeChild(string idChild) {
			if (m_child != null) {
				m_clip.removeChild(m_child);
			}
			// The new child is built from the swf of the root clip's parent, so m_clip must sit
			// under a MovieClip parent.
			m_child = new MovieClip((m_clip.parent as MovieClip).swfUri.swf, idChild);
			m_clip.addChild(m_child);
			// The new child takes over the control's current visibility.
			m_child.visible = m_visible;
		}

		public void SetPause(bool pause) {
			if (pause) {
				(m_child as MovieClip).stop();
			}
			else {
				(m_child as MovieClip).play();
			}
		}

		public void GotoAndStop(string label) {
			(m_child as MovieClip).gotoAndStop(label);
		}

		public T GetChildByName<T>(string name) where T: DisplayObject {
			return m_child.getChildByName<T>(name);
		}


	}
}
