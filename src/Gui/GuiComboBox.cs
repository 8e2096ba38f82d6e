using System;
using Obnotia.Base;
using Obnotia.Events;
using Gui.controls;
using pumpkin.display;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// Fixed number of row buttons over a longer item list, scrolled with up/down buttons, a
	/// draggable bar or the mouse wheel.
	/// </summary>
	class GuiComboBox
	{
		public delegate void CallbackItem(string item);
		
		public CallbackItem OnSelectItem = null;
		
		protected MovieClip m_clip;
		protected GuiButton[] m_buttons;
		protected GuiText[] m_labels;
		protected GuiButton m_buttonUp;
		protected GuiButton m_buttonDown;
		protected MovieClip m_scrollBar;
		protected MovieClip m_clipBg;
		
		protected String[] m_items;
		
		protected int m_rowCount;
		protected int m_itemSelected;
		protected int m_firstItemIndex;
		protected bool m_sbarDragged;
		protected float m_sbarInitPosition;
		protected float m_sbarEndPosition;
		protected float[] m_sbarPositions;
		
		public bool visible
		{
			get  {return m_clip.visible;}
			set {m_clip.visible = value;}
		}
		
		// ==============================
		public GuiComboBox(MovieClip clip, int rows, string[] items)
		{
			// Initialization
			m_clip = clip;
			
			// Rows in combo box
			m_rowCount = rows;
			
			// Create all rows and init attributes
			m_buttons = new GuiButton[m_rowCount];
			m_labels = new GuiText[m_rowCount];
			for( int i=0 ; i<m_rowCount ; i++ )
			{
				m_buttons[i] = new GuiButton( m_clip, "btnCombo"+(i+1) );
				m_buttons[i].index = i;
				m_buttons[i].OnClick = OnClickControl;
	
				m_labels[i] = new GuiText( m_clip, "lblCombo"+(i+1), "STR_EMPTY" );
			}
			
			// Create buttons Up and Down
			m_buttonUp = new GuiButton( m_clip, "btnUp" );
			m_buttonUp.OnClick = OnClickControl;
			m_buttonUp.OnOver = OnOverControl;
			m_buttonUp.visible = false;
			m_buttonDown = new GuiButton( m_clip, "btnDown" );
			m_buttonDown.OnClick = OnClickControl;
			m_buttonDown.OnOver = OnOverControl;
			m_buttonDown.visible = false;
			
			// Create movie clip Scroll Bar
			m_scrollBar = m_clip.getChildByName<MovieClip>( "mcScrollBar" );
			m_scrollBar.addEventListener( pumpkin.events.MouseEvent.MOUSE_DOWN, OnDownScrollBar );
			
			// Get the pointer of movie clip Bg
			m_clipBg = m_clip.getChildByName<MovieClip>( "mcBackground" );
			
			// Set the attributes
			m_itemSelected = -1;
			m_firstItemIndex = -1;
			m_sbarDragged = false;
			m_sbarInitPosition = m_scrollBar.y;
			// The end of the track leaves the same gap above the down button as the scroll bar's
			// start leaves below the up button.
			m_sbarEndPosition = m_buttonDown.y - (m_scrollBar.y-m_buttonUp.y);
			
			// Layout with init data
			SetItems( items );
		}
		
		// ==============================
		public void SetItems(string[] items)
		{
			// A selection made in the old list does not carry over to the new one.
			SetButtonSelected( m_itemSelected - m_firstItemIndex, false );
			m_itemSelected = -1;
			m_items = items;
			
			// Clear all rows
			for ( int i=0 ; i<m_buttons.Length ; i++ )
			{
				if (i < m_items.Length)
				{
					m_labels[i].SetText( "STR_EMPTY", m_items[i] );
					m_buttons[i].visible = true;
				}
				else
				{
					m_labels[i].SetText( "STR_EMPTY", "" );
					m_buttons[i].visible = false;
				}
			}
			
			// Layout and show
			m_firstItemIndex = 0;
			
			bool needScroll = (m_items.Length > m_buttons.Length);
			m_buttonDown.visible = needScroll;
			m_buttonUp.visible = needScroll;
			m_clipBg.visible = needScroll;
			m_scrollBar.visible = needScroll;
			
			// Layout position
			if (needScroll)
			{
				// One scroll bar stop per possible first visible item, e.g. 10 items in 4 rows
				// gives 7 stops (first index 0..6).
				m_sbarPositions = new float[m_items.Length-m_buttons.Length+1];
				// The track between init and end positions is split into equal slots and each stop
				// sits at a slot's centre, e.g. a 140 unit track with 7 stops gives 20 per slot
				// and stops at 10, 30, ... 130 past the start.
				float deltaScrollBarY = (m_sbarEndPosition-m_sbarInitPosition)/m_sbarPositions.Length;
				for ( int i=0 ; i<m_sbarPositions.Length ; i++ )
				{
					m_sbarPositions[i] = m_sbarInitPosition + (i+0.5f)*deltaScrollBarY;
				}
				m_scrollBar.y = m_sbarPositions[0];
			}
		}
		
		// ==============================
		public string GetItemSelected()
		{
			string selected = "";
			// -1 means nothing selected yet, which returns an empty string.
			if (m_itemSelected >= 0) selected = m_items[m_itemSelected];
			return selected;
		}
		
		// ==============================
		//! Test a point into the background
		public bool HitTest(float x, float y)
		{
			Rect rectBox = new Rect(m_clip.x+m_clipBg.x, m_clip.y+m_clipBg.y, m_clipBg.width, m_clipBg.height);
			return rectBox.Contains( new UnityEngine.Vector2(x, y) );
		}
		
		// ==============================
		private void SetButtonSelected(int indexButton, bool selected)
		{
			if (indexButton >= 0  &&  indexButton < m_rowCount)
			{
				m_buttons[indexButton].selected = selected;
			}
		}
		
		// ==============================
		//! Select an item in the combo box
		protected void SetItemSelected(int indexItem)
		{
			// Deselect the button of the old item
			SetButtonSelected( m_itemSelected - m_firstItemIndex, false );
			
			// Set item selected
			m_itemSelected = indexItem;
			
			// Select the button of the new item
			SetButtonSelected( m_itemSelected - m_firstItemIndex, true );
			
			// Callback
			if (OnSelectItem != null)
				OnSelectItem(m_items[m_itemSelected]);
		}
		
		// ==============================
		//! Move the items' indexs to Up
		protected bool DisplaceItemsToUp(int units=1)
		{
			if (m_firstItemIndex <= 0) return false;
			// Clamped so the first visible index never goes below zero.
			if (units > m_firstItemIndex) units = m_firstItemIndex;
			DisplaceItems( -units );
			return true;
		}
		
		// ==============================
		//! Move the items' indexs to Down
		protected bool DisplaceItemsToDown(int units=1)
		{
			// Items still hidden below the last row; scrolling down never passes the point where
			// the last item fills the bottom row.
			int units_down = m_items.Length - m_firstItemIndex - m_rowCount;
			if (units_down <= 0) return false;
			if (units > units_down) units = units_down;
			DisplaceItems( units );
			return true;
		}
		
		// ==============================
		protected void UpdateItems()
		{
			// Clear all rows
			for ( int i=0 ; i<m_buttons.Length ; i++ )
			{
				if (i < m_items.Length)
				{
					// Labels show items shifted by the first visible index.
					m_labels[i].SetText( "STR_EMPTY", m_items[m_firstItemIndex+i] );
				}
				else
				{
					m_labels[i].SetText( "STR_EMPTY", "" );
					m_buttons[i].visible = false;
				}
			}
		}
		
		// ==============================
		//! Move all indexs with the units requested
		private void DisplaceItems(int units)
		{
			// Deselect the button of the old item
			SetButtonSelected( m_itemSelected - m_firstItemIndex, false );
			
			m_firstItemIndex += units;
			UpdateItems();
			
			// Select the button of the new item
			SetButtonSelected( m_itemSelected - m_firstItemIndex, true );
		}
		
		// ==============================
		private void SynchronizeItemsWithScroll(bool repositionScroll)
		{
			// Set the scroll bar in the correct position
			int firstItemIndex = (int)((m_scrollBar.y-m_sbarPositions[0])/(m_sbarPositions[1]-m_sbarPositions[0]) + 0.5f);
			// Only snaps on release, so the bar follows the mouse freely while it is being
			// dragged.
			if (repositionScroll) m_scrollBar.y = m_sbarPositions[firstItemIndex];
			
			// Change all index' items
			if (m_firstItemIndex > firstItemIndex)
				DisplaceItemsToUp(m_firstItemIndex-firstItemIndex);
			else
				DisplaceItemsToDown(firstItemIndex-m_firstItemIndex);
		}
		
		// ==============================
		private void SynchronizeScrollWithItems()
		{
			// Set the scroll bar in the correct position
			m_scrollBar.y = m_sbarPositions[m_firstItemIndex];
		}

		// ==============================
		protected void OnDownScrollBar(pumpkin.events.CEvent e)
		{
			m_sbarDragged = true;
		}
		
		// ==============================
		protected void OnClickControl(GuiControl control)
		{
			switch( control.name )
			{
			case "btnUp":
				DisplaceItemsToUp();
				SynchronizeScrollWithItems();
				break;
			case "btnDown":
				DisplaceItemsToDown();
				SynchronizeScrollWithItems();
				break;
			default:
				// Row buttons carry their row index; adding the first visible index gives the item
				// index.
				SetItemSelected( m_firstItemIndex+(control as GuiButton).index );
				break;
			}
		}
		
		// ==============================
		protected void OnOverControl(GuiControl control)
		{
		}
		
		// ==============================
		public void Update(float dt)
		{
			// Scrollbar dragged?
			if (m_sbarDragged)
			{
				if (Input.GetMouseButtonUp(0))
				{
					m_sbarDragged = false;
					SynchronizeItemsWithScroll(true);
				}
				else
				{
					// Change the position of the scrollbar
					float yscroll = m_clip.height - Input.mousePosition.y - m_scrollBar.height*1.5f;
					// Positions outside the track are ignored, so the bar stays at its last valid
					// spot instead of clamping. The end itself lies past the last stop's slot.
					if (yscroll >= m_sbarInitPosition  &&  yscroll < m_sbarEndPosition)
						m_scrollBar.y = yscroll;
	
					// Synchronize the item indexs with the scrollbar
					SynchronizeItemsWithScroll(false);
				}
			}
			
			// Wheel down/up?
			if (m_clip.visible  &&  m_clipBg.visible  &&  HitTest(m_clip.stage.mouseX, m_clip.stage.mouseY))
			{
				// The wheel only scrolls while the mouse is over the background, which is shown
				// only when scrolling is needed.
				if (Input.GetAxis("Mouse ScrollWheel") < 0) OnClickControl(m_buttonDown);
				else
				if (Input.GetAxis("Mouse ScrollWheel") > 0) OnClickControl(m_buttonUp);
			}
		}
	}
}
