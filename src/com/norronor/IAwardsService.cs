/*
 * Contract for showing, granting and checking awards by numeric id.
 */
namespace com.norronor
{
	public interface IAwardsService
	{
		void ShowAward (uint awardId);
		void GiveAward (uint awardId);
		bool HasAward (uint awardId);
	}
}
