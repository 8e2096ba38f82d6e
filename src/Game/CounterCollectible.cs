/*
 * Holds one collectible's id, name and current and total counts; ResetCounters zeroes both counts
 * only.
 */
namespace Game
{
	public class CounterCollectible
	{
		public int		totalCount;
		public int		currentCount;
		public int		id;
		public string	name;
		
		public CounterCollectible(int collectibleId, string collectibleName)
		{
			totalCount=0;
			currentCount=0;
			id=collectibleId;
			name=collectibleName;
		}
		
		public void ResetCounters()
		{
			totalCount=0;
			currentCount=0;
		}
	}
}
