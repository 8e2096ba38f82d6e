/*
 * Builds the camera rig for one numbered spot from scene markers under "spots/<id>". It copies the
 * poses of the hit, player and enemy markers and destroys those marker objects. It then
 * instantiates the camera and parents it under the spot's "cam" holder. A state machine moves the
 * camera between two resting views and their zoomed-in versions through animated transition
 * states. Requests that arrive while no matching resting state holds are queued and retried in
 * OnEndAnimation. Update fades out any camera shake before calling the base update.
 */
namespace Game
{
	using System;
	using UnityEngine;
	using System.Collections.Generic;
	using Obnotia;
	using Obnotia.Core;
	using Obnotia.Game;
	using Obnotia.Utils;
	using Obnotia.Modules;

	public class Spot : SActor
	{
#region STRINGS
		// [PLAYER]
		public const	int				PLAYER										=0;
						const	string	ID_PLAYER									="mp_hit_center";
		// [PLAYER_LEFT]
		public const	int				PLAYER_LEFT									=1;
						const	string	ID_PLAYER_LEFT								="mp_hit_left";
		// [PLAYER_RIGHT]
		public const	int				PLAYER_RIGHT								=2;
						const	string	ID_PLAYER_RIGHT								="mp_hit_right";
		// [ENEMY]
		public const	int				ENEMY										=3;
						const	string	ID_ENEMY									="me_hit";
		//
						const	string	MARKER_SPOTS								="spots/";
						const	string	MARKER_CAMERA_HOLDER						="cam";
						const	string	MARKER_CAMERA								="cam/1";
						const	string	MARKER_PLAYER								="player";
						const	string	MARKER_ENEMY								="enemy";
						const	string	CAMERA										="mainCamera";

#endregion
//--------------------------------------------------------------------------
		// state
		const	int		ST_DIALOGUE=1000;
		const	int		ST_P1_TO_P2=1001;
		const	int		ST_P2_TO_P1=1002;
		const	int		ST_P1_TO_IN=1003;
		const	int		ST_IN_TO_P1=1004;
		const	int		ST_P2_TO_IN=1005;
		const	int		ST_IN_TO_P2=1006;
		/// <summary>
		/// ST_P1 and ST_P2 are the resting views and ST_P1_IN and ST_P2_IN their zoomed-in forms;
		/// ST_ZOOM_IN, ST_ZOOM_OUT and ST_CHANGE_VIEW are never entered as states, only stored in
		/// m_queueActions.
		/// </summary>
		const	int		ST_P1=1007;
		const	int		ST_P2=1008;
		const	int		ST_P1_IN=1009;
		const	int		ST_P2_IN=1010;
		const	int		ST_ZOOM_IN=1011;
		const	int		ST_ZOOM_OUT=1012;
		const	int		ST_CHANGE_VIEW=1013;

//--------------------------------------------------------------------------
		// animation
		const	string	ANIM_DIALOGUE	="cam_dialogue";
		const	string	ANIM_P1_TO_P2	="cam_pos01to02";
		const	string	ANIM_P2_TO_P1	="cam_pos02to01";
		const	string	ANIM_P1_TO_IN	="cam_pos01toin";
		const	string	ANIM_IN_TO_P1	="cam_intopos01";
		const	string	ANIM_P2_TO_IN	="cam_pos02toin";
		const	string	ANIM_IN_TO_P2	="cam_intopos02";
//--------------------------------------------------------------------------
		//
		const	int		SHAKE_TIME = 400;
		
		/// <summary>
		/// World positions of the hit markers, indexed by PLAYER, PLAYER_LEFT, PLAYER_RIGHT and
		/// ENEMY.
		/// </summary>
		private Vector3[]	m_markers;
		
		// camera

		protected	GameObject	m_camera;
		protected	Behaviour	m_motionBlur;
		protected	Behaviour	m_grayScale;
		protected	float		m_shakeTime;
		protected	float		m_shakeFactor;
		/// <summary>
		/// Camera local position restored when a shake ends.
		/// </summary>
		protected	Vector3		m_cameraPosition;

		/// <summary>
		/// Pending request codes waiting for a state that accepts them; AddToQueue keeps each code
		/// at most once.
		/// </summary>
		protected	List<int>	m_queueActions;

		public		Vector3		m_playerPosition;
		public		Quaternion	m_playerRotation;
		public		Vector3		m_enemyPosition;
		public		Quaternion	m_enemyRotation;
		public		Vector3		m_rootPosition;
		public		Quaternion	m_rootRotation;
		public		int			m_enemyColor;

		public Vector3 playerPosition
		{
			get { return m_playerPosition; }
		}

		public Quaternion playerRotation
		{
			get { return m_playerRotation; }
		}

		public Vector3 enemyPosition
		{
			get { return m_enemyPosition; }
		}

		public Quaternion enemyRotation
		{
			get { return m_enemyRotation; }
		}

