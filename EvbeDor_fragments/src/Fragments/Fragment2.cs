/*
 * Draws the logged readings of LastEvbeDorTag as an OxyPlot chart with time on the vertical axis
 * and values on the horizontal ones. OnCreateView builds a model only while the tag is logging and
 * otherwise leaves the plot without one. CreatePlotModel adds a bottom temperature axis and a left
 * date-time axis bounded by the first and the CountTotal-th timestamps, then fills a temperature
 * area series. For tags with the humidity MIME type it also adds a top axis and a blue line series
 * tied to it by the key "YAxis".
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;
using ValneLor;
using ObsaTix;
using OxyPlot.Axes;
using OxyPlot.Annotations;

namespace EvbeDor_fragments.Fragments
{
    public class Fragment2 : Android.Support.V4.App.Fragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            // Use this to return your custom view for this Fragment
            View view = inflater.Inflate(Resource.Layout.fragment_2, null);

            // The model is built only for a logging tag, and CreatePlotModel indexes
            // MeasurementsRaw from 0 on that basis.
            if (EvbeDorApplication.Current.LastEvbeDorTag.IsLogging)
            {
                PlotView plotView = view.FindViewById<PlotView>(Resource.Id.plotViewId);
                plotView.Model = CreatePlotModel();
            }

            return view;
        }

        public static Fragment2 NewInstance()
        {
            return new Fragment2 { Arguments = new Bundle() };
        }

        private PlotModel CreatePlotModel()
        {
            var plotModel = new PlotModel();

            // dt1 and dt2 bound the left time axis: the first reading and the one at CountTotal -
            // 1.
            DateTime dt1 = DateTimeOffset.FromUnixTimeSeconds(Convert.ToUInt32(
                        EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw[0].Timestamp)).UtcDateTime;

            DateTime dt2 =
                    DateTimeOffset.FromUnixTimeSeconds(Convert.ToUInt32(
                        EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw[
                            EvbeDorApplication.Current.LastEvbeDorTag.CountTotal - 1].Timestamp)).UtcDateTime;

            var x1 = DateTimeAxis.ToDouble(dt1);
            var x2 = DateTimeAxis.ToDouble(dt2);

            plotModel.Axes.Add(new LinearAxis { Title = "Temperature C", Position = AxisPosition.Bottom, TitleColor = OxyColor.FromRgb(235, 89, 61), TextColor = OxyColor.FromRgb(235, 89, 61), AxislineColor = OxyColor.FromRgb(235, 89, 61) });
            plotModel.Axes.Add(new DateTimeAxis { Position = AxisPosition.Left, Minimum = x1, Maximum = x2 });
            // Draws the outline in #eb593d and fills beneath it in #ebcbbe; Color2 is transparent.
            var temperatureSeries = new AreaSeries
            {
                MarkerType = MarkerType.None,
                Color = OxyColor.FromRgb(235, 89, 61),    // #eb593d
                StrokeThickness = 2,
                Color2 = OxyColors.Transparent,
                Fill = OxyColor.FromRgb(235, 203, 190)    // #ebcbbe
            };

            // Each DataPoint takes temperature as x and time as y, matching the bottom temperature
            // and left time axes; only CountReceived points are plotted.
            for (int i = 0; i < EvbeDorApplication.Current.LastEvbeDorTag.CountReceived; i++)
            {
                dt2 = DateTimeOffset.FromUnixTimeSeconds(Convert.ToUInt32(
                        EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw[i].Timestamp)).UtcDateTime;
                temperatureSeries.Points.Add(new DataPoint(
                    EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw[i].Temp,
                    DateTimeAxis.ToDouble(dt2)));
            }
            // After the loop dt2 holds the last plotted time, so this point sits at that time with
            // temperature 0.
            temperatureSeries.Points.Add(new DataPoint(0, DateTimeAxis.ToDouble(dt2))); // end to zero
            plotModel.Series.Add(temperatureSeries);

            // humidity
            if (EvbeDorApplication.Current.LastEvbeDorTag.MimeType != null &&
                EvbeDorApplication.Current.LastEvbeDorTag.MimeType.Equals("humidity/www.evbedor.ee"))
            {
                // The top axis carries the key the humidity series refers to below.
                plotModel.Axes.Add(new LinearAxis
                {
                    Position = AxisPosition.Top,
                    Key = "YAxis",
                    Title = "Humidity %",
                    TitleColor = OxyColor.FromRgb(0, 0, 255),
                    TextColor = OxyColor.FromRgb(0, 0, 255),
                    AxislineColor = OxyColor.FromRgb(0, 0, 255)
                });

                var humiditySeries = new LineSeries
                {
                    StrokeThickness = 2,
                    Color = OxyColors.Blue
                };

                for (int i = 0; i < EvbeDorApplication.Current.LastEvbeDorTag.CountReceived; i++)
                {
                    // dt1 is reused here to hold each humidity reading's time.
                    dt1 = DateTimeOffset.FromUnixTimeSeconds(Convert.ToUInt32(
                            EvbeDorApplication.Current.LastEvbeDorTag.ExtraMeasurements[EvbeDorExtra.Humidity][i].Timestamp)).UtcDateTime;
                    humiditySeries.Points.Add(new DataPoint(
                        EvbeDorApplication.Current.LastEvbeDorTag.ExtraMeasurements[EvbeDorExtra.Humidity][i].Value,
                        DateTimeAxis.ToDouble(dt1)));
                }
                // XAxisKey ties the humidity x values to the top axis keyed "YAxis" instead of the
                // default bottom temperature axis.
                humiditySeries.XAxisKey = "YAxis";
                plotModel.Series.Add(humiditySeries);
            }
            return plotModel;
        }
    }
}
