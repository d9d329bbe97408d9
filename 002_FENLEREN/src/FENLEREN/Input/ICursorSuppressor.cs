/*
 * Contract that lets an object report whether the cursor may be shown.
 */
namespace FENLEREN.Input
{
	public interface ICursorSuppressor
	{
		bool CanShowCursor();
	}
}
