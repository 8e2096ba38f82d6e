/*
 * Keeps one manager alive across scene loads that loads the settings package, builds the first GUI
 * screen on the movie-clip overlay stage and then swaps screens by integer id. Start creates two
 * fade transitions and starts the loader. When loading completes, OnConfigLoadCompleted reads the
 * config and localized strings, creates audio, stats and achievements, picks a first screen from
 * the loaded scene's name and creates the screen and effect canvases. A scene change runs
 * LoadScene, then a fade in, then OnTransitionSceneIn, which loads the level or shows the loader
 * screen, then OnLevelWasLoaded, which opens the requested screen and fades out. Update and OnGUI
 * forward per-frame work only while a screen exists, and Update also polls a pending web-service
 * request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Obnotia.Core;
using Obnotia.Data;
using Game.modules;
using Gui.transitions;
using pumpkin.display;
using pumpkin.text;

namespace Gui
{
	internal class GuiManager : MonoBehaviour
	{
		/// <summary>
		/// Screen ids accepted by GotoScreen, LoadScene and GetIdString; elsewhere -1 means no
		/// screen, and OnLevelWasLoaded only navigates for ids above zero.
		/// </summary>
		public const int SC_MAINMENU = 1;
		public const int SC_CUTSCENE = 2;
		public const int SC_SELECTCHARACTER = 3;
		public const int SC_METAMAP = 4;
		public const int SC_TROPHIES = 5;
		public const int SC_GAME = 6;
		public const int SC_GAME_BONUS = 7;
		public const int SC_TRYAGAIN = 8;
		public const int SC_ENDLEVEL = 9;
		public const int SC_UPGRADE = 10;
		public const int SC_ENDGAME = 11;
		public const int SC_LOADER = 12;
		public const int SC_ENDCUTSCENE = 13;
		//
		public static GuiManager instance = null;
		//
		protected GuiScreen m_currentScreen = null;
		/// <summary>
		/// Camera picked by SetCurrentSceneCamera; it is cleared whenever the target scene of a
		/// transition finishes loading, because the old scene's camera no longer exists.
		/// </summary>
		protected Camera m_sceneCamera = null;
		protected string m_sceneCameraAnimation = "";
		/// <summary>
		/// Selected character object, destroyed just before a direct level load in
		/// OnTransitionSceneIn.
		/// </summary>
		protected GameObject m_clipCharacterSelected = null;

		public GameObject clipPlayerSelected
		{
			get { return m_clipCharacterSelected; }
			set { m_clipCharacterSelected = value; }
		}

		public Camera sceneCamera
		{
			get { return m_sceneCamera; }
		}

		public string sceneCameraAnimation
		{
			get { return m_sceneCameraAnimation; }
		}

		public GuiScreen currentScreen
		{
			get { return m_currentScreen; }
		}

		/// <summary>
		/// Screen size the stage scale was last computed for; starting at zero forces Update to
		/// compute the scale on the first frame that has a screen.
		/// </summary>
		private int m_oldScreenWidth = 0;
		private int m_oldScreenHeight = 0;
		/// <summary>
		/// Target scene and screen stored by LoadScene and read after the fade in and again in
		/// OnLevelWasLoaded; -1 means no screen follows the load.
		/// </summary>
		private string m_nextTransitionScene = "";
		private int m_nextTransitionScreen = -1;

		public Game.ClipEffectManager effectManager
		{
			get { return m_effectManager; }
		}

		public LoaderManager loaderManager
		{
			get { return m_loaderManager; }
		}

		public GuiTransitionFade transitionFade
		{
			get { return m_genericTransitionFading; }
		}

		/// <summary>
		/// Full-screen texture that OnGUI tints black and draws until the first screen exists.
		/// </summary>
		private Texture m_backgroundTexture; 

		/// <summary>
		/// The first instance registers itself and returns early on nothing; any later copy
		/// destroys its own GameObject before loading resources, so only one manager runs.
		/// </summary>
		public void Awake()
		{
			if(instance != null)
			{
				if(instance != this)
					Destroy(gameObject);

				return;
			}

			//Create instance
			instance = this;
			// Needed because scene transitions call Application.LoadLevel, and the manager must
			// keep its screen, transitions and stored targets across the load.
			DontDestroyOnLoad(gameObject);

			//Load some resources
			m_backgroundTexture = Resources.Load("textures/blackTexture", typeof(Texture)) as Texture;
		}
		
		/// <summary>
		/// Resets all state and starts the asynchronous settings load; nothing is shown until
		/// OnConfigLoadCompleted runs. m_strings starts as an empty table, so GetText returns an
		/// empty string with a warning until strings arrive.
		/// </summary>
		public void Start ()
		{
			//Init variables
			m_currentScreen = null;
			m_oldScreenWidth = 0;
			m_oldScreenHeight = 0;
			m_nextTransitionScene = "";
			m_nextTransitionScreen = -1;
			m_sceneCamera = null;
			m_sceneCameraAnimation = "";
			m_stage = null;
			m_www = null;
			m_strings = new Hashtable();

			//Create generic transitions
			m_transitionScene = new GuiTransitionFade(250, OnTransitionSceneIn, OnTransitionSceneOut, false);
			// The scene fade reports the end of fade in and fade out to this manager; the generic
			// fade has no callbacks and is exposed through transitionFade. Update advances both in
			// milliseconds.
			m_genericTransitionFading = new GuiTransitionFade(250, null, null, true, false);

			//Load the settings data
			m_loaderManager = new LoaderManager("games/labr_spl_act_virtualbattletrainer/settings", "json");
			// Callbacks are attached before Load; Update calls the loader every frame, which leads
			// to OnConfigLoadCompleted or OnConfigLoadError.
			m_loaderManager.callbackComplete = OnConfigLoadCompleted;
			m_loaderManager.callbackError = OnConfigLoadError;
			m_loaderManager.Load();

			//Disable some performance options
			Application.targetFrameRate = -1;
		}

		/// <summary>
		/// Order matters here: Stats must be created before the skill loop reads Stats.instance,
		/// and the canvases must exist before GotoScreen adds a screen clip.
		/// </summary>
		protected void OnConfigLoadCompleted(Game.FileLoader loader)
		{
			//Get raw data
			string strConfigData = m_loaderManager.GetStringData("config");
			string strStringData = m_loaderManager.GetStringData("strings");

			//Read config data
			Game.GameDemo.ReadData(strConfigData, m_loaderManager.settings);

			//Read string data (localize)
			Hashtable hashGuiData = (Hashtable)MiniJSON.JsonDecode(strStringData);
			// If the strings JSON fails to parse or lacks a "strings" key, m_strings stays empty,
			// the parse index and snippet are logged, and setup still continues.
			if(hashGuiData != null && hashGuiData.ContainsKey("strings"))
			{
				m_strings = (Hashtable)hashGuiData["strings"];
			}
			else //MiniJSON Error
			{
				SApplication.Error("GuiManager::OnConfigLoadCompleted() - String error - MiniJSON: Index parse failed: " + MiniJSON.GetLastErrorIndex());
				SApplication.Error("GuiManager::OnConfigLoadCompleted() - String error - MiniJSON: Error snippet: " + MiniJSON.GetLastErrorSnippet());
			}

			//Create world sound gameObject
			Game.AudioManager.Create(gameObject);

			//Create stats
			Game.Stats.Create(Game.GameDemo.TOTAL_LEVELS);

			//Create achievements
			Game.Achievements.Create(Game.GameDemo.settings.achievementsData);

			//Update player skills
			for(int i = 0; i < Game.Player.TYPES; ++i)
			{
				// Reapplies the stored upgrade level of every skill for every player type.
				for(int j = 0; j < Game.Player.SKILLS; ++j)
					Game.PlayerData.UpgradeSkillToLevel(i, j, Game.Stats.instance.GetUpgradeLevel(i, j));
			}
			
			//Fill clip holders (movieclips)
			int firstScreen = -1;
			// -1 marks a scene that is not a game level; only the level and bonus cases in the
			// switch set it.
			Game.GameDemo.indexLevel = -1;

			//NOTE(m): this manager have a small world type detection
			switch(Application.loadedLevelName)
			{
				// The content scene opens the main menu and the lab scene opens the cutscene, both
				// on the GUI camera. Level scenes only set the level index, and bonus scenes also
				// choose the bonus game screen. Any other scene name leaves firstScreen at -1 and
				// ends in the error branch.
				case "SceneContent":
					MovieClipOverlayCameraBehaviour.overlayCameraName = "CameraGui";
					if(MovieClipOverlayCameraBehaviour.instance != null)
						firstScreen = SC_MAINMENU;
					break;
				case "GuiLabScene":
					MovieClipOverlayCameraBehaviour.overlayCameraName = "CameraGui";
					if(MovieClipOverlayCameraBehaviour.instance != null)
						firstScreen = SC_CUTSCENE;
					break;
				case "Labrats_Lv1":
					Game.GameDemo.indexLevel = 0;
					break;
				case "Labrats_Lv2":
					Game.GameDemo.indexLevel = 1;
					break;
				case "Labrats_Lv3":
					Game.GameDemo.indexLevel = 2;
					break;
				case "Labrats_bonus1":
					Game.GameDemo.indexLevel = 0;
					firstScreen = SC_GAME_BONUS;
					break;
				case "Labrats_bonus2":
					Game.GameDemo.indexLevel = 1;
					firstScreen = SC_GAME_BONUS;
					break;
			}

			//In game world
			if(Game.GameDemo.indexLevel >= 0)
			{
				// Game levels use the HUD camera instead. Example: Labrats_bonus2 gives indexLevel
				// 1 and keeps firstScreen 7 when an overlay instance exists. With no instance,
				// firstScreen is forced back to -1 even for bonus scenes.
				MovieClipOverlayCameraBehaviour.overlayCameraName = "CameraHud";
				if(MovieClipOverlayCameraBehaviour.instance != null)
				{
					if(firstScreen == -1)
						firstScreen = SC_GAME;
				}
				else
					firstScreen = -1;
			}

			//Create clips
			if(firstScreen != -1)
			{
				//Get the stage of the uniSWF overlay camera
				m_stage = MovieClipOverlayCameraBehaviour.instance.stage;

				//Create the screen holder
				m_canvasScreen = new MovieClip("Swf/lru_combatsim_content.swf:mcEmpty");
				// The screen canvas is added first and the effect canvas second; both stay on the
				// stage until Free, and GotoScreen only swaps children of the screen canvas.
				m_stage.addChild(m_canvasScreen);
				
				//Create the effect holder
				m_canvasEffect = new MovieClip("Swf/lru_combatsim_content.swf:mcEmpty");
				m_stage.addChild(m_canvasEffect);
				
				//Create the effect manager
				m_effectManager = new Game.ClipEffectManager(m_canvasEffect);

				//Init web services
				Game.GameDemo.InitWebServicesRegistration();

				//Go to first screen
				GotoScreen(firstScreen);
				// Fades out the scene transition to reveal the first screen.
				m_transitionScene.StartTransitionOut();
			}
			else
				SApplication.Error("GuiManager::Start() - Failed to get MovieClipOverlayCameraBehaviour, ensure its attached to the " + MovieClipOverlayCameraBehaviour.overlayCameraName);
		}

		/// <summary>
		/// Only logs; no screen is ever created, so OnGUI keeps drawing the black background.
		/// </summary>
		protected void OnConfigLoadError(Game.FileLoader loader)
		{
			SApplication.Error("GuiManager::OnConfigLoadError() - " + loader.messageError);
		}

		//NOTE(m): this function is called from the transition screen movieclip
		public void GotoTransitionScreen(int screen)
		{
			// Forwards directly; no fade is started here.
			GotoScreen(screen);
		}
		
		/// <summary>
		/// Frees and detaches the old screen before building the new one. An unsupported id logs an
		/// error and leaves no current screen, so Update and OnGUI stop forwarding and the black
		/// background shows. This needs m_canvasScreen, which exists only after a successful config
		/// load.
		/// </summary>
		public void GotoScreen(int screen)
		{
			//Remove current movieclip screen
			if(m_currentScreen != null)
			{
				m_canvasScreen.removeChild(m_currentScreen.clip);
				m_currentScreen.Free();
				m_currentScreen = null;
			}

			//Create new screen clip
			switch(screen)
			{
				case SC_MAINMENU:
					m_currentScreen = new GuiMainMenu("Swf/lru_combatsim_content.swf:mcGuiScreensMainmenu");
					break;
				case SC_CUTSCENE:
					m_currentScreen = new GuiCutScene("Swf/lru_combatsim_gui.swf:mcGuiScreensCutscene");
					break;
				case SC_ENDCUTSCENE:
					m_currentScreen = new GuiEndCutScene("Swf/lru_combatsim_gui.swf:mcGuiScreensCutscene02");
					break;
				case SC_SELECTCHARACTER:
					m_currentScreen = new GuiSelectCharacter("Swf/lru_combatsim_gui.swf:mcGuiScreensSelectCharacter");
					break;
				case SC_METAMAP:
					m_currentScreen = new GuiMetamap("Swf/lru_combatsim_gui.swf:mcGuiScreensMetamap");
					break;
				case SC_TROPHIES:
					m_currentScreen = new GuiTrophies("Swf/lru_combatsim_gui.swf:mcGuiScreensTrophies");
					break;
				case SC_GAME:
					// The normal and bonus game screens use the same clips and differ only in the
					// last flag.
					m_currentScreen = new GuiGame("Swf/lru_combatsim_gui.swf:mcGuiGame", "Swf/lru_combatsim_gui.swf:mcGuiHudTemp", false);
					break;
				case SC_GAME_BONUS:
					m_currentScreen = new GuiGame("Swf/lru_combatsim_gui.swf:mcGuiGame", "Swf/lru_combatsim_gui.swf:mcGuiHudTemp", true);
					break;
				case SC_TRYAGAIN:
					m_currentScreen = new GuiTryAgain("Swf/lru_combatsim_gui.swf:mcGuiScreensTryagain");
					break;
				case SC_ENDLEVEL:
					m_currentScreen = new GuiEndLevel("Swf/lru_combatsim_gui.swf:mcGuiScreensEndlevel");
					break;
				case SC_UPGRADE:
					m_currentScreen = new GuiUpgrade("Swf/lru_combatsim_gui.swf:mcGuiScreensUpgrade");
					break;
				case SC_ENDGAME:
					m_currentScreen = new GuiEndGame("Swf/lru_combatsim_gui.swf:mcGuiScreensEndgame");
					break;
				case SC_LOADER:
					m_currentScreen = new GuiLoader("Swf/lru_combatsim_content.swf:mcGuiScreensLoader");
					break;
				default:
					SApplication.Error("GuiManager::GotoScreen() - Screen not supported: '" + screen + "'");
					break;
			}

			//Add current screen to clip holder
			if(m_currentScreen != null)
				m_canvasScreen.addChild(m_currentScreen.clip);
		}

		/// <summary>
		/// Checks the scene is in the build, stores the targets and starts the fade in. The level
		/// itself loads in OnTransitionSceneIn once the fade in completes.
		/// </summary>
		public void LoadScene(string sceneName, int nextScreen)
		{
			if(!SApplication.CheckSceneInBuild(sceneName))
			{
				SApplication.Error("GuiManager::LoadScene() - Unable to load the scene: '" + sceneName + "'");
				return;
			}

			//Set the next level and screen to load
			m_nextTransitionScene = sceneName;
			m_nextTransitionScreen = nextScreen;

			//Start fadein transition
			m_transitionScene.StartTransitionIn();
		}

		/// <summary>
		/// Returns the current camera unchanged if its name already matches. Otherwise the old
		/// camera drops to depth 0 and the new one gets depth 1, so the new one renders on top, and
		/// the animation name is reset. If no object has that name, it logs, returns null and keeps
		/// the previous camera. An object without a Camera component leaves m_sceneCamera null.
		/// </summary>
		public Camera SetCurrentSceneCamera(string nameCamera)
		{
			if(m_sceneCamera != null)
			{
				if(m_sceneCamera.name == nameCamera)
					return m_sceneCamera;
			}

			GameObject goCamera = GameObject.Find(nameCamera);
			if(goCamera != null)
			{
				if(m_sceneCamera != null)
					m_sceneCamera.depth = 0.0f;

				m_sceneCamera = goCamera.GetComponent<Camera>();
				if(m_sceneCamera != null)
					m_sceneCamera.depth = 1.0f;

				m_sceneCameraAnimation = "";

				return m_sceneCamera;
			}
			else
				SApplication.Error("GuiManager::SetCurrentSceneCamera() - Camera not found: '" + nameCamera + "'");

			return null;
		}

		//NOTE(m): if timeFactor is between 0.0f and 1.0f then the animation time is that (ex: 0.5f = middle of the animation)
		//NOTE(m): if speed is 0.0f then the play will be paused
		public void PlaySceneCamera(string animationName, float speed = 1.0f, float timeFactor = 0.0f)
		{
			// Speed and start time are set before Play. Example: a 2 second clip with timeFactor
			// 0.5 starts at 1 second. Does nothing when no camera is selected.
			if(m_sceneCamera != null)
			{
				m_sceneCamera.animation[animationName].speed = speed;
				m_sceneCamera.animation[animationName].time = m_sceneCamera.animation[animationName].length * timeFactor;
				m_sceneCamera.animation.Play(animationName);

				m_sceneCameraAnimation = animationName;
			}
		}
		
		/// <summary>
		/// A missing text id gives an empty string, so only addText is shown.
		/// </summary>
		public void LocalizeTextField(TextField textField, string textId, string addText = "")
		{
			if(textField != null)
				textField.text = GetText(textId) + addText;
			else
				SApplication.Error("GuiManager::LocalizeTextField() - TextField reference not set to an instance of an object");
		}

		/// <summary>
		/// Missing keys log a warning and return an empty string; found values are turned into text
		/// with ToString.
		/// </summary>
		public string GetText(string textId)
		{
			if(!m_strings.ContainsKey(textId))
			{
				SApplication.Warn("GameData::GetText() - Can't find the string: '" + textId + "'");
				return "";
			}

			return m_strings[textId].ToString();
		}

		public void CallToWebService()
		{
			// Runs only when both the message format and the URL are configured. It builds nine
			// comma-separated fields, and CreateSOAPRequestEnvelope splits them again on commas,
			// so a value that holds a comma becomes extra fields.
			if(Game.GameDemo.settings.wsMessageFormat.Length != 0 && Game.GameDemo.settings.wsUrl.Length != 0)
			{
				//Format text data
				string strData = Game.GameDemo.settings.wsGameName + ",";
				strData += Game.GameDemo.wsUserName + ",";
				strData += Game.GameDemo.wsUserAge + ",";
				strData += Game.GameDemo.wsUserState + ",";
				strData += "0" + ",";
				strData += Game.GameDemo.wsAchievements + ",";
				strData += "0" + ",";
				strData += "0" + ",";
				strData += "0";

				//Create call
				m_www = StartSOAPRequest(Game.GameDemo.settings.wsUrl, CreateSOAPRequestEnvelope(Game.GameDemo.settings.wsMessageFormat, strData));
			}
		}

		/// <summary>
		/// Shows the new-trophy popup effect. The text key uses id+1 and the level. Example: id 2
		/// and level 1 give "STR_TROPHY_EARNED_3_1", clip mcGuiPopupTrophy3 shows "bronze" and the
		/// other four show "empty". Level 2 shows silver, 1 shows bronze and any other value shows
		/// gold.
		/// </summary>
		public void OnAchievementEarned(int id, int level)
		{
			Game.ClipEffect clipEffect = m_effectManager.Add("Swf/lru_combatsim_gui.swf:mcGuiPopupsNewtrophy", 0.0f, 0.0f, null, 1);

			//Add the text popup
			clipEffect.AddGuiControl("text", "mcTextInfo", "", "STR_TROPHY_EARNED_" + (id+1) + "_" + level);

			//Show the trophy
			MovieClip clip = null;
			for(int i = 4; i >= 0; --i)
			{
				clip = clipEffect.clip.getChildByName<MovieClip>("mcGuiPopupTrophy" + (i+1));
				if(id == i)
				{
					switch(level)
					{
						case 2:
							clip.gotoAndStop("silver");
							break;
						case 1:
							clip.gotoAndStop("bronze");
							break;
						default:
							clip.gotoAndStop("gold");
							break;
					}
				}
				else
					clip.gotoAndStop("empty");
			}
		}

		#region callbacks
		/// <summary>
		/// Forwards the pre-render call to the current screen, if any.
		/// </summary>
		public void OnPreRender()
		{
			if(m_currentScreen != null)
				m_currentScreen.OnPreRender();
		}

		/// <summary>
		/// Runs when the scene fade in finishes. If the level can be loaded now, it destroys the
		/// selected character object and loads the level, and OnLevelWasLoaded later opens the
		/// screen. Otherwise it hands the targets to the loader screen and fades it in.
		/// </summary>
		protected void OnTransitionSceneIn(GuiTransition transition)
		{
			//Previously load the player, if not the level will crash if the sceneCamera is not defined
			if(Application.CanStreamedLevelBeLoaded(m_nextTransitionScene))
			{
				SApplication.DestroyAndNull(ref m_clipCharacterSelected);
				Application.LoadLevel(m_nextTransitionScene);
			}
			else //Go to load screen
			{
				GuiLoader.sceneToLoad = m_nextTransitionScene;
				GuiLoader.screenToLoad = m_nextTransitionScreen;
				GotoScreen(SC_LOADER);
				m_transitionScene.StartTransitionOut();
			}
		}
		
		/// <summary>
		/// Runs when a scene fade out finishes and tells the current screen that the transition
		/// ended.
		/// </summary>
		protected void OnTransitionSceneOut(GuiTransition transition)
		{
			if(m_currentScreen != null)
				m_currentScreen.OnEndTransitionScene();
		}
		#endregion

		#region Web service
		/// <summary>
		/// Each comma-separated value becomes its own tns:string element inside msgList, and format
		/// becomes the tag. Both are logged only when cheats are enabled.
		/// </summary>
		private string CreateSOAPRequestEnvelope(string format, string strData)
		{
			//Serialize message
			string[] datas = strData.Split(new char[] { ',' });

			//Convert to messages list
			string msgList = "";
			for(int i = 0; i < datas.Length; ++i)
				msgList += "<tns:string>" + datas[i] + "</tns:string>";

			//Error checking
			if(Game.GameDemo.settings.enableCheats)
			{
				SApplication.Warn("GuiManager::CreateSOAPRequestEnvelope() - tag: " + format);
				SApplication.Warn("GuiManager::CreateSOAPRequestEnvelope() - msgList: " + strData);
			}

			//Add message to SOAP request
			string strEnvelope = "<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + "UTF-8" + '"' + " standalone=" + '"' + "no" + '"' + "?>\r\n" +
			"<SOAP-ENV:Envelope xmlns:SOAP-ENV=" + '"' + "http://www.w3.org/2003/05/soap-envelope" + '"' + " xmlns:soap=" + '"' + "http://schemas.xmlsoap.org/wsdl/soap/" + '"' + " xmlns:tm=" + '"' + "http://microsoft.com/wsdl/mime/textMatching/" + '"' + " xmlns:soapenc=" + '"' + "http://schemas.xmlsoap.org/soap/encoding/" + '"' + " xmlns:mime=" + '"' + "http://schemas.xmlsoap.org/wsdl/mime/" + '"' + " xmlns:tns=" + '"' + "http://www.SolsaTo.com/" + '"' + " xmlns:s=" + '"' + "http://www.w3.org/2001/XMLSchema" + '"' + " xmlns:soap12=" + '"' + "http://schemas.xmlsoap.org/wsdl/soap12/" + '"' + " xmlns:http=" + '"' + "http://schemas.xmlsoap.org/wsdl/http/" + '"' + " xmlns:wsdl=" + '"' + "http://schemas.xmlsoap.org/wsdl/" + '"' + " xmlns:xsi=" + '"' + "http://www.w3.org/2001/XMLSchema-instance" + '"' + " xmlns:xsd=" + '"' + "http://www.w3.org/2001/XMLSchema" + '"' + ">\r\n" +
			"<SOAP-ENV:Body>\r\n" +
			"<tns:InsertMessage xmlns:tns=" + '"' + "http://www.SolsaTo.com/" + '"' + ">\r\n" +
			"<tns:tag>" + format + "</tns:tag>\r\n" +
			"<tns:msgList>" + msgList + "</tns:msgList>\r\n" +
			"</tns:InsertMessage>\r\n" +
			"</SOAP-ENV:Body>\r\n" +
			"</SOAP-ENV:Envelope>\r\n";
			
			return strEnvelope;
		}

		/// <summary>
		/// Posts the UTF-8 bytes of the envelope with a text/xml header. WWW returns at once, and
		/// Update polls it through m_www.
		/// </summary>
		private WWW StartSOAPRequest(string urlSOAP, string xmlEnvelope)
		{
			//Create the request for HTTP framework
			Hashtable hashHeaders = new Hashtable();
			hashHeaders["Content-Type"] = "text/xml;";

			//Error checking
			if(Game.GameDemo.settings.enableCheats)
			{
				SApplication.Warn("GuiManager::StartSOAPRequest() - Sending the data via web..");
				SApplication.Warn("GuiManager::StartSOAPRequest() - urlSOAP: \n" + urlSOAP);
				SApplication.Warn("GuiManager::StartSOAPRequest() - xmlEnvelope: \n" + xmlEnvelope);
			}

			return new WWW(urlSOAP, System.Text.UTF8Encoding.UTF8.GetBytes(xmlEnvelope), hashHeaders);
		}
		#endregion

		#region debug tools
		/// <summary>
		/// Maps a screen id to its constant's name; ids not listed give "ID UNKNOWN".
		/// </summary>
		private string GetIdString(int idScreen)
		{
			string strScreen = "ID UNKNOWN";
			switch(idScreen)
			{
				case SC_MAINMENU:
					strScreen = "SC_MAINMENU";
					break;
				case SC_CUTSCENE:
					strScreen = "SC_CUTSCENE";
					break;
				case SC_ENDCUTSCENE:
					strScreen = "SC_ENDCUTSCENE";
					break;
				case SC_SELECTCHARACTER:
					strScreen = "SC_SELECTCHARACTER";
					break;
				case SC_METAMAP:
					strScreen = "SC_METAMAP";
					break;
				case SC_TROPHIES:
					strScreen = "SC_TROPHIES";
					break;
				case SC_GAME:
					strScreen = "SC_GAME";
					break;
				case SC_GAME_BONUS:
					strScreen = "SC_GAME_BONUS";
					break;
				case SC_TRYAGAIN:
					strScreen = "SC_TRYAGAIN";
					break;
				case SC_ENDLEVEL:
					strScreen = "SC_ENDLEVEL";
					break;
				case SC_UPGRADE:
					strScreen = "SC_UPGRADE";
					break;
				case SC_ENDGAME:
					strScreen = "SC_ENDGAME";
					break;
				case SC_LOADER:
					strScreen = "SC_LOADER";
					break;
			}
			
			return strScreen;
		}
		#endregion

		/// <summary>
		/// Acts only when the loaded level is the stored target. It opens the stored screen only
		/// for ids above zero and fades out only if a screen was created.
		/// </summary>
		public void OnLevelWasLoaded()
		{
			if(Application.loadedLevelName == m_nextTransitionScene)
			{
				//Clear variables
				m_sceneCamera = null;
				m_sceneCameraAnimation = "";

				//Go to the next screen
				if(m_nextTransitionScreen > 0)
				{
					GotoScreen(m_nextTransitionScreen);
					if(m_currentScreen != null)
						m_transitionScene.StartTransitionOut();
				}
			}
		}

		/// <summary>
		/// With a screen, both fades are drawn before the screen's own GUI. Without one, the black
		/// texture covers the whole window at full opacity.
		/// </summary>
		public void OnGUI()
		{			
			//Draw movieclip current screen
			if(m_currentScreen != null)
			{
				m_genericTransitionFading.OnDraw();
				m_transitionScene.OnDraw();

				m_currentScreen.OnGUI();
			}
			else //Simulate animation fade in transition
			{
				//NOTE(m): we can't use the transitions or fade animations because we are in the Awake function
				GUI.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
				GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_backgroundTexture);
			}
		}
		
		/// <summary>
		/// The stage scales against a 1024x683 reference, so a 2048x1366 window gives a scale of
		/// 2,2; the scale is recomputed only when the size changes. Screen, effects and transitions
		/// get milliseconds. The loader is updated every frame, even before any screen exists,
		/// because it drives the settings load.
		/// </summary>
		public void Update()
		{
			//Check the stage dimensions
			if(m_currentScreen != null)
			{
				if(m_oldScreenWidth != Screen.width || m_oldScreenHeight != Screen.height)
				{
					MovieClipOverlayCameraBehaviour.instance.stageScale.x = (Screen.width / 1024.0f);
					MovieClipOverlayCameraBehaviour.instance.stageScale.y = (Screen.height / 683.0f);
					m_oldScreenWidth = Screen.width;
					m_oldScreenHeight = Screen.height;
				}
			}

			//Update current active screen
			if(m_currentScreen != null)
			{
				// Converts seconds to milliseconds, so a frame of 0.016 s becomes 16.
				float timeDelta = 1000.0f * Time.deltaTime;
				m_currentScreen.Update (timeDelta);
				m_currentScreen.HandleKeyboardEvents();

				m_effectManager.Update(timeDelta);

				m_genericTransitionFading.Update(timeDelta);
				m_transitionScene.Update(timeDelta);
			}

			//Update web service
			if(m_www != null)
			{
				// A finished request is logged once and then dropped; a new CallToWebService
				// replaces any pending request anyway.
				if(m_www.isDone)
				{
					SApplication.Warn("GuiManager::Update() - Complete call to webservice. - (msg error: " + m_www.error + ").");

					if(Game.GameDemo.settings.enableCheats)
						SApplication.Warn("GuiManager::Update() - Complete call to webservice. - (msg text: " + m_www.text + ").");

					m_www = null;
				}
			}

			//Update loaders
			m_loaderManager.Update();
		}

		/// <summary>
		/// Public list fields are serialized by Unity, so they can be filled in the inspector.
		/// </summary>
		public List<Texture> resourceTextures = new List<Texture>();
		public List<TextAsset> resourceTextAssets = new List<TextAsset>();
		public List<Shader> resourceShaders = new List<Shader>();
		public List<AudioClip> soundList = new List<AudioClip>();
		public List<GameObject> resourceObjects = new List<GameObject>();

		protected LoaderManager m_loaderManager = null;
		protected Hashtable m_strings = null; 
		protected GuiTransitionFade m_transitionScene = null;
		protected GuiTransitionFade m_genericTransitionFading = null;
		/// <summary>
		/// Holds at most one pending web-service request, polled in Update.
		/// </summary>
		protected WWW m_www = null;

		#region Swif stuff
		/// <summary>
		/// The stage and both canvases are set only when OnConfigLoadCompleted finds a first
		/// screen; before that they are null.
		/// </summary>
		protected Stage m_stage;
		protected MovieClip m_canvasScreen;
		protected MovieClip m_canvasEffect;
		protected Game.ClipEffectManager m_effectManager;

		/// <summary>
		/// Tears down in dependency order: the screen clip leaves its canvas before the canvases
		/// leave the stage. Stats and audio are null-checked, but the loader, transitions, effect
		/// manager and stage are used directly, so this expects the config load to have completed.
		/// Clearing instance lets a later manager register in Awake.
		/// </summary>
		public virtual void Free()
		{
			//Free movieclip loader
			m_loaderManager.Free();
			m_loaderManager = null;

			//Discard clips
			if(m_currentScreen != null)
			{
				m_canvasScreen.removeChild(m_currentScreen.clip);
				m_currentScreen.Free();
				m_currentScreen = null;
			}
			
			//Discard transitions
			m_transitionScene.Free();
			m_transitionScene = null;

			m_genericTransitionFading.Free();
			m_genericTransitionFading = null;

			//Free singletons
			if(Game.Stats.instance != null)
				Game.Stats.instance.Free();

			if(Game.AudioManager.instance != null)
				Game.AudioManager.instance.Free();

			//Discard effect manager
			m_effectManager.Free();
			m_effectManager = null;

			//Free create stage clip
			m_stage.removeChild(m_canvasScreen);
			m_stage.removeChild(m_canvasEffect);
			m_canvasScreen = null;
			m_canvasEffect = null;

			//Free web service
			m_www = null;
			m_stage = null;
			instance = null;
		}
		#endregion
	}
}
