// Receiver of an SEventGenerator's events: Enemy and Player.
namespace Obnotia.Game
{
	public interface SIEventObserver
	{
		void OnEvent(int idEvent, params object[] eventParameters);

		// Sent each Update while a reporting event is pending; time is the time remaining (ms).
		void OnEventProgress(int idEvent, float time, float totalTime);
	}
}
