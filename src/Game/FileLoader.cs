/*
 * Wraps a Unity WWW request for a file under the application's data folder and reports the outcome
 * through callbacks. Load starts the request, Update must then be called repeatedly to move the
 * state from loading to completed or error, and the typed getters return data only once completed
 * and only for the format given at construction.
 */
using UnityEngine;

namespace Game {
	public class FileLoader {
		
		public delegate void CallbackFunction( FileLoader loader );
		/// <summary>
		/// Called at most once per Load from Update, then cleared, so they must be set again before
		/// another Load.
		/// </summary>
		public CallbackFunction callbackComplete;
		public CallbackFunction callbackError;
		public string messageError;
		
		public const int FORMAT_TEXT = 1;
		public const int FORMAT_TEXTURE = 2;
		public const int FORMAT_AUDIO = 3;
	
		protected const int ST_INIT = 0;
		protected const int ST_LOADING = 1;
		protected const int ST_COMPLETED = 2;
		protected const int ST_ERROR = 3;

		private WWW m_www;
		protected string m_url;
		protected string m_extension;
		protected int m_format;
		/// <summary>
		/// One of the ST_ values; it moves from ST_INIT to ST_LOADING in Load and from there to
		/// ST_COMPLETED or ST_ERROR in Update.
		/// </summary>
		protected int m_state;

		// --------------------------------------------------------
		public string resourcePath { get {
			// The file that Load reads.
			return Application.dataPath + "/"+m_url + "." + m_extension;
		} }
		
		// --------------
		public FileLoader(string url, string extension, int format) {
			m_url = url;
			m_extension = extension;
			m_format = format;
			messageError = "";
			m_www = null;
			m_state = ST_INIT;
		}
		
		// -------------
		public virtual void Load() {
			// Loads a local file from the data folder as "url.extension". Calling this again
			// releases the pending request and replaces it.
			if (m_www != null) m_www.Dispose();
			m_www = new WWW(Application.dataPath + "/" + m_url + "." + m_extension);
			m_state = ST_LOADING;
		} 

		// -------------
		public float GetProgress() {
			// Before Load and after an error the result is 0.
			if (m_state == ST_LOADING || m_state == ST_COMPLETED)
				return m_www.progress;
			else
				return 0;
		}
		
		// -------------
		public string GetStringData() { 
			// A request of another format returns an empty string rather than its text.
			if (m_state == ST_COMPLETED && m_format == FORMAT_TEXT) return m_www.text;
			else return ""; 
		}
		
		// -----------
		public Texture2D GetTextureData() { 
			if (m_state == ST_COMPLETED && m_format == FORMAT_TEXTURE)
				return m_www.texture; 
			else
				return null;
		}
		
		// ------------
		public AudioClip GetAudioData() {
			if (m_state == ST_COMPLETED && m_format == FORMAT_AUDIO)
				return m_www.GetAudioClip(false);
			else
				return null;
		}

		// --------------
		public virtual void Update() {
			// Results are checked only while loading, so each Load reports once.
			if (m_state == ST_LOADING) {
				if (m_www.isDone) {
					if (m_www.error == null) {
						m_state = ST_COMPLETED;
						if (callbackComplete != null) {
							callbackComplete(this);
							callbackComplete = null;
						}
					} else { // if error
						m_state = ST_ERROR;
						// Keeps the request's error text for the error callback and later readers.
						messageError = m_www.error;
					
						if (callbackError != null) {
							callbackError(this);
							callbackError = null;
						}
					}
				}
			}
		}
		
		// ---------------
		public virtual void Free() {
			// Releases the request and drops it and the callbacks. Getters called afterwards in
			// the completed state would dereference null.
			if (m_www != null) m_www.Dispose();
			m_www = null;
			callbackComplete = null;
			callbackError = null;
		}
	}
}
