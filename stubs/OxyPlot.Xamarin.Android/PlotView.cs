// Stand-in for OxyPlot.Xamarin.Android.PlotView (not served): a view holding its PlotModel; the host describes the model.
using OxyPlot;

namespace OxyPlot.Xamarin.Android
{
    public class PlotView : global::Android.Views.View
    {
        public PlotModel Model { get; set; }
    }
}
