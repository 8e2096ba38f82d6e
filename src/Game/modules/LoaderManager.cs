/*
 * Loads an index file, then loads the resources it lists one at a time, each after the previous
 * one completes. The JSON index supplies a "settings" table, kept for callers, and a "urls" array
 * turned into DataUrl entries. Each entry gets its own FileLoader, stored under the entry id so
 * GetStringData and GetTextureData can reach it. Update must be called each frame to drive
 * whichever loader is active, and callbackComplete runs once after the last entry finishes.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Obnotia.Core;
using Obnotia.Data;

using Game.modules;

namespace Game.modules
{
    public class LoaderManager : FileLoader
    {
        #pragma warning disable 0414

		protected const int ST_LOADING_URLS_FILE = 10;
		
        private FileLoader m_urlsLoader;
		
        private DataUrl[] m_dataUrls;
        private Hashtable m_settings;
        private int m_currentContent;
        private Dictionary<string, FileLoader> m_resourceLoaders;
        
        // =======================================================================
        // PUBLIC - ACCESS
        // =======================================================================
        public Hashtable settings { get { return m_settings; } }

        // =======================================================================
        // PUBLIC - INTERFACE
        // =======================================================================
        // ---------------------------------
		public LoaderManager(string settingsPath, string extension): base(settingsPath, extension, FORMAT_TEXT)
		{
            // A separate loader with the same path and extension reads the index file, and the
            // callbacks of this manager are wired onto it in Load.
            m_urlsLoader     = new FileLoader(settingsPath,extension,FORMAT_TEXT);

		    m_dataUrls       = null;
		    m_settings       = null;
            m_resourceLoaders = new Dictionary<string,FileLoader>();

            // Starting at -1 makes the first LoadNextContent load entry 0.
            m_currentContent = -1;
		}
        /// <summary>
		/// Loads the url file
		/// </summary>
        public override void Load()
        {
            m_urlsLoader.callbackComplete = OnFileSettingsLoaded;
            m_urlsLoader.callbackError = OnFileSettingsError;
            m_urlsLoader.Load();
            
            // Update only ticks the index loader while in this state, so Load must be called
            // before Update has any effect.
            m_state = ST_LOADING_URLS_FILE;
        }

        // ---------------------------------
        /// <summary>
        /// Gets string data: generic data
        /// </summary>
        public string GetStringData(string id)
        {
            if(m_resourceLoaders.ContainsKey(id))
            {
                // Returns the text of the resource registered under this id. An unknown id logs an
                // error and returns "".
                return m_resourceLoaders[id].GetStringData();
            }
            else
            {
                SApplication.Error("LoaderManager::GetStringData() - Can not find the resource: '" + id + "'");
                return "";
            }
        }

        /// <summary>
        /// Gets a texture
        /// </summary>
        public Texture2D GetTextureData(string id)
        {
            if(m_resourceLoaders.ContainsKey(id))
            {
                return m_resourceLoaders[id].GetTextureData();
            }
            else
            {
                SApplication.Error("LoaderManager::GetTextureData() - Can not find the resource: '" + id + "'");
                return null;
            }
        }

        // =======================================================================
        // PRIVATE - INTERFACE
        // =======================================================================
        /// <summary>
        /// Loads the next url content, if any
        /// </summary>
        private void LoadNextContent()
        {
            if(m_currentContent + 1 < m_dataUrls.Length)
            {
                ++ m_currentContent;
                FileLoader loader = new FileLoader(m_dataUrls[m_currentContent].path,
                                                   m_dataUrls[m_currentContent].extension,
                                                   m_dataUrls[m_currentContent].type);
                loader.callbackComplete = OnContentLoadCompleted;
                loader.callbackError = OnContentLoadError;
                loader.Load();

                // Points to it
                m_resourceLoaders[m_dataUrls[m_currentContent].strId] = loader;
            }
            else
            {
                if(callbackComplete != null)
                {
                    // The callback is cleared before it is invoked, so completion is reported at
                    // most once.
                    CallbackFunction callback = callbackComplete;
                    callbackComplete = null;
                    callback(this);
                    m_state = ST_COMPLETED;
                }
            }
        }

        // =======================================================================
        // PROTECTED - HANDLERS
        // =======================================================================
        /// <summary>
        /// Callback: Loads common settings
        /// </summary>
        protected void OnFileSettingsLoaded(FileLoader loader)
        {
            string data = loader.GetStringData();
            // Both "settings" and "urls" are read from the decoded object. An empty or missing
            // "urls" list puts the manager into the error state.
            Hashtable map = (Hashtable)MiniJSON.JsonDecode(data);
            
            // Gets options
            m_settings = (Hashtable) map["settings"];
            
            // Creates file loaders for each url
            ArrayList urls = (ArrayList) map["urls"];
            if(urls != null && urls.Count > 0)
            {
                m_dataUrls = new DataUrl[urls.Count];
                for(int i = 0; i < m_dataUrls.Length; ++i)
                {
                    m_dataUrls[i] = new DataUrl((Hashtable) urls[i]);
                }
                m_state = ST_LOADING;
                // Starts the chain. Each completed load calls LoadNextContent again until every
                // entry is done.
                LoadNextContent();
            }
            else
            {
                SApplication.Error("LoaderManager: File loaded: '" + loader.resourcePath + "' but does not contain the field 'urls'");
                m_state = ST_ERROR;
            }
        }

        /// <summary>
        /// Callback: Effect on loading the file
        /// </summary>
        private void OnFileSettingsError(FileLoader loader)
        {
            SApplication.Error("LoaderManager::OnFileSettingsError() - " + loader.messageError);
            
            m_state = ST_ERROR;
        }

        /// <summary>
        /// Callback: Loads next content
        /// </summary>
        private void OnContentLoadCompleted(FileLoader loader)
        {
            LoadNextContent();
        }

        /// <summary>
        /// Callback: Effect on loading the content
        /// </summary>
        private void OnContentLoadError(FileLoader loader)
        {
            SApplication.Error("LoadManager: Could not load resource: " + loader.messageError);
            // After a load error no further entries start, because only the completion callback
            // moves the chain forward.
            m_state = ST_ERROR;
        }

        // =======================================================================
        // LOOP
        // =======================================================================
        /// <summary>
        /// Main update
        /// </summary>
        public override void Update()
        {
            switch(m_state) {
            case ST_LOADING_URLS_FILE:
                // While the index file loads, only the index loader is ticked. The next case ticks
                // the loader of the current entry.
                m_urlsLoader.Update();
                break;
            case 1:
                m_resourceLoaders[m_dataUrls[m_currentContent].strId].Update();
                break;
            }
        }

		/// <summary>
		/// Free all resources
		/// </summary>
        public override void Free()
        {
            m_urlsLoader = null;
            m_dataUrls = null;
            m_resourceLoaders = null;
            base.Free();
        }
    }
}
