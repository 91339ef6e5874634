namespace com.norronor
{
	/// <summary>
	/// Award operations keyed by a numeric award id.
	/// </summary>
	public interface IAwardsService
	{
		void ShowAward (uint awardId);
		void GiveAward (uint awardId);
		void HasAward (uint awardId);
	}
}
