/*
 * Declares an internal class with no members.
 */
namespace GardaDex.CoreProcessor
{
	class HistorySearcher
	{
	}
}