		public Vector3 rootPosition
		{
			get { return m_rootPosition; }
		}

		public Quaternion rootRotation
		{
			get { return m_rootRotation; }
		}

		public bool motionBlur
		{
			// Reads false and ignores writes when the camera has no MotionBlur component.
			get { return m_motionBlur!=null?m_motionBlur.enabled:false; }
			set { if (m_motionBlur!=null) m_motionBlur.enabled=value; }
		}

		public int enemyColor
		{
			get { return m_enemyColor; }
		}
//--------------------------------------------------------------------------
		public bool grayScale
		{
			set { if (m_grayScale!=null){m_grayScale.enabled=value;}}
		}
//--------------------------------------------------------------------------
		public Spot(int id, int enemyColor): base(null)
		{
			// Order must match the PLAYER to ENEMY constants, because GetMarker indexes m_markers
			// with them.
			string[]	ids=new string[]{ID_PLAYER,ID_PLAYER_LEFT,ID_PLAYER_RIGHT,ID_ENEMY};
			int			i;
			GameObject	go;

			// init hit markers
			m_markers=new Vector3[ids.Length];
			for (i=0;i<ids.Length;i++)
			{
				// Paths come from the spot id, e.g. id 3 gives "spots/3/mp_hit_left";
				// GameObject.Find returns null for a missing object, so the next line throws
				// unless every marker exists.
				go=GameObject.Find(MARKER_SPOTS+id+"/"+ids[i]);
				m_markers[i]=go.transform.position;
				GameObject.Destroy(go);
			}
			// init spot root
			go=GameObject.Find(MARKER_SPOTS+id);
			m_rootPosition=go.transform.position;
			m_rootRotation=go.transform.rotation;
			// init player and enemy
			go=GameObject.Find(MARKER_SPOTS+id+"/"+MARKER_PLAYER);
			m_playerPosition=go.transform.position;
			m_playerRotation=go.transform.rotation;
			GameObject.Destroy(go);
			go=GameObject.Find(MARKER_SPOTS+id+"/"+MARKER_ENEMY);
			m_enemyPosition=go.transform.position;
			m_enemyRotation=go.transform.rotation;
			GameObject.Destroy(go);
			// camera
			clip=GameObject.Find(MARKER_SPOTS+id+"/"+MARKER_CAMERA_HOLDER);
			// The holder's animation is stopped and the state starts at ST_P1, the first resting
			// view.
			clip.animation.Stop();
			m_state=ST_P1;
			// camera player
			go=GameObject.Find(MARKER_SPOTS+id+"/"+MARKER_CAMERA);
			m_camera=SApplication.Instantiate(CAMERA,go.transform.position,go.transform.rotation);
			// Effects are found by component name and start disabled; either may be absent, which
			// the motionBlur and grayScale properties allow for.
			m_motionBlur=(Behaviour)m_camera.GetComponent("MotionBlur");
			if (m_motionBlur!=null) m_motionBlur.enabled=false;
			m_grayScale=(Behaviour)m_camera.GetComponent("GrayscaleEffect");
			if (m_grayScale!=null) m_grayScale.enabled=false;
			// Stays hidden until SetActive(true).
			m_camera.SetActive(false);
			// attach camera to default clip
			m_camera.transform.parent=clip.transform;
			GameObject.Destroy(go);
			go=null;
			
			m_shakeTime=0;

			// states
			AddAutoSignalState(ST_DIALOGUE,ANIM_DIALOGUE);
			AddAutoSignalState(ST_P1_TO_P2,ANIM_P1_TO_P2);
			AddAutoSignalState(ST_P2_TO_P1,ANIM_P2_TO_P1);
			AddAutoSignalState(ST_P1_TO_IN,ANIM_P1_TO_IN);
			AddAutoSignalState(ST_IN_TO_P1,ANIM_IN_TO_P1);
			AddAutoSignalState(ST_P2_TO_IN,ANIM_P2_TO_IN);
			AddAutoSignalState(ST_IN_TO_P2,ANIM_IN_TO_P2);

			m_queueActions=new List<int>();
			m_enemyColor=enemyColor;
		}
//--------------------------------------------------------------------------
		protected override void OnEndAnimation()
		{
			int		i;
			bool	consumed=false;

			// First move a finished transition to the state it ends in; states not listed keep
			// their value.
			switch (m_state)
			{
			case ST_DIALOGUE:
			case ST_P2_TO_P1:
			case ST_IN_TO_P1:
				m_state=ST_P1;
				break;
			case ST_P1_TO_P2:
			case ST_IN_TO_P2:
				m_state=ST_P2;
				break;
			case ST_P1_TO_IN:
				m_state=ST_P1_IN;
				break;
			case ST_P2_TO_IN:
				m_state=ST_P2_IN;
				break;
			}
			// At most one queued request runs per call: the first one in the list whose required
			// state holds is run, removed, and the loop stops; the rest wait. Example: queue
			// [ST_CHANGE_VIEW, ST_ZOOM_OUT] while in ST_P1_TO_IN; the state becomes ST_P1_IN, the
			// view change is skipped, the zoom out starts ST_IN_TO_P1; when that ends at ST_P1 the
			// view change runs.
			for (i=0;i<m_queueActions.Count;i++)
			{
				switch (m_queueActions[i])
				{
				case ST_CHANGE_VIEW:
					switch (m_state)
					{
					case ST_P1:
					case ST_P2:
						OnChangeView();
						consumed=true;
						break;
					}
					break;
				case ST_ZOOM_IN:
					switch (m_state)
					{
					case ST_P1:
					case ST_P2:
						OnZoomIn();
						consumed=true;
						break;
					}
					break;
				case ST_ZOOM_OUT:
					switch (m_state)
					{
					case ST_P1_IN:
					case ST_P2_IN:
						OnZoomOut();
						consumed=true;
						break;
					}
					break;
				}
				if (consumed)
				{
					m_queueActions.RemoveAt(i);
					break;
				}
			}
		}
//--------------------------------------------------------------------------
		protected void AddToQueue(int state)
		{
			if (!m_queueActions.Contains(state))
			{
				m_queueActions.Add(state);
			}
		}
//--------------------------------------------------------------------------
		public Vector3 GetMarker(int id)
		{
			// id must be 0 to 3; any other value throws IndexOutOfRangeException.
			return m_markers[id];
		}
//--------------------------------------------------------------------------
		public void DoCameraShake(int level)
		{
			// Rest position is captured here and restored when the shake ends; a second shake
			// mid-shake keeps the rest position of the first.
			if (m_shakeTime<=0)
			{
				m_cameraPosition=m_camera.transform.localPosition;
			}
			// Level 1 or lower gives strength 6 for 200 time units, level 2 gives 12 and higher
			// levels 18, both for SHAKE_TIME.
			m_shakeFactor=level<=1?6:level==2?12:18;
			m_shakeTime=level<=1?200:SHAKE_TIME;
		}
//--------------------------------------------------------------------------
		public override void SetActive(bool active)
		{
			// Shows or hides only the camera; the base implementation is not called.
			m_camera.SetActive(active);
		}
//--------------------------------------------------------------------------
		public void OnStartDialogue()
		{
			GotoState(ST_DIALOGUE);
		}
//--------------------------------------------------------------------------
		public void OnZoomIn()
		{
			// From a resting view the zoom starts at once; in any other state, including already
			// zoomed in or in dialogue, it is queued until OnEndAnimation reaches ST_P1 or ST_P2.
			if (m_state==ST_P1)
			{
				GotoState(ST_P1_TO_IN);
			}
			else if (m_state==ST_P2)
			{
				GotoState(ST_P2_TO_IN);
			}
			else
			{
				AddToQueue(ST_ZOOM_IN);
			}
		}
//--------------------------------------------------------------------------
		public void OnZoomOut()
		{
			// Only a zoom-in in progress queues the request; in every other state it is dropped.
			if (m_state==ST_P1_IN)
			{
				GotoState(ST_IN_TO_P1);
			}
			else if (m_state==ST_P2_IN)
			{
				GotoState(ST_IN_TO_P2);
			}
			else if (m_state==ST_P1_TO_IN || m_state==ST_P2_TO_IN)
			{
				AddToQueue(ST_ZOOM_OUT);
			}
		}
//--------------------------------------------------------------------------
		public void OnChangeView()
		{
			// Toggles between the two views; during a transition, zoom or dialogue the request is
			// queued.
			if (m_state==ST_P1)
			{
				GotoState(ST_P1_TO_P2);
			}
			else if (m_state==ST_P2)
			{
				GotoState(ST_P2_TO_P1);
			}
			else 
			{
				AddToQueue(ST_CHANGE_VIEW);
			}
		}
//--------------------------------------------------------------------------
		public override void Update (float dt)
		{
			if (m_shakeTime>0)
			{
				m_shakeTime-=dt;
				if (m_shakeTime<=0)
				{
					m_camera.transform.localPosition=m_cameraPosition;
				}
				else
				{
					// Offset radius fades linearly with time left, scaled by SHAKE_TIME: level 2
					// starts at 12*400/400=12 and is 6 halfway; level 1 starts at 6*200/400=3. On
					// expiry the exact rest position is restored.
					float factor=m_shakeFactor*m_shakeTime/SHAKE_TIME;
					m_camera.transform.localPosition=m_cameraPosition+UnityEngine.Random.insideUnitSphere*factor;
				}
			}
			base.Update(dt);
		}
//--------------------------------------------------------------------------
		public override void Free()
		{
			m_camera=null;
			m_motionBlur=null;
			m_markers=null;
			m_queueActions=null;
			base.Free();
		}
	}
}
