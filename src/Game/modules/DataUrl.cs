/*
 * Describes one resource to load, given by an id, a path, an extension and a FileLoader format,
 * built directly or from a decoded JSON table.
 */
using Obnotia.Utils;

namespace Game.modules
{
	public class DataUrl
	{
		public string strId;
		public int type;
		public string path;
		public string extension;
		
		public DataUrl(string id, string path, string extension, int type)
		{
			strId = id;
			this.path = path;
			this.extension = extension;
			this.type = type;
		}

		public DataUrl(System.Collections.Hashtable table)
		{
			strId = SCommon.GetString(table, "id");
			path = SCommon.GetString(table, "path");
			extension = SCommon.GetString(table, "extension");

			string strType = SCommon.GetString(table, "type");
			// Only "text", "texture" and "audio" are mapped. Any other value leaves type at its
			// default of 0.
			switch(strType) {
			case "text" : type = FileLoader.FORMAT_TEXT; break;
			case "texture" : type = FileLoader.FORMAT_TEXTURE; break;
			case "audio" : type = FileLoader.FORMAT_AUDIO; break;
			}
		}
	}
}
