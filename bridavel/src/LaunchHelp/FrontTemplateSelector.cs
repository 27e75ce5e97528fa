/*
 * Maps each carousel item, an int page index, to one of three DataTemplates. Each template builds
 * a fresh help view when the carousel asks for it and stores that instance in a field, so
 * GetTemplate can hand back the view most recently created for a position.
 */
using Xamarin.Forms;

namespace bridavel.LaunchHelp
{
    public class FrontTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _templateOne;
        private readonly DataTemplate _templateThree;
        private readonly DataTemplate _templateTwo;
        private ContentView _firstPageView;
        private ContentView _secondPageView;
        private ContentView _thirdPageView;

        public FrontTemplateSelector()
        {
            _templateOne = new DataTemplate
            (
                () =>
                {
                    _firstPageView = new HelpFirstPage();
                    return _firstPageView;
                }
            );
            _templateTwo = new DataTemplate
            (
                () =>
                {
                    _secondPageView = new HelpSecondPage();
                    return _secondPageView;
                }
            );
            _templateThree = new DataTemplate
            (
                () =>
                {
                    _thirdPageView = new HelpThirdPage();
                    return _thirdPageView;
                }
            );
        }

        public ContentView GetTemplate(int pos)
        {
            // Returns the last view built by the matching template, or null if that template has
            // not run yet. Any index other than 0 or 1 yields the third view.
            return pos == 0 ? _firstPageView : pos == 1 ? _secondPageView : _thirdPageView;
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The unboxing cast requires the items to be ints, as the carousel's list of 0, 1 and
            // 2 supplies.
            var position = (int) item;


            // Any position other than 0 or 1 falls through to the third template.
            return position == 0 ? _templateOne : position == 1 ? _templateTwo : _templateThree;
        }
    }
}
