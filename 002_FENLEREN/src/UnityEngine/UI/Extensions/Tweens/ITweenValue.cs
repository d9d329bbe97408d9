/*
 * Contract for a value a tween drives by percentage over a duration.
 */
namespace UnityEngine.UI.Extensions.Tweens
{
	interface ITweenValue
	{
		void TweenValue( float floatPercentage );

		bool ignoreTimeScale { get; }

		float duration { get; }

		bool ValidTarget();

        void Finished();
	}
}
