/*
 * Contract for paged scroll views: change page, toggle lerping, read the current page.
 */
namespace UnityEngine.UI.Extensions {

	interface IScrollSnap
    {
		void ChangePage(int page);

		void SetLerp(bool value);

		int CurrentPage();

		void StartScreenChange();
	}
}
