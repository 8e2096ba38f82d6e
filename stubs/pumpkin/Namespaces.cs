// Stand-in for the uniSWF plug-in: the namespaces the game imports with nothing used (and pumpkin.swf.SwfURI)
namespace pumpkin
{
	// An empty namespace does not survive compilation, so each one holds a placeholder type
	public static class PumpkinStandIn
	{
	}
}

namespace pumpkin.swf
{
	// What a clip was built from: MovieClip.swfUri
	public class SwfURI
	{
		public string swf;
		public string linkage;

		public SwfURI(string swf, string linkage)
		{
			this.swf = swf;
			this.linkage = linkage;
		}
	}
}

namespace pumpkin.swf.clips
{
	public static class ClipsStandIn
	{
	}
}

namespace pumpkin.tweener
{
	public static class TweenerStandIn
	{
	}
}

namespace pumpkin.utils
{
	public static class UtilsStandIn
	{
	}
}
