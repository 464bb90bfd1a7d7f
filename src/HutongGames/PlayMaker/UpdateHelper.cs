/*
 * A static SetDirty hook for an Fsm whose empty body does nothing.
 */
namespace HutongGames.PlayMaker
{
	public class UpdateHelper
	{
		public static void SetDirty(Fsm fsm)
		{
		}
	}
}
