/*
 * Four lifecycle hooks for carousel pages appearing and disappearing, declared inside the
 * Xamarin.Forms namespace.
 */
namespace Xamarin.Forms
{
    public interface IManualCarouselPage
    {
        void OnPageAppearing();

        void OnPageDisappearing();

        void OnPageAppeared();

        void OnPageDisappeared();
    }
}
