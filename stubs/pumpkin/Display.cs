// Stand-in for the uniSWF plug-in: the display tree (pumpkin.display) below the one stage
using System.Collections.Generic;
using UnityEngine;
using pumpkin.events;

namespace pumpkin.display
{
	public class DisplayObject : EventDispatcher
	{
		public string name = "";
		public float x;
		public float y;
		public float width;
		public float height;
		public bool visible = true;

		public DisplayObjectContainer parent { get; internal set; }

		// The stage this object sits under, or null while it is not attached
		public Stage stage
		{
			get
			{
				DisplayObject top = this;
				while (top.parent != null)
					top = top.parent;
				return top as Stage;
			}
		}

		// The first child of that name, or null when there is none or it is of another type
		public T getChildByName<T>(string name) where T : DisplayObject
		{
			DisplayObjectContainer container = this as DisplayObjectContainer;
			if (container != null)
			{
				foreach (DisplayObject child in container.m_children)
				{
					if (child.name == name)
						return child as T;
				}
			}
			return null;
		}
	}

	public class DisplayObjectContainer : DisplayObject
	{
		internal List<DisplayObject> m_children = new List<DisplayObject>();

		public int numChildren
		{
			get { return m_children.Count; }
		}

		public DisplayObject getChildAt(int index)
		{
			return m_children[index];
		}

		public void addChild(DisplayObject child)
		{
			if (child.parent != null)
				child.parent.removeChild(child);
			m_children.Add(child);
			child.parent = this;
		}

		public void removeChild(DisplayObject child)
		{
			if (m_children.Remove(child))
				child.parent = null;
		}

		public void removeChildAt(int index)
		{
			if (index < m_children.Count)
				removeChild(m_children[index]);
		}
	}

	public class Sprite : DisplayObjectContainer
	{
		public SpriteGraphics graphics = new SpriteGraphics();
	}

	// Nothing is drawn
	public class SpriteGraphics
	{
		public void drawRectUV(Texture texture, Rect uv, Rect rect)
		{
		}
	}

	public class Stage : DisplayObjectContainer
	{
		// The one stage of the run; the host may put a new one here to start clean
		public static Stage instance = new Stage();

		public DisplayObject focus;
		public float mouseX;
		public float mouseY;

		internal int m_lastFrame = -1;

		// One engine frame: every playing clip on the stage, at any depth, moves one frame
		public void Advance()
		{
			Advance(this);
		}

		private static void Advance(DisplayObjectContainer container)
		{
			foreach (DisplayObject child in container.m_children)
			{
				MovieClip clip = child as MovieClip;
				if (clip != null)
					clip.Step();
				DisplayObjectContainer inner = child as DisplayObjectContainer;
				if (inner != null)
					Advance(inner);
			}
		}
	}
}
