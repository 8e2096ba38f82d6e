using pumpkin.display;
using pumpkin.text;

namespace Gui.controls
{
	public class GuiControl
	{
		public const string TYPE_CLIP 			= "clip";
		public const string TYPE_BUTTON 		= "button";
		public const string TYPE_TEXT 			= "text";
		public const string TYPE_TEXT_2 		= "text_2";
		
		public const int STATE_NORMAL			= 1;
		public const int STATE_OVER				= 2;
		public const int STATE_DOWN				= 3;
		public const int STATE_DISABLED			= 4;
		public const int STATE_SELECTED			= 5;

		public string name;
		public string type;

		// Event call callbacks:
		public delegate void ClickCallback(GuiControl control);
		public ClickCallback OnClick;
		public ClickCallback OnOver;

		protected MovieClip m_clip;				// Root clip of the complete control
		protected bool      m_enabled;
		protected bool      m_visible;
		protected bool      m_eventsEnabled;

		protected int 		m_state;
		protected DisplayObject m_child;		// Child control contained in the complete control

		public GuiControl(MovieClip clip)
		{
			m_clip = clip;
			m_child = null;
			m_enabled = true;
			m_visible = true;
			m_eventsEnabled = true;
			m_state = STATE_NORMAL;
		}

		// We need x and y position, some graphic manipulation frameworks may require this info:
		public float x {
			get { return (m_child != null) ? m_child.x : 0.0f; }
		}

		public float y {
			get { return (m_child != null) ? m_child.y : 0.0f; }
		}

		public virtual bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public virtual bool eventsEnabled
		{
			get { return m_eventsEnabled; }
			set { m_eventsEnabled = value; }
		}

		public bool visible
		{
			get { return m_visible; }
			set 
			{ 
				m_visible = value;
				if(m_child != null) {
					// The child is only written when its visibility differs.
					if(m_child.visible != m_visible) {
						m_child.visible = value;
					}
				}
			}
		}

		protected virtual void SetState(int state)
		{
			m_state = state;
		}

		public int GetState()
		{
			return m_state;
		}
		
		public void OnControlOver(GuiControl control)
		{
			// Fire callback if defined:
			if(OnOver != null)
				OnOver(control);
		}

		public void OnControlClicked(GuiControl control)
		{
			// Fire callback if defined:
			if(OnClick != null)
				OnClick(control);
		}

		// Update the visibility only if a visibility changes has been done:
		public virtual void UpdateVisibility()
		{
			if(m_child != null) {
				if(m_visible != m_child.visible) {
					m_child.visible = m_visible;
				}
			}
		}

		public virtual void Update(float dt)
		{
		}

		public virtual void Free()
		{
			m_clip = null;
			m_child = null;
		}
	}
}
